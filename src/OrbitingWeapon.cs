/*
 * A weapon object that circles an owner transform at a fixed radius while spinning on its own
 * axis, and damages enemies it overlaps. Configure must run first to set the owner, motion and
 * damage values. After that, Update advances both angles each frame and UpdateTransform places the
 * object. Trigger enter and stay callbacks both go to TryDamageEnemy, which keeps a per-enemy
 * cooldown so an enemy in steady contact is hit at most once per hitInterval. When the owner is
 * gone, the weapon destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class OrbitingWeapon : MonoBehaviour
{
    private Transform owner;
    private float orbitRadius;
    private float orbitSpeed;
    private float damage;
    private float currentAngle;
    private float selfSpinSpeed;
    private float currentSpinAngle;

    /// <summary>
    /// Keyed by the EnemyHealth instance ID; the value is the earliest Time.time at which that
    /// enemy may be hit again.
    /// </summary>
    private readonly Dictionary<int, float> nextHitTimes = new();
    private float hitInterval = 0.2f;

    public void Configure(
        Transform newOwner,
        float newOrbitRadius,
        float newOrbitSpeed,
        float newDamage,
        float startAngle,
        float newSelfSpinSpeed,
        float newHitInterval)
    {
        owner = newOwner;
        orbitRadius = newOrbitRadius;
        orbitSpeed = newOrbitSpeed;
        damage = newDamage;
        currentAngle = startAngle;
        selfSpinSpeed = newSelfSpinSpeed;
        // Clamped to at least 0.01 seconds, so a zero or negative interval becomes 0.01 instead of
        // allowing a hit on every stay callback.
        hitInterval = Mathf.Max(0.01f, newHitInterval);

        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            // Trigger mode makes contacts raise the OnTrigger callbacks below instead of colliding
            // physically.
            col.isTrigger = true;
        }

        // Places the weapon on its orbit at once, before the first Update.
        UpdateTransform();
    }

    private void Update()
    {
        if (owner == null)
        {
            Destroy(gameObject);
            return;
        }

        // Both angles are in degrees per second; an orbitSpeed of 180 gives half a turn each
        // second.
        currentAngle += orbitSpeed * Time.deltaTime;
        currentSpinAngle += selfSpinSpeed * Time.deltaTime;
        UpdateTransform();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        TryDamageEnemy(collision);
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        TryDamageEnemy(collision);
    }

    private void UpdateTransform()
    {
        if (owner == null)
        {
            return;
        }

        // Rotates the unit right vector by currentAngle around Z and scales it by the radius;
        // angle 90 with radius 2 gives (0, 2).
        Vector2 circular = Quaternion.Euler(0f, 0f, currentAngle) * Vector2.right * orbitRadius;
        Vector3 worldPosition = owner.position + (Vector3)circular;
        if (WorldWrapManager.Instance != null)
        {
            worldPosition = WorldWrapManager.Instance.WrapPosition(worldPosition);
        }
        transform.position = worldPosition;
        transform.rotation = Quaternion.Euler(0f, 0f, currentSpinAngle);
    }

    private void TryDamageEnemy(Collider2D collision)
    {
        if (!collision.CompareTag("Enemy"))
        {
            return;
        }

        EnemyHealth enemyHealth = collision.GetComponent<EnemyHealth>();
        if (enemyHealth == null)
        {
            return;
        }

        int enemyId = enemyHealth.GetInstanceID();
        float now = Time.time;
        // An enemy with no entry yet is hit at once; otherwise the hit is skipped until its stored
        // time has passed.
        if (nextHitTimes.TryGetValue(enemyId, out float nextAllowedHitTime) && now < nextAllowedHitTime)
        {
            return;
        }

        enemyHealth.TakeDamage(damage);
        // With now = 3.0 and interval 0.2, the enemy can next be damaged at 3.2, even while it
        // stays inside the trigger.
        nextHitTimes[enemyId] = now + hitInterval;
    }
}
