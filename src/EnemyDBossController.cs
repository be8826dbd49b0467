/*
 * Runs a two-phase boss on top of the EnemyController and EnemyHealth on the same object. Update
 * counts down a charge timer, and at zero ChargeRoutine takes over. It disables the chase
 * controller, blinks and enlarges the sprite, then dashes in a straight line toward the player's
 * position taken at its start, ignoring collisions with enemies and obstacles. Afterwards it
 * recovers and restores everything. The isBusy flag blocks a new charge and gates charge contact
 * damage for that whole sequence. Once health falls to half or less, phase 2 shortens the charge
 * interval and summons a ring of enemies from the entry passed to ConfigureSummonEntry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class EnemyDBossController : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float normalSpeedMultiplier = 1.5f;
    [SerializeField] private float chargeSpeed = 14f;
    [SerializeField] private float phase1ChargeInterval = 5f;
    [SerializeField] private float phase2ChargeInterval = 3f;
    [SerializeField] private float chargeWindupDuration = 0.7f;
    [SerializeField] private float chargeRecoveryDuration = 1f;

    [Header("Visual Telegraph")]
    [SerializeField] private Color windupColor = new Color(1f, 0.35f, 0.35f, 1f);
    [SerializeField] private float windupScaleMultiplier = 1.12f;
    [SerializeField] private float blinkInterval = 0.12f;

    [Header("Rendering")]
    [SerializeField] private int bossSortingOrder = 20;

    [Header("Summon")]
    [SerializeField] private int phase2SummonCount = 5;
    [SerializeField] private float summonRadius = 3f;
    [SerializeField] private bool ignoreEnemiesDuringCharge = true;
    [SerializeField] private bool ignoreObstaclesDuringCharge = true;
    [SerializeField] private bool enableDebugLog = true;

    /// <summary>
    /// Colliders paired with bossCollider by BeginChargeCollisionIgnore; EndChargeCollisionIgnore
    /// re-enables exactly these pairs and empties the list.
    /// </summary>
    private readonly List<Collider2D> ignoredChargeColliders = new List<Collider2D>();

    private Rigidbody2D rb;
    private EnemyController enemyController;
    private EnemyHealth enemyHealth;
    private SpriteRenderer spriteRenderer;
    private Collider2D bossCollider;
    private Transform player;
    private EnemySpawnEntry summonEntry;
    private Color originalColor = Color.white;
    private Vector3 originalScale;
    private float chargeTimer;
    /// <summary>
    /// A separate cooldown for damage dealt while busy, independent of EnemyController's own
    /// contact timer.
    /// </summary>
    private float chargeContactTimer;
    private bool isPhase2;
    private bool hasSummonedPhase2;
    private bool isBusy;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        enemyController = GetComponent<EnemyController>();
        enemyHealth = GetComponent<EnemyHealth>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        bossCollider = GetComponent<Collider2D>();
        originalScale = transform.localScale;

        if (spriteRenderer != null)
        {
            originalColor = spriteRenderer.color;
            spriteRenderer.sortingOrder = bossSortingOrder;
        }
    }

    private void Start()
    {
        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
        if (playerObject != null)
        {
            player = playerObject.transform;
        }

        if (enemyController != null)
        {
            // Applied once, in Start; with the default speed of 2 and a multiplier of 1.5, the
            // chase speed becomes 3.
            enemyController.moveSpeed *= normalSpeedMultiplier;
        }

        chargeTimer = GetCurrentChargeInterval();
    }

    private void Update()
    {
        if (GameManager.Instance != null && GameManager.Instance.IsGameOver)
        {
            return;
        }

        // Ticks even while a charge is running, because the busy check comes after it.
        if (chargeContactTimer > 0f)
        {
            chargeContactTimer -= Time.deltaTime;
        }

        CheckPhase2();

        // The phase check still runs while busy, so phase 2 can begin mid-charge; only the charge
        // countdown pauses.
        if (isBusy || player == null)
        {
            return;
        }

        chargeTimer -= Time.deltaTime;
        if (chargeTimer <= 0f)
        {
            // StartCoroutine runs the routine up to its first yield at once, which sets isBusy and
            // resets the timer before the next frame, so only one charge starts.
            StartCoroutine(ChargeRoutine());
        }
    }

    public void ConfigureSummonEntry(EnemySpawnEntry entry)
    {
        // Keeps its own copy, so the shared asset entry is left unchanged and the copy starts with
        // hasSpawned false.
        summonEntry = entry != null ? entry.CreateRuntimeCopy() : null;
    }

    private void CheckPhase2()
    {
        // A ratio of 0.5 or less triggers the change; for example, 50 of 100 health enters phase
        // 2. After that, isPhase2 returns early, so this runs at most once.
        if (enemyHealth == null || isPhase2 || enemyHealth.HealthRatio > 0.5f)
        {
            return;
        }

        isPhase2 = true;
        // Shortens a pending wait but never lengthens it: with 4 s left and a 3 s phase 2
        // interval, the next charge comes in 3 s; with 1 s left, it stays 1 s.
        chargeTimer = Mathf.Min(chargeTimer, phase2ChargeInterval);

        if (enableDebugLog)
        {
            Debug.Log("Boss Phase 2");
        }

        if (!hasSummonedPhase2)
        {
            hasSummonedPhase2 = true;
            SummonEnemyA();
        }
    }

    private IEnumerator ChargeRoutine()
    {
        isBusy = true;
        chargeTimer = GetCurrentChargeInterval();

        // The target is fixed at this moment, so the dash heads to where the player stood, not to
        // where they move during the windup.
        Vector2 targetPosition = player != null ? (Vector2)player.position : rb.position;
        Vector2 deltaToTarget = GetDeltaToTarget(targetPosition);
        // A near-zero delta would normalize badly, so the boss falls back to dashing right; the
        // distance is then under about 0.03 units.
        Vector2 chargeDirection = deltaToTarget.sqrMagnitude > 0.001f
            ? deltaToTarget.normalized
            : Vector2.right;
        float chargeDistance = deltaToTarget.magnitude;

        if (enemyController != null)
        {
            // Disabling the chase controller stops its FixedUpdate from moving the body, so only
            // this routine moves it until the end.
            enemyController.enabled = false;
        }

        if (enableDebugLog)
        {
            Debug.Log("Boss Charge Start");
        }

        yield return WindupRoutine();

        // Collisions are ignored only for the dash itself, not during windup or recovery.
        BeginChargeCollisionIgnore();
        yield return MoveChargeRoutine(chargeDirection, chargeDistance);
        EndChargeCollisionIgnore();
        yield return RecoveryRoutine();

        if (spriteRenderer != null)
        {
            spriteRenderer.color = originalColor;
        }

        transform.localScale = originalScale;

        if (enemyController != null)
        {
            enemyController.enabled = true;
        }

        if (enableDebugLog)
        {
            Debug.Log("Boss Charge End");
        }

        isBusy = false;
    }

    private void BeginChargeCollisionIgnore()
    {
        if (bossCollider == null)
        {
            return;
        }

        ignoredChargeColliders.Clear();

        if (ignoreEnemiesDuringCharge)
        {
            GameObject[] enemyObjects = GameObject.FindGameObjectsWithTag("Enemy");
            for (int i = 0; i < enemyObjects.Length; i++)
            {
                if (enemyObjects[i] == null || enemyObjects[i] == gameObject)
                {
                    continue;
                }

                IgnoreCollisionForCharge(enemyObjects[i].GetComponent<Collider2D>());
            }
        }

        if (ignoreObstaclesDuringCharge)
        {
            Obstacle2D[] obstacleObjects = FindObjectsByType<Obstacle2D>(
                FindObjectsInactive.Exclude,
                FindObjectsSortMode.None);
            for (int i = 0; i < obstacleObjects.Length; i++)
            {
                if (obstacleObjects[i] == null)
                {
                    continue;
                }

                IgnoreCollisionForCharge(obstacleObjects[i].GetComponent<Collider2D>());
            }

            Collider2D[] allColliders = FindObjectsByType<Collider2D>(
                FindObjectsInactive.Exclude,
                FindObjectsSortMode.None);
            for (int i = 0; i < allColliders.Length; i++)
            {
                // Colliders are also matched by name: any whose GameObject name contains
                // "_ObstacleGhost_" is ignored, even without an Obstacle2D component.
                if (allColliders[i] == null || !allColliders[i].gameObject.name.Contains("_ObstacleGhost_"))
                {
                    continue;
                }

                IgnoreCollisionForCharge(allColliders[i]);
            }
        }

        if (enableDebugLog)
        {
            Debug.Log("Boss Charge Ignore Collisions: " + ignoredChargeColliders.Count);
        }
    }

    private void IgnoreCollisionForCharge(Collider2D otherCollider)
    {
        // Skips the boss's own collider and any duplicates, so a collider found by both searches
        // is recorded once and restored once.
        if (otherCollider == null || otherCollider == bossCollider || ignoredChargeColliders.Contains(otherCollider))
        {
            return;
        }

        Physics2D.IgnoreCollision(bossCollider, otherCollider, true);
        ignoredChargeColliders.Add(otherCollider);
    }

    private void EndChargeCollisionIgnore()
    {
        if (bossCollider == null)
        {
            ignoredChargeColliders.Clear();
            return;
        }

        for (int i = 0; i < ignoredChargeColliders.Count; i++)
        {
            Collider2D otherCollider = ignoredChargeColliders[i];
            if (otherCollider != null)
            {
                // Destroyed colliders compare equal to null and are skipped; the list is cleared
                // either way.
                Physics2D.IgnoreCollision(bossCollider, otherCollider, false);
            }
        }

        ignoredChargeColliders.Clear();
    }

    private IEnumerator WindupRoutine()
    {
        float elapsed = 0f;
        transform.localScale = originalScale * windupScaleMultiplier;

        while (elapsed < chargeWindupDuration)
        {
            elapsed += Time.deltaTime;
            if (spriteRenderer != null)
            {
                // The tint alternates every blinkInterval seconds: with 0.12, elapsed 0.05 falls
                // in slot 0 (windup color) and 0.15 in slot 1 (original). The 0.01 floor keeps the
                // division away from zero.
                bool useWindupColor = Mathf.FloorToInt(elapsed / Mathf.Max(0.01f, blinkInterval)) % 2 == 0;
                spriteRenderer.color = useWindupColor ? windupColor : originalColor;
            }

            yield return null;
        }

        // Ends on the windup color, so the dash starts tinted.
        if (spriteRenderer != null)
        {
            spriteRenderer.color = windupColor;
        }
    }

    private IEnumerator MoveChargeRoutine(Vector2 direction, float distance)
    {
        float movedDistance = 0f;

        while (movedDistance < distance)
        {
            // Distance is advanced per physics step; for example, 14 × a 0.02 s fixed step gives
            // 0.28 units per step.
            float stepDistance = chargeSpeed * Time.fixedDeltaTime;
            movedDistance += stepDistance;
            // The clamp term equals the distance left before this step, so the last step is
            // shortened. For a distance of 1.0 with 0.28-unit steps, the moves are 0.28, 0.28,
            // 0.28 and then 0.16, ending exactly at the captured distance.
            Vector2 nextPosition = rb.position + direction * Mathf.Min(stepDistance, Mathf.Max(0f, distance - movedDistance + stepDistance));

            if (WorldWrapManager.Instance != null)
            {
                nextPosition = WorldWrapManager.Instance.WrapPosition(nextPosition);
            }

            rb.MovePosition(nextPosition);
            // Waiting for the fixed update keeps it to one MovePosition call per physics step.
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator RecoveryRoutine()
    {
        float elapsed = 0f;
        transform.localScale = originalScale;

        if (spriteRenderer != null)
        {
            // Recovery shows a fixed pale red tint that keeps the original alpha; ChargeRoutine
            // restores the original color afterwards.
            spriteRenderer.color = new Color(1f, 0.75f, 0.75f, originalColor.a);
        }

        while (elapsed < chargeRecoveryDuration)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }
    }

    private void SummonEnemyA()
    {
        if (summonEntry == null || summonEntry.prefab == null)
        {
            return;
        }

        for (int i = 0; i < phase2SummonCount; i++)
        {
            // Spreads the summons evenly on a circle: with a count of 5, the angles are 0, 72,
            // 144, 216 and 288 degrees, each summonRadius from the boss.
            float angle = 360f * i / Mathf.Max(1, phase2SummonCount);
            Vector2 offset = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * summonRadius;
            Vector3 summonPosition = transform.position + (Vector3)offset;

            if (WorldWrapManager.Instance != null)
            {
                summonPosition = WorldWrapManager.Instance.WrapPosition(summonPosition);
            }

            GameObject summoned = Instantiate(summonEntry.prefab, summonPosition, Quaternion.identity);
            ApplySummonStats(summoned);
        }

        if (enableDebugLog)
        {
            Debug.Log("Boss Summon EnemyA x5");
        }
    }

    private void ApplySummonStats(GameObject enemyObject)
    {
        if (enemyObject == null || summonEntry == null)
        {
            return;
        }

        EnemyHealth enemyHealth = enemyObject.GetComponent<EnemyHealth>();
        // Health and experience are overwritten only when the entry's overrideStats flag is set.
        if (enemyHealth != null && summonEntry.overrideStats)
        {
            enemyHealth.ApplyRuntimeStats(
                summonEntry.maxHealth,
                summonEntry.experienceOnDeath,
                summonEntry.dropExperience);
        }

        if (enemyHealth != null)
        {
            // Summoned enemies never clear the game on death, whatever their prefab sets.
            enemyHealth.clearGameOnDeath = false;
        }

        EnemyController controller = enemyObject.GetComponent<EnemyController>();
        if (controller != null && summonEntry.overrideStats)
        {
            // A negative configured damage is clamped to 0.
            controller.contactDamage = Mathf.Max(0f, summonEntry.contactDamage);
        }
    }

    private float GetCurrentChargeInterval()
    {
        return isPhase2 ? phase2ChargeInterval : phase1ChargeInterval;
    }

    private Vector2 GetDeltaToTarget(Vector2 targetPosition)
    {
        if (WorldWrapManager.Instance != null)
        {
            return WorldWrapManager.Instance.GetWrappedDelta(rb.position, targetPosition);
        }

        return targetPosition - rb.position;
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        // Acts only while busy (windup, dash or recovery), and needs the controller to read its
        // damage and interval.
        if (!isBusy || enemyController == null || chargeContactTimer > 0f || !collision.gameObject.CompareTag("Player"))
        {
            return;
        }

        PlayerHealth playerHealth = collision.gameObject.GetComponent<PlayerHealth>();
        if (playerHealth != null)
        {
            playerHealth.TakeDamage(enemyController.contactDamage);
            // The cooldown is at least 0.1 s, even if the controller's interval is zero or
            // negative.
            chargeContactTimer = Mathf.Max(0.1f, enemyController.contactInterval);
        }
    }

    private void OnDisable()
    {
        // A charge coroutine halts when the object is disabled, so ignored collisions, tint, scale,
        // the chase controller and the busy flag are restored here.
        EndChargeCollisionIgnore();
        isBusy = false;

        if (spriteRenderer != null)
        {
            spriteRenderer.color = originalColor;
        }

        transform.localScale = originalScale;

        if (enemyController != null)
        {
            enemyController.enabled = true;
        }
    }

    private void OnDestroy()
    {
        // Restores any pairs still recorded when the object is destroyed; if OnDisable already
        // ran, the list is empty and nothing changes.
        EndChargeCollisionIgnore();
    }
}
