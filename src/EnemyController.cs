/*
 * Moves an enemy straight toward the object tagged Player on each physics step, using the wrap
 * manager's shortest delta and wrapping the new position whenever a WorldWrapManager instance
 * exists. On Awake, each instance tells physics to ignore collisions between its collider and
 * every collider already in a shared static list, then adds its own, so enemies pass through one
 * another. OnDestroy takes it out of the list again. Touching the player deals contactDamage, then
 * blocks further hits until contactInterval seconds have been counted down in Update.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class EnemyController : MonoBehaviour
{
    public float moveSpeed = 2f;
    public float contactDamage = 10f;
    public float contactInterval = 1f;

    private Rigidbody2D rb;
    private Transform target;
    private float contactTimer = 0f;
    private SpriteRenderer spriteRenderer;
    private Collider2D enemyCollider;
    /// <summary>
    /// Shared by all enemies; holds the colliders of live instances so each new enemy can be paired
    /// against all of them.
    /// </summary>
    private static readonly System.Collections.Generic.List<Collider2D> RegisteredEnemyColliders = new System.Collections.Generic.List<Collider2D>();

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        enemyCollider = GetComponent<Collider2D>();
        RegisterEnemyCollider();
    }

    void Start()
    {
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            target = playerObj.transform;
        }
    }

    void FixedUpdate()
    {
        // The target is looked up only once, in Start; if no Player-tagged object existed then,
        // the enemy stays still.
        if (target == null) return;

        Vector2 directionVector = target.position - transform.position;
        if (WorldWrapManager.Instance != null)
        {
            directionVector = WorldWrapManager.Instance.GetWrappedDelta(rb.position, target.position);
        }

        Vector2 direction = directionVector.normalized;
        Vector2 newPos = rb.position + direction * moveSpeed * Time.fixedDeltaTime;

        if (spriteRenderer != null)
        {
            // The sprite faces left by default, so moving right sets flipX; the 0.01 dead zone
            // keeps the current facing when motion is nearly vertical.
            if (direction.x > 0.01f) spriteRenderer.flipX = true;
            else if (direction.x < -0.01f) spriteRenderer.flipX = false;
        }

        if (WorldWrapManager.Instance != null)
        {
            newPos = WorldWrapManager.Instance.WrapPosition(newPos);
        }

        rb.MovePosition(newPos);
    }

    void Update()
    {
        if (contactTimer > 0f)
        {
            contactTimer -= Time.deltaTime;
        }
    }

    void OnDestroy()
    {
        if (enemyCollider != null)
        {
            RegisteredEnemyColliders.Remove(enemyCollider);
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (!collision.gameObject.CompareTag("Player")) return;
        if (contactTimer > 0f) return;

        PlayerHealth playerHealth = collision.gameObject.GetComponent<PlayerHealth>();
        if (playerHealth != null)
        {
            playerHealth.TakeDamage(contactDamage);
            contactTimer = contactInterval;
        }
    }

    private void RegisterEnemyCollider()
    {
        if (enemyCollider == null)
        {
            return;
        }

        // Entries whose objects were destroyed compare equal to null in Unity and are skipped
        // rather than passed to physics.
        for (int i = 0; i < RegisteredEnemyColliders.Count; i++)
        {
            Collider2D otherCollider = RegisteredEnemyColliders[i];
            if (otherCollider == null)
            {
                continue;
            }

            Physics2D.IgnoreCollision(enemyCollider, otherCollider, true);
        }

        RegisteredEnemyColliders.Add(enemyCollider);
    }
}
