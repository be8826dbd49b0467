using UnityEngine;

public enum PermanentUpgradeType
{
    MoveSpeed,
    MaxHealth,
    MagicAttack,
    Defense,
    HealthRegen,
    PickupRange,
    TimerSpeed,
    EnemyFrequency
}

/// <summary>
/// The upgrade levels bought outside the stage, read from the save each time a value is asked
/// for. Level 0 is neutral: multipliers of 1 and bonuses of 0. The steps that PlayerStats also has
/// are the same here, so one permanent level equals one in-run upgrade.
/// </summary>
public static class PermanentUpgradeData
{
    private const string LevelKeyPrefix = "PermanentUpgrade.Level.";
    private const string PointsKey = "PermanentUpgrade.Points";

    private const float MoveSpeedMultiplierPerLevel = 1.1f;
    private const float MaxHealthMultiplierPerLevel = 1.1f;
    private const int MagicAttackBonusPerLevel = 1;
    private const int DamageReductionPerLevel = 1;
    private const int HealthRegenPerLevel = 1;
    /// <summary>
    /// PlayerStats caps the permanent and in-run pickup levels together at 5, so the permanent
    /// level alone never exceeds it either.
    /// </summary>
    private const int MaxPickupLevel = 5;
    private const float BasePickupRadius = 2f;
    private const float PickupRadiusBonusPerLevel = 2f;
    private const float PickupMaxSpeedBonusPerLevel = 0.1f;
    private const float TimerSpeedBonusPerLevel = 0.1f;
    private const float EnemyFrequencyBonusPerLevel = 0.1f;

    /// <summary>
    /// Compounds like the in-run upgrade: level 2 gives 1.1 × 1.1 = 1.21.
    /// </summary>
    public static float MoveSpeedMultiplier => Mathf.Pow(MoveSpeedMultiplierPerLevel, GetLevel(PermanentUpgradeType.MoveSpeed));
    public static float MaxHealthMultiplier => Mathf.Pow(MaxHealthMultiplierPerLevel, GetLevel(PermanentUpgradeType.MaxHealth));
    public static int MagicAttackBonus => GetLevel(PermanentUpgradeType.MagicAttack) * MagicAttackBonusPerLevel;
    public static int DamageReduction => GetLevel(PermanentUpgradeType.Defense) * DamageReductionPerLevel;
    public static int HealthRegenPerSecond => GetLevel(PermanentUpgradeType.HealthRegen) * HealthRegenPerLevel;
    public static int PickupLevel => Mathf.Min(GetLevel(PermanentUpgradeType.PickupRange), MaxPickupLevel);
    /// <summary>
    /// Above 0 even at level 0, so gems are always attracted from some distance.
    /// </summary>
    public static float PickupRadius => BasePickupRadius + PickupLevel * PickupRadiusBonusPerLevel;
    public static float PickupMaxSpeedMultiplier => 1f + PickupLevel * PickupMaxSpeedBonusPerLevel;
    public static float TimerSpeedMultiplier => 1f + GetLevel(PermanentUpgradeType.TimerSpeed) * TimerSpeedBonusPerLevel;
    public static float EnemyFrequencyMultiplier => 1f + GetLevel(PermanentUpgradeType.EnemyFrequency) * EnemyFrequencyBonusPerLevel;

    /// <summary>
    /// Reads "PermanentUpgrade.Level.{type}"; a missing or negative level counts as 0.
    /// </summary>
    public static int GetLevel(PermanentUpgradeType type)
    {
        return Mathf.Max(0, SaveDataManager.GetInt(LevelKeyPrefix + type, 0));
    }

    /// <summary>
    /// Adds to "PermanentUpgrade.Points" without saving; the caller saves.
    /// </summary>
    public static void AddPoints(int points)
    {
        SaveDataManager.SetInt(PointsKey, SaveDataManager.GetInt(PointsKey, 0) + points);
    }
}
