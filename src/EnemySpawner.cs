/*
 * Spawns enemies around the player on a timer and handles one-time spawns such as bosses. Awake
 * builds a per-run entry list from either the inspector array or a spawn database. Each frame,
 * Update releases every due one-time entry. Whenever the accumulated timer passes the interval
 * from GetSpawnInterval, it also spawns a wave of weighted-random repeatable entries. Each enemy
 * is placed on a ring around the player and given experience and optional stat overrides; its name
 * or flags decide whether boss or mid-boss components are added. On stage 1, the conversation boss
 * can be held back behind a coroutine that fades the music and plays a conversation before
 * spawning it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class EnemySpawner : MonoBehaviour
{
    /// <summary>
    /// Centre of every spawn ring. While it is null, waves and one-time spawns do nothing, and
    /// one-time entries stay unspawned until it is set.
    /// </summary>
    public Transform player;

    public float spawnInterval = 1.5f;
    /// <summary>
    /// Together with spawnMaxDistance this defines the ring; OnValidate keeps it at least 0.5 and
    /// keeps the maximum no smaller than it.
    /// </summary>
    public float spawnMinDistance = 8f;
    public float spawnMaxDistance = 16f;
    /// <summary>
    /// Number of weighted picks per wave, each spawning that entry's spawnCount (at least 1). For
    /// example, 2 picks with counts 3 and 1 spawn 4 enemies.
    /// </summary>
    public int enemiesPerWave = 1;

    public float spawnCountIncreaseInterval = 20f;

    public bool enableDebugLog = false;

    /// <summary>
    /// Optional; when null, the stage multipliers fall back to 1, the table-based spawn rate is
    /// off, and experience is unscaled.
    /// </summary>
    public StageBalanceData stageBalanceData;

    public bool useSpawnDatabase = true;
    public EnemySpawnDatabase spawnDatabase;
    /// <summary>
    /// When non-empty, these entries take precedence over spawnDatabase.
    /// </summary>
    public EnemySpawnEntry[] enemyEntries;

    [Header("Boss Conversation")]
    public bool playStage1BossConversation = true;
    /// <summary>
    /// Compared after removing spaces and lower-casing, so "enemy d" and "EnemyD" also match.
    /// </summary>
    public string bossConversationEnemyName = "Enemy D";
    public BossConversationController bossConversationController;

    private float timer = 0f;
    /// <summary>
    /// Built by BuildRuntimeEntries; all spawning reads these, and hasSpawned flags are set on
    /// them.
    /// </summary>
    private EnemySpawnEntry[] runtimeEnemyEntries;
    /// <summary>
    /// PlayedThisRun prevents a second conversation in the run; Running blocks a new one while the
    /// coroutine is still waiting.
    /// </summary>
    private bool bossConversationPlayedThisRun;
    private bool bossConversationRunning;

    void Awake()
    {
        // Time.timeScale is global and survives scene loads, while MidBossDefeatEffectRunner
        // lowers it during a hit stop, so it is reset at stage start.
        Time.timeScale = 1f;
        // Must run before BuildRuntimeEntries so that the database copies placed in enemyEntries
        // are picked up.
        SyncEntriesFromDatabaseIfNeeded();
        BuildRuntimeEntries();
        AudioManager.Instance.PlayBGM("stage1", 0.5f);

        if (enableDebugLog)
        {
            Debug.Log(
                "EnemySpawner Stage Start: " +
                $"timeScale={Time.timeScale}, " +
                $"bossConversationRunning={bossConversationRunning}, " +
                $"bossConversationPlayedThisRun={bossConversationPlayedThisRun}, " +
                $"scene={SceneManager.GetActiveScene().name}"
            );
        }
    }

    void OnValidate()
    {
        // Editor clamping, e.g. min 0.2 and max 0.3 become 0.5 and 0.5.
        spawnMinDistance = Mathf.Max(0.5f, spawnMinDistance);
        spawnMaxDistance = Mathf.Max(spawnMinDistance, spawnMaxDistance);

        // Rebuilding only outside play mode avoids replacing the runtime entries, and losing their
        // hasSpawned flags, during a run.
        if (!Application.isPlaying)
        {
            SyncEntriesFromDatabaseIfNeeded();
            BuildRuntimeEntries();
        }
    }

    void Update()
    {
        // While the game is over the timer is frozen and nothing spawns.
        if (GameManager.Instance != null && GameManager.Instance.IsGameOver)
        {
            return;
        }

        timer += Time.deltaTime;

        // One-time entries are checked every frame, independent of the wave timer.
        SpawnOneTimeEnemies();

        // These intermediate values feed only the debug log; the interval actually compared is
        // finalSpawnInterval.
        float elapsedSeconds = GetElapsedSeconds();
        float baseSpawnInterval = GetBaseSpawnInterval(elapsedSeconds);
        float enemyFrequencyMultiplier = GetEnemyFrequencyMultiplierWithoutGameSpeed();
        float stageMultiplier = GetStageSpawnMultiplier();
        float stageDensityMultiplier = GetStageDensityMultiplier(elapsedSeconds);
        float finalSpawnInterval = GetSpawnInterval(elapsedSeconds);

        if (timer >= finalSpawnInterval)
        {
            float debugTimer = timer;
            // The timer is reset to zero rather than reduced by the interval, so any overshoot is
            // dropped and at most one wave spawns per frame.
            timer = 0f;

            int spawnedEnemyCount = SpawnWave();

            if (enableDebugLog)
            {
                Debug.Log(
                    $"elapsedSeconds:{elapsedSeconds:F1}, " +
                    $"stage1DensityMultiplier:{stageDensityMultiplier}, " +
                    $"baseSpawnInterval:{baseSpawnInterval}, " +
                    $"finalSpawnInterval:{finalSpawnInterval}, " +
                    $"EnemyFrequencyMultiplier:{enemyFrequencyMultiplier}, " +
                    $"TimerSpeedMultiplier:{PermanentUpgradeData.TimerSpeedMultiplier}, " +
                    $"SpawnTimer:{debugTimer}, " +
                    $"EnemiesPerWave:{enemiesPerWave}, " +
                    $"SpawnCount:{spawnedEnemyCount}, " +
                    $"currentLevel:{GetCurrentLevel()}, " +
                    $"levelUpCount:{GetLevelUpCount()}, " +
                    $"killCount:{GetKillCount()}"
                );
            }
        }
    }

    int SpawnWave()
    {
        if (player == null)
        {
            return 0;
        }

        // Empty until a repeatable entry is unlocked; the early return also keeps
        // GetWeightedRandomEntry from receiving an empty list.
        List<EnemySpawnEntry> availableEnemies = GetAvailableWaveEnemies();
        if (availableEnemies.Count == 0)
        {
            return 0;
        }

        int spawnedEnemyCount = 0;

        for (int i = 0; i < enemiesPerWave; i++)
        {
            EnemySpawnEntry entry = GetWeightedRandomEntry(availableEnemies);
            int scaledSpawnCount = GetScaledWaveSpawnCount(entry);

            for (int groupIndex = 0; groupIndex < scaledSpawnCount; groupIndex++)
            {
                SpawnEnemy(entry);
                spawnedEnemyCount++;
            }
        }

        return spawnedEnemyCount;
    }

    public void IncreaseDifficulty()
    {
    }

    /// <summary>
    /// Works in one of two modes. With the stage spawn-rate table on, the table interval is divided
    /// only by the upgrade frequency multiplier. Otherwise the banded base interval is divided by
    /// the stage spawn, density and frequency multipliers. Example: at 90 s with the table off,
    /// base 0.75 with spawnMultiplier 1.5, density 1 and frequency 1 gives 0.5 s. With the table
    /// on, a rate of 2 and frequency 1.25 give 0.5 / 1.25 = 0.4 s.
    /// </summary>
    public float GetSpawnInterval(float elapsedSeconds)
    {
        float stageSpawnRateInterval = GetStageSpawnRateInterval(elapsedSeconds);
        if (stageSpawnRateInterval > 0f)
        {
            return stageSpawnRateInterval / Mathf.Max(0.1f, GetEnemyFrequencyMultiplierWithoutGameSpeed());
        }

        return GetBaseSpawnInterval(elapsedSeconds)
             / Mathf.Max(0.01f, GetStageSpawnMultiplier())
             / Mathf.Max(0.01f, GetStageDensityMultiplier(elapsedSeconds))
             / Mathf.Max(0.1f, GetEnemyFrequencyMultiplierWithoutGameSpeed());
    }

    /// <summary>
    /// Step function from 1 s before one minute down to 0.25 s from 480 s on. Each upper bound is
    /// exclusive, so exactly 60 s already yields 0.75.
    /// </summary>
    float GetBaseSpawnInterval(float elapsedSeconds)
    {
        if (elapsedSeconds < 60f)
        {
            return 1f;
        }

        if (elapsedSeconds < 120f)
        {
            return 0.75f;
        }

        if (elapsedSeconds < 180f)
        {
            return 0.6f;
        }

        if (elapsedSeconds < 300f)
        {
            return 0.5f;
        }

        if (elapsedSeconds < 480f)
        {
            return 0.35f;
        }

        return 0.25f;
    }

    int GetEnemyExp(float elapsedSeconds)
    {
        return GetStageAdjustedEnemyExp(elapsedSeconds, stageBalanceData);
    }

    /// <summary>
    /// Base experience per enemy by time band; the 120–180 s and 180–300 s bands both give 8.
    /// </summary>
    public static int GetEnemyExpForElapsedTime(float elapsedSeconds)
    {
        if (elapsedSeconds < 60f)
        {
            return 5;
        }

        if (elapsedSeconds < 120f)
        {
            return 6;
        }

        if (elapsedSeconds < 180f)
        {
            return 8;
        }

        if (elapsedSeconds < 300f)
        {
            return 8;
        }

        if (elapsedSeconds < 480f)
        {
            return 9;
        }

        return 10;
    }

    /// <summary>
    /// Scales the banded value by the stage multiplier, rounds it, and floors it at 1. For example,
    /// 130 s gives base 8, and a multiplier of 1.25 makes it 10, while a multiplier of 0 still
    /// yields 1.
    /// </summary>
    public static int GetStageAdjustedEnemyExp(float elapsedSeconds, StageBalanceData balanceData)
    {
        float multiplier = balanceData != null ? balanceData.enemyExpMultiplier : 1f;
        return Mathf.Max(1, Mathf.RoundToInt(GetEnemyExpForElapsedTime(elapsedSeconds) * multiplier));
    }

    /// <summary>
    /// Both inputs are floored at 0.1. Dividing by the timer speed makes equal upgrades cancel,
    /// e.g. 1.5 / 1.5 = 1, which leaves spawn intervals unchanged.
    /// </summary>
    float GetEnemyFrequencyMultiplierWithoutGameSpeed()
    {
        float timerSpeedMultiplier = Mathf.Max(0.1f, PermanentUpgradeData.TimerSpeedMultiplier);
        return Mathf.Max(0.1f, PermanentUpgradeData.EnemyFrequencyMultiplier / timerSpeedMultiplier);
    }

    void SpawnOneTimeEnemies()
    {
        // Returning early leaves hasSpawned untouched, so due entries spawn on the first frame in
        // which the player and GameManager both exist.
        if (runtimeEnemyEntries == null || player == null || GameManager.Instance == null)
        {
            return;
        }

        foreach (EnemySpawnEntry entry in runtimeEnemyEntries)
        {
            if (entry == null || entry.prefab == null)
            {
                continue;
            }

            // Repeatable entries belong to waves, and one-time entries that have already spawned
            // are skipped for the rest of the run.
            if (!entry.spawnOnlyOnce || entry.hasSpawned)
            {
                continue;
            }

            if (GameManager.Instance.ElapsedTime < entry.unlockTime)
            {
                continue;
            }

            if (ShouldStartBossConversation(entry))
            {
                // Marked as spawned before the coroutine starts, so later frames neither restart
                // it nor spawn the boss directly during the conversation.
                entry.hasSpawned = true;
                bossConversationPlayedThisRun = true;
                bossConversationRunning = true;
                StartCoroutine(PlayBossConversationThenSpawn(entry));
                continue;
            }

            SpawnOneTimeEntry(entry);
            entry.hasSpawned = true;
        }
    }

    /// <summary>
    /// Every condition must hold: the conversation is enabled, not yet used and not running; the
    /// stage is 1; the entry matches; and a controller with content exists. Otherwise the entry
    /// spawns at once.
    /// </summary>
    bool ShouldStartBossConversation(EnemySpawnEntry entry)
    {
        if (!playStage1BossConversation || bossConversationPlayedThisRun || bossConversationRunning)
        {
            return false;
        }

        if (GameManager.Instance == null || GameManager.Instance.stageNumber != 1)
        {
            return false;
        }

        if (!IsBossConversationEntry(entry))
        {
            return false;
        }

        BossConversationController controller = GetBossConversationController();
        return controller != null && controller.HasConversationContent;
    }

    bool IsBossConversationEntry(EnemySpawnEntry entry)
    {
        if (entry == null)
        {
            return false;
        }

        string expectedName = NormalizeEnemyName(bossConversationEnemyName);
        string entryName = NormalizeEnemyName(entry.displayName);
        if (!string.IsNullOrEmpty(expectedName) && entryName == expectedName)
        {
            return true;
        }

        // Fallback when the name does not match: a clear-on-defeat entry unlocking at 600 s or
        // later counts as the conversation boss, even if the configured name is empty.
        return entry.clearOnDefeat && entry.unlockTime >= 600f;
    }

    string NormalizeEnemyName(string enemyName)
    {
        if (string.IsNullOrWhiteSpace(enemyName))
        {
            return string.Empty;
        }

        // Only space characters are removed, so "Enemy E" becomes "enemye". Null or whitespace
        // input gives an empty string, which never equals a non-empty expected name.
        return enemyName.Replace(" ", string.Empty).ToLowerInvariant();
    }

    /// <summary>
    /// Fades the music out, waits for the conversation, then starts the boss track. With no
    /// controller the entry spawns immediately. bossConversationRunning is cleared only after the
    /// spawn.
    /// </summary>
    IEnumerator PlayBossConversationThenSpawn(EnemySpawnEntry entry)
    {
        BossConversationController controller = GetBossConversationController();
        if (controller != null)
        {
            AudioManager.Instance.FadeOutBGM(1f);

            yield return controller.PlayConversation();

            AudioManager.Instance.PlayBGM("boss", 1f);
        }

        SpawnOneTimeEntry(entry);
        bossConversationRunning = false;
    }

    /// <summary>
    /// Stores the result of FindOrCreate in the field, so the lookup repeats only while the field
    /// is null.
    /// </summary>
    BossConversationController GetBossConversationController()
    {
        if (bossConversationController != null)
        {
            return bossConversationController;
        }

        bossConversationController = BossConversationController.FindOrCreate();
        return bossConversationController;
    }

    /// <summary>
    /// Spawns spawnCount enemies, or 1 when the count is zero or negative.
    /// </summary>
    void SpawnOneTimeEntry(EnemySpawnEntry entry)
    {
        int count = Mathf.Max(1, entry.spawnCount);
        for (int i = 0; i < count; i++)
        {
            SpawnEnemy(entry);
        }
    }

    /// <summary>
    /// Returns only unlocked repeatable entries that have a prefab; one-time entries are left to
    /// SpawnOneTimeEnemies.
    /// </summary>
    List<EnemySpawnEntry> GetAvailableWaveEnemies()
    {
        List<EnemySpawnEntry> availableEnemies = new List<EnemySpawnEntry>();

        if (runtimeEnemyEntries == null || GameManager.Instance == null)
        {
            return availableEnemies;
        }

        foreach (EnemySpawnEntry entry in runtimeEnemyEntries)
        {
            if (entry == null || entry.prefab == null)
            {
                continue;
            }

            if (entry.spawnOnlyOnce)
            {
                continue;
            }

            if (GameManager.Instance.ElapsedTime < entry.unlockTime)
            {
                continue;
            }

            availableEnemies.Add(entry);
        }

        return availableEnemies;
    }

    /// <summary>
    /// Cumulative-weight pick. Weights below 0.01, including zero or negative ones, count as 0.01,
    /// so every listed entry stays possible. Example: weights 1 and 3 total 4; a roll of 2.5 is
    /// above the first bound of 1 and within 4, so the second entry is chosen. The list must be
    /// non-empty; the final return covers float rounding past the last bound.
    /// </summary>
    EnemySpawnEntry GetWeightedRandomEntry(List<EnemySpawnEntry> entries)
    {
        float totalWeight = 0f;

        foreach (EnemySpawnEntry entry in entries)
        {
            totalWeight += Mathf.Max(0.01f, entry.spawnWeight);
        }

        float randomValue = Random.Range(0f, totalWeight);
        float currentValue = 0f;

        foreach (EnemySpawnEntry entry in entries)
        {
            currentValue += Mathf.Max(0.01f, entry.spawnWeight);

            if (randomValue <= currentValue)
            {
                return entry;
            }
        }

        return entries[entries.Count - 1];
    }

    /// <summary>
    /// Picks a random direction and a uniformly random distance between the two spawn distances,
    /// then applies experience, stats, and boss or mid-boss components.
    /// </summary>
    void SpawnEnemy(EnemySpawnEntry entry)
    {
        if (entry == null || entry.prefab == null || player == null)
        {
            return;
        }

        // Normalizing a zero-length vector gives zero, so the fallback direction keeps the enemy
        // from spawning on the player.
        Vector2 direction = Random.insideUnitCircle.normalized;

        if (direction == Vector2.zero)
        {
            direction = Vector2.right;
        }

        float distance = Random.Range(spawnMinDistance, spawnMaxDistance);
        Vector3 spawnPosition = player.position + (Vector3)(direction * distance);
        if (WorldWrapManager.Instance != null)
        {
            spawnPosition = WorldWrapManager.Instance.WrapPosition(spawnPosition);
        }

        GameObject newEnemy = Instantiate(
            entry.prefab,
            spawnPosition,
            Quaternion.identity
        );

        // Experience is fixed from the elapsed time at spawn, not at death.
        int configuredExp = GetConfiguredEnemyExp(entry, GetElapsedSeconds());

        EnemyHealth enemyHealth = newEnemy.GetComponent<EnemyHealth>();
        if (enemyHealth != null)
        {
            // Set for every enemy that has EnemyHealth, whether or not stats are overridden, so
            // the clear-on-defeat flag always follows the entry.
            enemyHealth.clearGameOnDeath = entry.clearOnDefeat;

            // With overrideStats, the entry's health, the computed experience and the drop flag go
            // to ApplyRuntimeStats; otherwise only the experience is set.
            if (entry.overrideStats)
            {
                enemyHealth.ApplyRuntimeStats(
                    entry.maxHealth,
                    configuredExp,
                    entry.dropExperience
                );
            }
            else
            {
                enemyHealth.SetRuntimeExperienceOnDeath(configuredExp);
            }
        }

        EnemyController enemyController = newEnemy.GetComponent<EnemyController>();
        if (enemyController != null && entry.overrideStats)
        {
            // Negative contact damage in an entry is clamped to 0.
            enemyController.contactDamage = Mathf.Max(0f, entry.contactDamage);
        }

        ConfigureBossBehaviorIfNeeded(newEnemy, entry, enemyHealth);
        ConfigureMidBossDefeatEffectIfNeeded(newEnemy, entry);

        if (enableDebugLog)
        {
            Debug.Log(
                $"SpawnEnemy elapsedSeconds:{GetElapsedSeconds():F1}, " +
                $"enemyType:{entry.displayName}, " +
                $"enemyExp:{configuredExp}, " +
                $"currentLevel:{GetCurrentLevel()}, " +
                $"levelUpCount:{GetLevelUpCount()}, " +
                $"killCount:{GetKillCount()}"
            );
        }
    }

    /// <summary>
    /// Overridden entries use their own experience, others the banded stage value. Mid-bosses are
    /// then raised to at least 60 for EnemyF and 30 for EnemyE; an EnemyE set to 12 gets 30, while
    /// one set to 45 keeps 45.
    /// </summary>
    int GetConfiguredEnemyExp(EnemySpawnEntry entry, float elapsedSeconds)
    {
        int configuredExp = entry != null && entry.overrideStats
            ? entry.experienceOnDeath
            : GetEnemyExp(elapsedSeconds);

        if (TryGetMidBossKind(entry, out MidBossDefeatKind kind))
        {
            return kind == MidBossDefeatKind.EnemyF
                ? Mathf.Max(configuredExp, 60)
                : Mathf.Max(configuredExp, 30);
        }

        return configuredExp;
    }

    /// <summary>
    /// Reuses a MidBossDefeatEffect already on the prefab or adds one, then passes it the kind and
    /// the logging flag.
    /// </summary>
    void ConfigureMidBossDefeatEffectIfNeeded(GameObject enemyObject, EnemySpawnEntry entry)
    {
        if (enemyObject == null || !TryGetMidBossKind(entry, out MidBossDefeatKind kind))
        {
            return;
        }

        MidBossDefeatEffect effect = enemyObject.GetComponent<MidBossDefeatEffect>();
        if (effect == null)
        {
            effect = enemyObject.AddComponent<MidBossDefeatEffect>();
        }

        effect.Configure(kind, enableDebugLog);
    }

    /// <summary>
    /// Identifies mid-bosses by normalized display name alone. When false is returned, kind still
    /// holds EnemyE, so callers must check the result.
    /// </summary>
    bool TryGetMidBossKind(EnemySpawnEntry entry, out MidBossDefeatKind kind)
    {
        kind = MidBossDefeatKind.EnemyE;

        if (entry == null)
        {
            return false;
        }

        string entryName = NormalizeEnemyName(entry.displayName);
        if (entryName == "enemye")
        {
            kind = MidBossDefeatKind.EnemyE;
            return true;
        }

        if (entryName == "enemyf")
        {
            kind = MidBossDefeatKind.EnemyF;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds EnemyDBossController to type-D enemies, or to entries set up as the final boss
    /// (clear-on-defeat, one-time, unlocking at 600 s or later). It is given the enemy A entry to
    /// summon, which may be null.
    /// </summary>
    void ConfigureBossBehaviorIfNeeded(GameObject enemyObject, EnemySpawnEntry entry, EnemyHealth enemyHealth)
    {
        if (enemyObject == null || entry == null)
        {
            return;
        }

        bool hasBossLogic = enemyHealth != null && enemyHealth.enemyType == EnemyType.D;
        bool isConfiguredFinalBoss = entry.clearOnDefeat
            && entry.spawnOnlyOnce
            && entry.unlockTime >= 600f;

        if (!hasBossLogic && !isConfiguredFinalBoss)
        {
            return;
        }

        EnemyDBossController bossController = enemyObject.GetComponent<EnemyDBossController>();
        if (bossController == null)
        {
            bossController = enemyObject.AddComponent<EnemyDBossController>();
        }

        bossController.ConfigureSummonEntry(GetEnemyAEntry());
    }

    /// <summary>
    /// Returns the first entry in array order that matches either the name "enemya" or type A on
    /// its prefab's EnemyHealth; entries without a prefab are skipped.
    /// </summary>
    EnemySpawnEntry GetEnemyAEntry()
    {
        if (runtimeEnemyEntries == null)
        {
            return null;
        }

        foreach (EnemySpawnEntry entry in runtimeEnemyEntries)
        {
            if (entry == null || entry.prefab == null)
            {
                continue;
            }

            if (NormalizeEnemyName(entry.displayName) == "enemya")
            {
                return entry;
            }

            EnemyHealth entryHealth = entry.prefab.GetComponent<EnemyHealth>();
            if (entryHealth != null && entryHealth.enemyType == EnemyType.A)
            {
                return entry;
            }
        }

        return null;
    }

    /// <summary>
    /// Same count rule as SpawnOneTimeEntry: spawnCount floored at 1, or 0 for a null entry.
    /// </summary>
    int GetScaledWaveSpawnCount(EnemySpawnEntry entry)
    {
        if (entry == null)
        {
            return 0;
        }

        return Mathf.Max(1, entry.spawnCount);
    }

    /// <summary>
    /// Returns 0 without a GameManager, so time-banded values fall into their first band.
    /// </summary>
    float GetElapsedSeconds()
    {
        if (GameManager.Instance == null)
        {
            return 0f;
        }

        return GameManager.Instance.ElapsedTime;
    }

    /// <summary>
    /// Floored at 0.01, so the division in GetSpawnInterval stays finite.
    /// </summary>
    float GetStageSpawnMultiplier()
    {
        if (stageBalanceData == null)
        {
            return 1f;
        }

        return Mathf.Max(0.01f, stageBalanceData.spawnMultiplier);
    }

    /// <summary>
    /// The density bands (60, 180, 300, 420 and 600 s) differ from the base-interval bands. Values
    /// are not clamped here; GetSpawnInterval floors them at 0.01.
    /// </summary>
    float GetStageDensityMultiplier(float elapsedSeconds)
    {
        if (stageBalanceData == null || !stageBalanceData.useStage1DensityTable)
        {
            return 1f;
        }

        if (elapsedSeconds < 60f)
        {
            return stageBalanceData.density0To1Minute;
        }

        if (elapsedSeconds < 180f)
        {
            return stageBalanceData.density1To3Minutes;
        }

        if (elapsedSeconds < 300f)
        {
            return stageBalanceData.density3To5Minutes;
        }

        if (elapsedSeconds < 420f)
        {
            return stageBalanceData.density5To7Minutes;
        }

        if (elapsedSeconds < 600f)
        {
            return stageBalanceData.density7To10Minutes;
        }

        return stageBalanceData.densityAfter10Minutes;
    }

    /// <summary>
    /// Returns 0 to mean the table is off, which GetSpawnInterval tests for. Otherwise the interval
    /// is the reciprocal of the rate, e.g. a rate of 4 gives 0.25 s. A rate of 0 or less is floored
    /// to 0.01, giving 100 s. The first minute is split at 30 s.
    /// </summary>
    float GetStageSpawnRateInterval(float elapsedSeconds)
    {
        if (stageBalanceData == null || !stageBalanceData.useStage1SpawnRateTable)
        {
            return 0f;
        }

        float spawnRate;
        if (elapsedSeconds < 30f)
        {
            spawnRate = stageBalanceData.spawnRate0To30Seconds;
        }
        else if (elapsedSeconds < 60f)
        {
            spawnRate = stageBalanceData.spawnRate0To1Minute;
        }
        else if (elapsedSeconds < 180f)
        {
            spawnRate = stageBalanceData.spawnRate1To3Minutes;
        }
        else if (elapsedSeconds < 300f)
        {
            spawnRate = stageBalanceData.spawnRate3To5Minutes;
        }
        else if (elapsedSeconds < 420f)
        {
            spawnRate = stageBalanceData.spawnRate5To7Minutes;
        }
        else if (elapsedSeconds < 600f)
        {
            spawnRate = stageBalanceData.spawnRate7To10Minutes;
        }
        else
        {
            spawnRate = stageBalanceData.spawnRateAfter10Minutes;
        }

        return 1f / Mathf.Max(0.01f, spawnRate);
    }

    /// <summary>
    /// These three getters feed only the debug logs and return 0 when their source is missing.
    /// </summary>
    int GetCurrentLevel()
    {
        LevelSystem levelSystem = player != null ? player.GetComponent<LevelSystem>() : null;

        if (levelSystem == null)
        {
            return 0;
        }

        return levelSystem.currentLevel;
    }

    int GetLevelUpCount()
    {
        LevelSystem levelSystem = player != null ? player.GetComponent<LevelSystem>() : null;

        if (levelSystem == null)
        {
            return 0;
        }

        return levelSystem.LevelUpCount;
    }

    int GetKillCount()
    {
        if (GameManager.Instance == null)
        {
            return 0;
        }

        return GameManager.Instance.DefeatedEnemyCount;
    }

    /// <summary>
    /// A null source leaves no runtime entries, so nothing spawns; null slots stay null and every
    /// loop skips them.
    /// </summary>
    void BuildRuntimeEntries()
    {
        EnemySpawnEntry[] sourceEntries = GetSourceEntries();

        if (sourceEntries == null)
        {
            runtimeEnemyEntries = null;
            return;
        }

        runtimeEnemyEntries = new EnemySpawnEntry[sourceEntries.Length];

        for (int i = 0; i < sourceEntries.Length; i++)
        {
            runtimeEnemyEntries[i] = sourceEntries[i] != null
                ? sourceEntries[i].CreateRuntimeCopy()
                : null;
        }
    }

    /// <summary>
    /// A non-empty inspector array comes first, then a non-empty database if enabled. Otherwise
    /// enemyEntries is returned as is, which may be null or empty.
    /// </summary>
    EnemySpawnEntry[] GetSourceEntries()
    {
        if (enemyEntries != null && enemyEntries.Length > 0)
        {
            return enemyEntries;
        }

        if (useSpawnDatabase && spawnDatabase != null && spawnDatabase.entries != null && spawnDatabase.entries.Length > 0)
        {
            return spawnDatabase.entries;
        }

        return enemyEntries;
    }

    /// <summary>
    /// Fills an empty enemyEntries from the database through CreateRuntimeCopy. Once filled, the
    /// array is preferred by GetSourceEntries, so later database edits are not picked up.
    /// </summary>
    void SyncEntriesFromDatabaseIfNeeded()
    {
        if (!useSpawnDatabase || spawnDatabase == null || spawnDatabase.entries == null || spawnDatabase.entries.Length == 0)
        {
            return;
        }

        if (enemyEntries != null && enemyEntries.Length > 0)
        {
            return;
        }

        enemyEntries = new EnemySpawnEntry[spawnDatabase.entries.Length];

        for (int i = 0; i < spawnDatabase.entries.Length; i++)
        {
            enemyEntries[i] = spawnDatabase.entries[i] != null
                ? spawnDatabase.entries[i].CreateRuntimeCopy()
                : null;
        }
    }
}
