/*
 * Pulls the gem toward the player and credits experience when it arrives or is touched. Update
 * finds the tagged player when needed and checks a pickup radius built from PermanentUpgradeData
 * and PlayerStats. Once attraction starts, the gem homes in every frame at an accelerating, capped
 * speed, so leaving the radius does not stop it. Collect is the single exit, and a flag lets it
 * run only once.
 */
using UnityEngine;

// EXP石。獲得範囲内に入るとプレイヤーへ引き寄せられ、LevelSystemに経験値を与える。
public class ExperienceGem : MonoBehaviour
{
	public int experienceAmount = 1;

	public float attractionInitialSpeed = 5f;

	public float attractionAcceleration = 20f;

	public float attractionMaxSpeed = 25f;

	public bool enableDebugLog;

	/// <summary>
	/// A gem this close to the player is collected without moving further.
	/// </summary>
	private const float CollectDistance = 0.25f;

	private Transform player;

	private LevelSystem playerLevelSystem;

	private PlayerStats playerStats;

	/// <summary>
	/// Destroy takes effect at the end of the frame, so this flag stops trigger contact and
	/// movement from both granting experience.
	/// </summary>
	private bool collected;

	private bool isAttracting;

	private float currentAttractionSpeed;

	private void Start()
	{
		this.EnsurePlayerReference();
	}

	private void Update()
	{
		if (this.collected)
		{
			return;
		}

		// The tag lookup is skipped once all three references are cached. If the player lacks
		// LevelSystem or PlayerStats, the lookup repeats every frame.
		this.EnsurePlayerReference();

		if (this.player == null)
		{
			return;
		}

		if (this.isAttracting)
		{
			this.MoveTowardPlayer();
			return;
		}

		if (this.IsInsidePickupRadius())
		{
			this.StartAttraction(this.player);
		}
	}

	public void StartAttraction()
	{
		this.EnsurePlayerReference();
		this.StartAttraction(this.player);
	}

	/// <summary>
	/// If a component is missing on target, the one cached earlier is kept. Taking the max means a
	/// repeated call never slows a moving gem: a current speed of 12 with an initial speed of 5
	/// stays 12.
	/// </summary>
	public void StartAttraction(Transform target)
	{
		if (this.collected || target == null)
		{
			return;
		}

		this.player = target;

		LevelSystem level = target.GetComponent<LevelSystem>();
		if (level != null)
		{
			this.playerLevelSystem = level;
		}

		PlayerStats stats = target.GetComponent<PlayerStats>();
		if (stats != null)
		{
			this.playerStats = stats;
		}

		this.isAttracting = true;
		this.currentAttractionSpeed = Mathf.Max(this.currentAttractionSpeed, this.attractionInitialSpeed);
	}

	private void EnsurePlayerReference()
	{
		if (this.player != null && this.playerLevelSystem != null && this.playerStats != null)
		{
			return;
		}

		GameObject playerObject = GameObject.FindGameObjectWithTag("Player");

		if (playerObject == null)
		{
			return;
		}

		this.player = playerObject.transform;
		this.playerLevelSystem = playerObject.GetComponent<LevelSystem>();
		this.playerStats = playerObject.GetComponent<PlayerStats>();
	}

	private void MoveTowardPlayer()
	{
		Vector2 toPlayer = this.GetDeltaFromGemToPlayer();
		float distance = toPlayer.magnitude;

		if (distance <= CollectDistance)
		{
			this.Collect(this.playerLevelSystem);
			return;
		}

		float pickupSpeedMultiplier = this.playerStats != null
			? this.playerStats.StagePickupMaxSpeedMultiplier
			: 1f;
		float effectiveMaxSpeed = this.attractionMaxSpeed
			* PermanentUpgradeData.PickupMaxSpeedMultiplier
			* pickupSpeedMultiplier;

		// Example: max 25 × permanent 1.2 × stage 1 gives a cap of 30. Starting from 5, with
		// acceleration 20 and a 0.02 s frame, the speed becomes 5.4.
		this.currentAttractionSpeed = Mathf.Min(
			effectiveMaxSpeed,
			this.currentAttractionSpeed + this.attractionAcceleration * Time.deltaTime
		);

		float moveDistance = this.currentAttractionSpeed * Time.deltaTime;

		// Collecting when this frame's step would reach or pass the player keeps the gem from
		// overshooting and circling.
		if (moveDistance >= distance)
		{
			this.Collect(this.playerLevelSystem);
			return;
		}

		Vector3 nextPosition = this.transform.position + (Vector3)(toPlayer.normalized * moveDistance);

		if (WorldWrapManager.Instance != null)
		{
			nextPosition = WorldWrapManager.Instance.WrapPosition(nextPosition);
		}

		this.transform.position = nextPosition;
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (!collision.CompareTag("Player"))
		{
			return;
		}

		LevelSystem levelSystem = collision.GetComponent<LevelSystem>();
		// Contact collects even without attraction. If that collider has no LevelSystem, the gem
		// is destroyed and grants nothing.
		this.Collect(levelSystem);
	}

	private bool IsInsidePickupRadius()
	{
		float radius = this.GetPickupRadius();

		// A zero or negative radius turns off proximity pickup, leaving only contact or
		// StartAttraction.
		if (radius <= 0f)
		{
			return false;
		}

		float sqrDistance = this.GetDeltaFromPlayerToGem().sqrMagnitude;
		return sqrDistance <= radius * radius;
	}

	private float GetPickupRadius()
	{
		float stageBonus = this.playerStats != null ? this.playerStats.StagePickupRadiusBonus : 0f;
		return PermanentUpgradeData.PickupRadius + stageBonus;
	}

	private Vector2 GetDeltaFromPlayerToGem()
	{
		if (WorldWrapManager.Instance != null)
		{
			return WorldWrapManager.Instance.GetWrappedDelta(this.player.position, this.transform.position);
		}

		return this.transform.position - this.player.position;
	}

	private Vector2 GetDeltaFromGemToPlayer()
	{
		if (WorldWrapManager.Instance != null)
		{
			return WorldWrapManager.Instance.GetWrappedDelta(this.transform.position, this.player.position);
		}

		return this.player.position - this.transform.position;
	}

	private void Collect(LevelSystem levelSystem)
	{
		if (this.collected)
		{
			return;
		}

		this.collected = true;

		if (levelSystem != null)
		{
			levelSystem.AddExperience(this.experienceAmount);
		}

		if (this.enableDebugLog)
		{
			Debug.Log($"ExperienceGem collected. ExperienceAmount:{this.experienceAmount}");
		}

		AudioManager.Instance.PlayLimitedSE("get", 0.06f);

		Destroy(this.gameObject);
	}
}
