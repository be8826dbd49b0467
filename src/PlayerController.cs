/*
 * Reads movement input each frame and moves the Rigidbody2D on the physics step. Update normalizes
 * the raw axes so diagonals are not faster, for example (1, 1) becomes about (0.707, 0.707), and
 * drives the IsMoving flag and the sprite flip. FixedUpdate steps by PlayerStats.moveSpeed and
 * wraps the target position when WorldWrapManager exists.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(PlayerStats))]
public class PlayerController : MonoBehaviour
{
	public Vector2 MoveInput => this.moveInput;

	public Vector2 LastMoveDirection => this.lastMoveDirection;

	private Rigidbody2D rb;

	private PlayerStats stats;

	private Animator animator;

	private SpriteRenderer spriteRenderer;

	private Vector2 moveInput;

	/// <summary>
	/// Starts facing left and changes only on non-zero input, so it keeps the last heading while
	/// idle.
	/// </summary>
	private Vector2 lastMoveDirection = Vector2.left;

	private void Awake()
	{
		this.rb = base.GetComponent<Rigidbody2D>();
		this.stats = base.GetComponent<PlayerStats>();
		this.animator = base.GetComponent<Animator>();
		this.spriteRenderer = base.GetComponent<SpriteRenderer>();
	}

	private void Update()
	{
		this.moveInput.x = Input.GetAxisRaw("Horizontal");
		this.moveInput.y = Input.GetAxisRaw("Vertical");
		this.moveInput = this.moveInput.normalized;

		if (this.moveInput.sqrMagnitude > 0.001f)
		{
			this.lastMoveDirection = this.moveInput;
		}

		if (this.animator != null)
		{
			this.animator.SetBool("IsMoving", this.moveInput.sqrMagnitude > 0.001f);
		}

		if (this.spriteRenderer != null)
		{
			// Zero horizontal input leaves the flip unchanged.
			if (this.moveInput.x > 0.01f)
			{
				this.spriteRenderer.flipX = true;
			}
			else if (this.moveInput.x < -0.01f)
			{
				this.spriteRenderer.flipX = false;
			}
		}
	}

	private void FixedUpdate()
	{
		Vector2 nextPosition = this.rb.position + this.moveInput * this.stats.moveSpeed * Time.fixedDeltaTime;

		if (WorldWrapManager.Instance != null)
		{
			nextPosition = WorldWrapManager.Instance.WrapPosition(nextPosition);
		}

		this.rb.MovePosition(nextPosition);
	}
}
