/*
 * A projectile that moves at a constant velocity, damages the first enemy-tagged collider it
 * touches, and then removes itself. Initialize must be called after spawning to set direction,
 * speed and damage. The object is also destroyed once lifeTime ends, or when it leaves the world
 * rectangle reported by WorldWrapManager.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class Projectile : MonoBehaviour
{
    public float lifeTime = 2f;

    private Rigidbody2D rb;
    private float damage;
    private Vector2 velocity;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    public void Initialize(Vector2 direction, float speed, float newDamage, float scaleMultiplier)
    {
        damage = newDamage;
        velocity = direction * speed;
        // The velocity is stored and applied again every FixedUpdate, so the speed stays constant
        // whatever else acts on the body.
        rb.linearVelocity = velocity;
        // Multiplies the current scale, so calling this more than once compounds the scaling.
        transform.localScale *= scaleMultiplier;

        Destroy(gameObject, lifeTime);
    }

    private void FixedUpdate()
    {
        rb.linearVelocity = velocity;

        if (IsOutsideWorldBounds())
        {
            Destroy(gameObject);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.CompareTag("Enemy"))
        {
            return;
        }

        EnemyHealth enemyHealth = collision.GetComponent<EnemyHealth>();
        if (enemyHealth != null)
        {
            enemyHealth.TakeDamage(damage);
        }

        // Runs for any enemy-tagged contact, even one with no EnemyHealth, so the projectile never
        // passes through an enemy.
        Destroy(gameObject);
    }

    private bool IsOutsideWorldBounds()
    {
        if (WorldWrapManager.Instance == null)
        {
            // Without a manager there are no bounds, and only lifeTime removes the projectile.
            return false;
        }

        Vector2 center = WorldWrapManager.Instance.worldCenter;
        Vector2 size = WorldWrapManager.Instance.worldSize;
        float halfWidth = size.x * 0.5f;
        float halfHeight = size.y * 0.5f;
        Vector2 pos = rb.position;

        // Edges count as inside; with center (0,0) and size (100,60), x = 50 is kept and x = 51 is
        // outside.
        return pos.x < center.x - halfWidth
               || pos.x > center.x + halfWidth
               || pos.y < center.y - halfHeight
               || pos.y > center.y + halfHeight;
    }
}
