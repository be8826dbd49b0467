/*
 * Runs the player's weapons: fire shoots projectile volleys on a timer toward the nearest enemy in
 * range, wind keeps a set of orbiting orbs, and fu-ma replaces both once each has reached level
 * 10. Each level indexes fixed per-level tables, and damage always goes through PlayerStats
 * scaling. Awake clamps the starting levels, Start builds the spawned weapons and loop sounds, and
 * Update drives fire each frame. Upgrades change a level and then call RefreshWeaponState, which
 * brings the spawned objects and loop sounds in line with the new state.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PlayerStats))]
public class WeaponController : MonoBehaviour
{
    public const string FireWeaponKey = "fire";
    public const string WindWeaponKey = "wind";
    public const string FumaWeaponKey = "fuma";

    /// <summary>
    /// Tables are indexed by level 0–10; index 0 stands for not equipped. For example, fire level 5
    /// fires 2 projectiles with base damage 3.
    /// </summary>
    private static readonly int[] FireProjectileCounts = { 0, 1, 1, 1, 1, 2, 2, 2, 2, 2, 3 };
    private static readonly int[] FireBaseDamages = { 0, 1, 2, 2, 3, 3, 4, 4, 5, 5, 5 };
    private static readonly int[] WindOrbCounts = { 0, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3 };
    private static readonly int[] WindBaseDamages = { 0, 1, 2, 2, 2, 3, 3, 4, 4, 5, 5 };

    [Header("Fire")]
    public GameObject projectilePrefab;
    public Transform firePoint;
    public float baseAttackInterval = 0.8f;
    public float level10AttackInterval = 0.05f;
    public float projectileSpeed = 8f;
    public float projectileSpeedUpMultiplier = 1.25f;
    public float fireLevel7AttackIntervalMultiplier = 0.75f;
    public float multiShotSpreadAngle = 12f;
    [SerializeField] private float fireTargetRange = 7f;

    [Header("Wind")]
    public GameObject windOrbPrefab;
    public float windOrbitRadius = 2f;
    public float windOrbitSpeed = 120f;
    public float windOrbitSpeedLevel10 = 220f;
    [SerializeField] private float windOrbitRadiusLevel3Bonus = 0.35f;
    [SerializeField] private float windOrbitRadiusLevel10Bonus = 0.35f;
    [SerializeField] private float windOrbitSpeedLevel6 = 160f;
    public float windSelfSpinSpeed = 360f;
    public float windHitInterval = 0.2f;

    [Header("Fu-ma")]
    public GameObject fumaPrefab;
    public float fumaSelfSpinSpeed = 720f;
    public float fumaHitInterval = 0.1f;

    [Header("Starting Levels")]
    [Range(1, 10)] public int startingFireLevel = 1;
    [Range(0, 10)] public int startingWindLevel;

    private PlayerStats playerStats;
    private PlayerController playerController;
    private readonly List<OrbitingWeapon> windOrbitals = new List<OrbitingWeapon>();
    private OrbitingWeapon fumaInstance;

    private float fireTimer;

    private int fireLevel;
    private int windLevel;
    private bool fumaEquipped;

    public int FireLevel => fireLevel;
    public int WindLevel => windLevel;
    /// <summary>
    /// Once fu-ma is equipped, fire and wind count as unequipped whatever their levels.
    /// </summary>
    public bool IsFireEquipped => !fumaEquipped && fireLevel > 0;
    public bool IsWindEquipped => !fumaEquipped && windLevel > 0;
    public bool IsFumaEquipped => fumaEquipped;
    public bool CanUpgradeFire => !fumaEquipped && fireLevel < 10;
    public bool CanUpgradeWind => !fumaEquipped && windLevel < 10;
    /// <summary>
    /// Fu-ma needs both weapons maxed; equipping it resets both levels to 0, so this stays false
    /// afterward.
    /// </summary>
    public bool CanAcquireFuma => !fumaEquipped && fireLevel >= 10 && windLevel >= 10;

    private void Awake()
    {
        playerStats = GetComponent<PlayerStats>();
        playerController = GetComponent<PlayerController>();
        // Fire is clamped to at least 1, so it starts equipped; wind may start at 0 and is then
        // absent.
        fireLevel = Mathf.Clamp(startingFireLevel, 1, 10);
        windLevel = Mathf.Clamp(startingWindLevel, 0, 10);
    }

    private void Start()
    {
        // Builds the orbs and loop sound for the starting levels, which Awake has already clamped.
        RefreshWeaponState();
    }

    private void Update()
    {
        // Firing pauses on game over; spawned orbs and loop sounds are left as they are here.
        if (GameManager.Instance != null && GameManager.Instance.IsGameOver)
        {
            return;
        }

        UpdateFire();
    }

    public void UpgradeFire()
    {
        if (!CanUpgradeFire)
        {
            return;
        }

        fireLevel++;
        RefreshWeaponState();
    }

    public void UpgradeWind()
    {
        if (!CanUpgradeWind)
        {
            return;
        }

        windLevel++;
        RefreshWeaponState();
    }

    public void EquipFuma()
    {
        if (!CanAcquireFuma)
        {
            return;
        }

        fumaEquipped = true;
        // Zeroing the levels makes fire and wind report unequipped and stops their table lookups
        // past index 0.
        fireLevel = 0;
        windLevel = 0;
        fireTimer = 0f;
        RefreshWeaponState();
    }

    /// <summary>
    /// Can be called again at any time; it re-reads levels and PlayerStats and reconfigures
    /// existing objects rather than duplicating them. The fu-ma branch clears the wind orbs and
    /// swaps the wind loop for the fu-ma loop; otherwise fu-ma is destroyed, the orbs are synced
    /// and the wind loop follows IsWindEquipped.
    /// </summary>
    public void RefreshWeaponState()
    {
        if (fumaEquipped)
        {
            ClearWindOrbitals();
            EnsureFuma();
            AudioManager.Instance.StopLoopSE(WindWeaponKey);
            AudioManager.Instance.StartLoopSE("kasyastar", 1f);
            return;
        }

        DestroyFuma();
        SyncWindOrbitals();
        AudioManager.Instance.StopLoopSE("kasyastar");

        if (IsWindEquipped)
        {
            AudioManager.Instance.StartLoopSE(WindWeaponKey, 1f);
            return;
        }

        AudioManager.Instance.StopLoopSE(WindWeaponKey);
    }

    private void UpdateFire()
    {
        if (!IsFireEquipped || projectilePrefab == null || firePoint == null)
        {
            return;
        }

        float attackInterval = GetFireAttackInterval();
        // Higher attack rate shortens the interval, e.g. 0.8 with multiplier 2 gives 0.4. The 0.1
        // floor keeps a zero or negative multiplier from dividing by zero.
        attackInterval /= Mathf.Max(0.1f, playerStats.attackRateMultiplier);

        fireTimer += Time.deltaTime;

        // The break allows one volley per frame. Leftover time stays in the timer, so after a long
        // frame the following frames keep firing until it drops below the interval.
        while (fireTimer >= attackInterval)
        {
            fireTimer -= attackInterval;
            FireInDirection(GetFireDirection());
            break;
        }
    }

    /// <summary>
    /// Aims at the nearest enemy in range, then along the current move input, then along the last
    /// move direction, and finally to the left.
    /// </summary>
    private Vector2 GetFireDirection()
    {
        GameObject target = FindNearestEnemyInFireRange();
        if (target != null)
        {
            if (WorldWrapManager.Instance != null)
            {
                Vector2 wrappedToTarget = WorldWrapManager.Instance
                    .GetWrappedDelta(firePoint.position, target.transform.position)
                    .normalized;

                // A near-zero wrapped delta, with the enemy on the fire point, falls back to the
                // plain world delta.
                if (wrappedToTarget.sqrMagnitude > 0.001f)
                {
                    return wrappedToTarget;
                }
            }

            Vector2 toTarget = ((Vector2)(target.transform.position - firePoint.position)).normalized;
            if (toTarget.sqrMagnitude > 0.001f)
            {
                return toTarget;
            }
        }

        if (playerController != null)
        {
            if (playerController.MoveInput.sqrMagnitude > 0.001f)
            {
                return playerController.MoveInput.normalized;
            }

            if (playerController.LastMoveDirection.sqrMagnitude > 0.001f)
            {
                return playerController.LastMoveDirection.normalized;
            }
        }

        return Vector2.left;
    }

    private void FireInDirection(Vector2 baseDirection)
    {
        if (baseDirection.sqrMagnitude <= 0.001f)
        {
            baseDirection = Vector2.left;
        }

        // fireLevel is 1–10 here, because UpdateFire only runs while fire is equipped.
        int projectileCount = FireProjectileCounts[fireLevel];
        float rawDamage = GetScaledDamage(FireBaseDamages[fireLevel]);
        float resolvedSpeed = GetFireProjectileSpeed();

        for (int i = 0; i < projectileCount; i++)
        {
            // Offsets are centred on the base direction: with 3 shots and a spread of 12 they are
            // -12, 0 and 12; with 2 shots, -6 and 6.
            float angleOffset = projectileCount == 1 ? 0f : (i - ((projectileCount - 1) * 0.5f)) * multiShotSpreadAngle;
            Vector2 direction = RotateVector(baseDirection, angleOffset);

            GameObject shot = Instantiate(projectilePrefab, firePoint.position, Quaternion.identity);
            Projectile projectile = shot.GetComponent<Projectile>();
            if (projectile != null)
            {
                projectile.Initialize(direction, resolvedSpeed, rawDamage, playerStats.projectileScaleMultiplier);
            }
        }

        // Sounds once per volley, not once per projectile.
        AudioManager.Instance.PlayLimitedSE(FireWeaponKey, 0.05f);
    }

    /// <summary>
    /// With the defaults, levels 1–6 give 0.8, levels 7–9 give 0.6 (0.8 × 0.75), and level 10
    /// replaces the value outright with level10AttackInterval. The result never drops below 0.05.
    /// </summary>
    private float GetFireAttackInterval()
    {
        float interval = baseAttackInterval;

        if (fireLevel >= 7)
        {
            interval *= fireLevel7AttackIntervalMultiplier;
        }

        if (fireLevel >= 10)
        {
            interval = level10AttackInterval;
        }

        return Mathf.Max(0.05f, interval);
    }

    /// <summary>
    /// Each threshold multiplies speed again: with the defaults, 8 below level 3, 10 at levels 3–8
    /// and 12.5 at levels 9–10.
    /// </summary>
    private float GetFireProjectileSpeed()
    {
        float resolvedSpeed = projectileSpeed;

        if (fireLevel >= 3)
        {
            resolvedSpeed *= projectileSpeedUpMultiplier;
        }

        if (fireLevel >= 9)
        {
            resolvedSpeed *= projectileSpeedUpMultiplier;
        }

        return resolvedSpeed;
    }

    /// <summary>
    /// Grows or trims the orb list to the table count, removing from the end, then reconfigures
    /// every orb so radius, speed, damage and even spacing match the current level.
    /// </summary>
    private void SyncWindOrbitals()
    {
        if (!IsWindEquipped || windOrbPrefab == null)
        {
            ClearWindOrbitals();
            return;
        }

        int desiredCount = WindOrbCounts[windLevel];

        while (windOrbitals.Count < desiredCount)
        {
            GameObject orbObject = Instantiate(windOrbPrefab, transform.position, Quaternion.identity);
            OrbitingWeapon orb = orbObject.GetComponent<OrbitingWeapon>();
            // Prefabs without an OrbitingWeapon get one added, so every list entry can be
            // configured.
            if (orb == null)
            {
                orb = orbObject.AddComponent<OrbitingWeapon>();
            }

            windOrbitals.Add(orb);
        }

        while (windOrbitals.Count > desiredCount)
        {
            OrbitingWeapon extra = windOrbitals[windOrbitals.Count - 1];
            windOrbitals.RemoveAt(windOrbitals.Count - 1);

            // Entries whose objects were already destroyed compare equal to null and are just
            // dropped from the list.
            if (extra != null)
            {
                Destroy(extra.gameObject);
            }
        }

        float resolvedOrbitRadius = GetWindOrbitRadius();
        float resolvedOrbitSpeed = GetWindOrbitSpeed();
        float scaledDamage = GetScaledDamage(WindBaseDamages[windLevel]);

        for (int i = 0; i < windOrbitals.Count; i++)
        {
            // Spreads orbs evenly around the circle, e.g. 3 orbs get phases 0, 120 and 240
            // degrees.
            float phase = windOrbitals.Count == 0 ? 0f : (360f * i) / windOrbitals.Count;
            windOrbitals[i].Configure(
                transform,
                resolvedOrbitRadius,
                resolvedOrbitSpeed,
                scaledDamage,
                phase,
                windSelfSpinSpeed,
                windHitInterval);
        }
    }

    /// <summary>
    /// With the defaults the radius is 2 below level 3, 2.35 at levels 3–9 and 2.7 at level 10,
    /// floored at 0.1.
    /// </summary>
    private float GetWindOrbitRadius()
    {
        float resolvedRadius = windOrbitRadius;

        if (windLevel >= 3)
        {
            resolvedRadius += windOrbitRadiusLevel3Bonus;
        }

        if (windLevel >= 10)
        {
            resolvedRadius += windOrbitRadiusLevel10Bonus;
        }

        return Mathf.Max(0.1f, resolvedRadius);
    }

    /// <summary>
    /// Speed steps up by tier rather than adding bonuses: 120 below level 6, 160 at levels 6–9 and
    /// 220 at level 10, each floored at 1.
    /// </summary>
    private float GetWindOrbitSpeed()
    {
        if (windLevel >= 10)
        {
            return Mathf.Max(1f, windOrbitSpeedLevel10);
        }

        if (windLevel >= 6)
        {
            return Mathf.Max(1f, windOrbitSpeedLevel6);
        }

        return Mathf.Max(1f, windOrbitSpeed);
    }

    private void EnsureFuma()
    {
        // With no prefab, fu-ma spawns nothing, yet fire and wind stay off because their levels
        // were reset.
        if (fumaPrefab == null)
        {
            return;
        }

        if (fumaInstance == null)
        {
            GameObject fumaObject = Instantiate(fumaPrefab, transform.position, Quaternion.identity);
            fumaInstance = fumaObject.GetComponent<OrbitingWeapon>();
            if (fumaInstance == null)
            {
                fumaInstance = fumaObject.AddComponent<OrbitingWeapon>();
            }
        }

        // Fu-ma gets zero radius and orbit speed, unlike the wind orbs, and a fixed base damage of
        // 5. Reconfiguring on each refresh keeps its damage in step with current stats.
        fumaInstance.Configure(
            transform,
            0f,
            0f,
            GetScaledDamage(5f),
            0f,
            fumaSelfSpinSpeed,
            fumaHitInterval);
    }

    private void DestroyFuma()
    {
        if (fumaInstance != null)
        {
            Destroy(fumaInstance.gameObject);
            fumaInstance = null;
        }
    }

    private void ClearWindOrbitals()
    {
        foreach (OrbitingWeapon orb in windOrbitals)
        {
            if (orb != null)
            {
                Destroy(orb.gameObject);
            }
        }

        windOrbitals.Clear();
    }

    /// <summary>
    /// Flat bonus is added before the multiplier, e.g. base 3, bonus 1 and multiplier 1.5 give 6.
    /// </summary>
    private float GetScaledDamage(float baseDamage)
    {
        return (baseDamage + playerStats.bonusAttack) * playerStats.damageMultiplier;
    }

    /// <summary>
    /// Distance is measured from this transform, while aiming later uses firePoint. rangeSqr
    /// shrinks to each accepted distance, so later enemies must be at least as close; on a tie the
    /// later enemy wins. Uses the wrapped delta when a WorldWrapManager exists.
    /// </summary>
    private GameObject FindNearestEnemyInFireRange()
    {
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        GameObject nearest = null;
        float rangeSqr = fireTargetRange * fireTargetRange;

        foreach (GameObject enemy in enemies)
        {
            float distanceSqr;
            if (WorldWrapManager.Instance != null)
            {
                distanceSqr = WorldWrapManager.Instance
                    .GetWrappedDelta(transform.position, enemy.transform.position)
                    .sqrMagnitude;
            }
            else
            {
                distanceSqr = ((Vector2)(enemy.transform.position - transform.position)).sqrMagnitude;
            }

            if (distanceSqr > rangeSqr)
            {
                continue;
            }

            rangeSqr = distanceSqr;
            nearest = enemy;
        }

        return nearest;
    }

    private Vector2 RotateVector(Vector2 vector, float angleDegrees)
    {
        return Quaternion.Euler(0f, 0f, angleDegrees) * vector;
    }

    /// <summary>
    /// Fu-ma is reported alone; otherwise fire, wind, both or neither.
    /// </summary>
    public List<string> GetEquippedWeaponKeys()
    {
        List<string> keys = new List<string>();

        if (IsFumaEquipped)
        {
            keys.Add(FumaWeaponKey);
            return keys;
        }

        if (IsFireEquipped)
        {
            keys.Add(FireWeaponKey);
        }

        if (IsWindEquipped)
        {
            keys.Add(WindWeaponKey);
        }

        return keys;
    }

    private void OnDisable()
    {
        StopWeaponLoopSE();
    }

    private void OnDestroy()
    {
        StopWeaponLoopSE();
    }

    /// <summary>
    /// Stops the wind and fu-ma loops only when an audio manager instance is reported to exist.
    /// </summary>
    private void StopWeaponLoopSE()
    {
        if (AudioManager.TryGetExistingInstance(out var audioManager))
        {
            audioManager.StopLoopSE(WindWeaponKey);
            audioManager.StopLoopSE("kasyastar");
        }
    }
}
