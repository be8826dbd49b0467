/*
 * Stores an array of enemy spawn entries as an asset created from the editor menu. Each entry
 * names a prefab, says when and how often it may spawn and how many appear, and carries optional
 * stat overrides.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EnemySpawnDatabase", menuName = "Game/Enemy Spawn Database")]
public class EnemySpawnDatabase : ScriptableObject
{
    public EnemySpawnEntry[] entries;
}

[System.Serializable]
public class EnemySpawnEntry
{
    public string displayName = "Enemy";
    public GameObject prefab;
    public float unlockTime;
    public float spawnWeight = 1f;
    /// <summary>
    /// A runtime flag hidden from the Inspector; copies made by CreateRuntimeCopy start with it set
    /// to false.
    /// </summary>
    [HideInInspector] public bool hasSpawned;
    public bool spawnOnlyOnce;
    public bool clearOnDefeat;
    public int spawnCount = 1;
    public bool overrideStats;
    public float maxHealth = 1f;
    public float contactDamage = 1f;
    public int experienceOnDeath = 1;
    public bool dropExperience = true;

    /// <summary>
    /// Returns a new entry with the same settings and a cleared hasSpawned flag; only the prefab
    /// reference is copied, so both entries point to the same prefab.
    /// </summary>
    public EnemySpawnEntry CreateRuntimeCopy()
    {
        return new EnemySpawnEntry
        {
            displayName = displayName,
            prefab = prefab,
            unlockTime = unlockTime,
            spawnWeight = spawnWeight,
            spawnOnlyOnce = spawnOnlyOnce,
            clearOnDefeat = clearOnDefeat,
            spawnCount = spawnCount,
            overrideStats = overrideStats,
            maxHealth = maxHealth,
            contactDamage = contactDamage,
            experienceOnDeath = experienceOnDeath,
            dropExperience = dropExperience,
            hasSpawned = false
        };
    }
}
