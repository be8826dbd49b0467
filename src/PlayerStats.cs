/*
 * Holds a player's stats: the base values from the Inspector are adjusted once in Awake by
 * PermanentUpgradeData, then raised by in-stage upgrades that count how often each one was taken.
 * Attack and move speed upgrades stop after five each, pickup range stops once the permanent and
 * stage levels together reach five, and max health, defense and regen have no cap. The counts also
 * drive the derived pickup values and the list of acquired power-up keys.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerStats : MonoBehaviour
{
    public const string AttackPowerUpKey = "attack_up";
    public const string MoveSpeedPowerUpKey = "move_speed_up";
    public const string MaxHealthPowerUpKey = "max_health_up";
    public const string DefensePowerUpKey = "defense_up";
    public const string PickupRangePowerUpKey = "pickup_range_up";
    public const string HealthRegenPowerUpKey = "health_regen_up";
    /// <summary>
    /// Upgrades multiply the current value, so they compound: a max health of 100 becomes 110, then
    /// 121, then 133.1.
    /// </summary>
    private const float StageMaxHealthMultiplierPerLevel = 1.1f;
    private const float StageMoveSpeedMultiplierPerLevel = 1.1f;
    private const float StagePickupRadiusBonusPerLevel = 2f; //ドロップ検知範囲上昇量
    private const float StagePickupMaxSpeedBonusPerLevel = 0.1f;
    private const int MaxTotalPickupRangeLevel = 5;

    [Header("Base Stats")]
    public float moveSpeed = 3.5f;
    public float maxHealth = 100f;
    public float damageMultiplier = 1f;
    public float attackRateMultiplier = 1f;
    public float projectileScaleMultiplier = 1f;
    public int bonusAttack = 0;
    public int damageReduction = 0;
    public int healthRegenPerSecond = 0;

    [Header("Debug")]
    [SerializeField] private bool enableDebugLog = false;

    [HideInInspector] public float currentHealth;
    [HideInInspector] public int attackUpgradeCount = 0;
    [HideInInspector] public int moveSpeedUpgradeCount = 0;
    [HideInInspector] public int maxHealthUpgradeCount = 0;
    [HideInInspector] public int defenseUpgradeCount = 0;
    [HideInInspector] public int pickupRangeUpgradeCount = 0;
    [HideInInspector] public int healthRegenUpgradeCount = 0;
    /// <summary>
    /// Each stage pickup level adds 2 to the radius and 0.1 to the max speed multiplier, so level 3
    /// gives +6 radius and a multiplier of 1.3.
    /// </summary>
    public float StagePickupRadiusBonus => pickupRangeUpgradeCount * StagePickupRadiusBonusPerLevel;
    public float StagePickupMaxSpeedMultiplier => 1f + pickupRangeUpgradeCount * StagePickupMaxSpeedBonusPerLevel;
    /// <summary>
    /// Clamped to 0..5, so permanent level 4 plus two stage levels reads as 5.
    /// </summary>
    public int TotalPickupRangeLevel => Mathf.Clamp(PermanentUpgradeData.PickupLevel + pickupRangeUpgradeCount, 0, MaxTotalPickupRangeLevel);

    private void Awake()
    {
        // These values are captured before ApplyPermanentUpgrades and are used only in the debug
        // log.
        float beforeMoveSpeed = moveSpeed;
        int moveSpeedUpgradeLevel = PermanentUpgradeData.GetLevel(PermanentUpgradeType.MoveSpeed);
        float moveSpeedMultiplier = PermanentUpgradeData.MoveSpeedMultiplier;

        ApplyPermanentUpgrades();
        // Set after the upgrades, so the player starts at the boosted maximum.
        currentHealth = maxHealth;

        if (enableDebugLog)
        {
            Debug.Log(
                $"Player Speed Debug: BaseMoveSpeed={beforeMoveSpeed:F2}, " +
                $"MoveSpeedUpgradeLevel={moveSpeedUpgradeLevel}, " +
                $"MoveSpeedMultiplier={moveSpeedMultiplier:F3}, " +
                $"FinalMoveSpeed={moveSpeed:F2}",
                this);
        }
    }

    /// <summary>
    /// Additive bonuses are added and multipliers scale the Inspector values. For example, a move
    /// speed of 3.5 with a multiplier of 1.2 becomes 4.2.
    /// </summary>
    private void ApplyPermanentUpgrades()
    {
        bonusAttack += PermanentUpgradeData.MagicAttackBonus;
        moveSpeed *= PermanentUpgradeData.MoveSpeedMultiplier;
        maxHealth *= PermanentUpgradeData.MaxHealthMultiplier;
        damageReduction += PermanentUpgradeData.DamageReduction;
        healthRegenPerSecond += PermanentUpgradeData.HealthRegenPerSecond;
    }

    public void RestoreFullHealth()
    {
        currentHealth = maxHealth;
    }

    public bool CanUpgradeBonusAttack()
    {
        return attackUpgradeCount < 5;
    }

    public bool CanUpgradeMoveSpeed()
    {
        return moveSpeedUpgradeCount < 5;
    }

    public void UpgradeBonusAttack()
    {
        if (!CanUpgradeBonusAttack())
        {
            return;
        }

        bonusAttack += 1;
        attackUpgradeCount += 1;
    }

    public void UpgradeMoveSpeed()
    {
        if (!CanUpgradeMoveSpeed())
        {
            return;
        }

        // Compounds on the current speed, which already includes the permanent multiplier: 4.2
        // times 1.1 gives 4.62.
        moveSpeed *= StageMoveSpeedMultiplierPerLevel;
        moveSpeedUpgradeCount += 1;
    }

    public void UpgradeMaxHealth()
    {
        float beforeMaxHealth = maxHealth;
        maxHealth *= StageMaxHealthMultiplierPerLevel;
        maxHealthUpgradeCount += 1;
        float gainedMaxHealth = maxHealth - beforeMaxHealth;
        // Current health rises by the amount gained but never past the new maximum: at 50/100, an
        // upgrade gives 60/110.
        currentHealth = Mathf.Min(maxHealth, currentHealth + gainedMaxHealth);
    }

    public void UpgradeDefense()
    {
        damageReduction += 1;
        defenseUpgradeCount += 1;
    }

    public void UpgradePickupRange()
    {
        if (!CanUpgradePickupRange())
        {
            return;
        }

        pickupRangeUpgradeCount += 1;
    }

    /// <summary>
    /// Checks the combined level, so permanent levels use up stage upgrades: permanent level 3
    /// leaves room for two stage upgrades.
    /// </summary>
    public bool CanUpgradePickupRange()
    {
        return TotalPickupRangeLevel < MaxTotalPickupRangeLevel;
    }

    public void UpgradeHealthRegen()
    {
        healthRegenPerSecond += 1;
        healthRegenUpgradeCount += 1;
    }

    /// <summary>
    /// Keys come in a fixed order, each at most once, and only for upgrades taken at least once.
    /// </summary>
    public List<string> GetAcquiredPowerUpKeys()
    {
        List<string> keys = new List<string>();
        if (attackUpgradeCount > 0) keys.Add(AttackPowerUpKey);
        if (moveSpeedUpgradeCount > 0) keys.Add(MoveSpeedPowerUpKey);
        if (maxHealthUpgradeCount > 0) keys.Add(MaxHealthPowerUpKey);
        if (defenseUpgradeCount > 0) keys.Add(DefensePowerUpKey);
        if (pickupRangeUpgradeCount > 0) keys.Add(PickupRangePowerUpKey);
        if (healthRegenUpgradeCount > 0) keys.Add(HealthRegenPowerUpKey);
        return keys;
    }
}
