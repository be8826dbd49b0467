/*
 * Tracks an enemy's health and, when it reaches zero, runs its death exactly once. The death
 * sequence plays a MidBossDefeatEffect if one is attached, reports the defeat to GameManager,
 * plays a sound, drops an experience gem and may clear the game before destroying the object.
 * Experience comes from a runtime value set through SetRuntimeExperienceOnDeath or
 * ApplyRuntimeStats when that value is positive. Otherwise it comes from EnemySpawner's time-based
 * amount for GameManager's elapsed time, raised to at least experienceOnDeath.
 */
using UnityEngine;

public class EnemyHealth : MonoBehaviour
{
    public float maxHealth = 1f;
    public int experienceOnDeath = 1;
    public int experienceMultiplier = 1;
    public EnemyType enemyType;
    public bool applyExperienceMultiplier = false;
    public bool dropExperience = true;

    public bool enableDebugLog = false;
    public bool clearGameOnDeath = false;
    public GameObject experienceGemPrefab;

    private float currentHealth;
    private bool isDead = false;
    /// <summary>
    /// -1 means unset; any value above 0 replaces the time-based amount.
    /// </summary>
    private int runtimeExperienceOnDeath = -1;

    public float CurrentHealth => currentHealth;
    public float MaxHealth => maxHealth;
    /// <summary>
    /// A zero or negative maxHealth yields 0 instead of dividing by zero; the result is clamped to
    /// the range 0 to 1.
    /// </summary>
    public float HealthRatio => maxHealth > 0f ? Mathf.Clamp01(currentHealth / maxHealth) : 0f;

    void Awake()
    {
        currentHealth = maxHealth;
    }

    public void TakeDamage(float damage)
    {
        if (isDead) return;

        currentHealth -= damage;

        if (currentHealth <= 0f)
        {
            // isDead is set before Die, so further hits that arrive before Destroy takes effect do
            // nothing.
            isDead = true;
            Die();
        }
    }

    private void Die()
    {
        MidBossDefeatEffect midBossEffect = GetComponent<MidBossDefeatEffect>();

        if (midBossEffect != null)
        {
            if (enableDebugLog) Debug.Log(midBossEffect.DebugName + " Die called");
            midBossEffect.PlayDefeatEffect();
        }

        if (GameManager.Instance != null)
        {
            GameManager.Instance.RegisterEnemyDefeat();
        }

        AudioManager.Instance.PlayLimitedSE("enemy", 0.08f);

        if (dropExperience && experienceGemPrefab != null)
        {
            GameObject gemObj = Instantiate(experienceGemPrefab, transform.position, Quaternion.identity);
            ExperienceGem gem = gemObj.GetComponent<ExperienceGem>();
            if (gem != null)
            {
                gem.experienceAmount = GetExperienceOnDeath();
                if (enableDebugLog)
                {
                    Debug.Log($"EnemyExpGem Created. " +
                        $"Time:{GetElapsedSeconds():F1}, " +
                        $"BaseEnemyExp:{GetEnemyExpByMinute(GetElapsedSeconds())}, " +
                        $"RuntimeEnemyExp:{runtimeExperienceOnDeath}, " +
                        $"Multiplier:{experienceMultiplier}, " +
                        $"ApplyMultiplier:{applyExperienceMultiplier}, " +
                        $"ExperienceAmount:{gem.experienceAmount}");
                }
            }
        }

        if (clearGameOnDeath && GameManager.Instance != null)
        {
            GameManager.Instance.ClearGame();
        }

        Destroy(gameObject);
    }

    public int GetExperienceOnDeath()
    {
        int baseExp = runtimeExperienceOnDeath > 0
            ? runtimeExperienceOnDeath
            : GetEnemyExpByMinute(GetElapsedSeconds());
        // Example: with the runtime value unset, a time-based amount of 3 and experienceOnDeath of
        // 1, the result is 3, or 6 with the multiplier applied and experienceMultiplier at 2. A
        // runtime value of 5 gives 5 and ignores experienceOnDeath.
        int runtimeBaseExp = runtimeExperienceOnDeath > 0 ? baseExp : Mathf.Max(experienceOnDeath, baseExp);

        if (!applyExperienceMultiplier)
        {
            return runtimeBaseExp;
        }

        // Multipliers below 1 count as 1.
        return runtimeBaseExp * Mathf.Max(1, experienceMultiplier);
    }

    public void SetRuntimeExperienceOnDeath(int experience)
    {
        // Clamped to at least 1, so it always overrides the time-based amount.
        runtimeExperienceOnDeath = Mathf.Max(1, experience);
    }

    public void ApplyRuntimeStats(float newMaxHealth, int newExperienceOnDeath, bool shouldDropExperience)
    {
        maxHealth = Mathf.Max(1f, newMaxHealth);
        currentHealth = maxHealth;
        experienceOnDeath = Mathf.Max(0, newExperienceOnDeath);
        // A value of 0 leaves the runtime amount unset, so experience falls back to the time-based
        // calculation; health is refilled to the new maximum.
        runtimeExperienceOnDeath = Mathf.Max(0, newExperienceOnDeath);
        dropExperience = shouldDropExperience;
    }

    public int GetEnemyExpByMinute(float elapsedSeconds)
    {
        return EnemySpawner.GetEnemyExpForElapsedTime(elapsedSeconds);
    }

    private float GetElapsedSeconds()
    {
        // Without a GameManager, elapsed time counts as 0.
        return GameManager.Instance != null ? GameManager.Instance.ElapsedTime : 0f;
    }
}
