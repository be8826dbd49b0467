/*
 * Keeps an obstacle solid in a wrapped world and present on both sides of the seam. Setup makes
 * the collider non-trigger and any Rigidbody2D static, and turns off WrapSpriteGhosts so only this
 * component makes copies. Awake builds eight ghost objects, one per neighbouring world tile, each
 * with a matching SpriteRenderer and collider. LateUpdate then re-places them and copies renderer
 * state every frame. Ghosts show only while createWrappedCopies is set and WorldWrapManager uses
 * seamless visual wrap.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class Obstacle2D : MonoBehaviour
{
	[Header("Wrap")]
	[SerializeField]
	private bool createWrappedCopies = true;

	/// <summary>
	/// Unit offsets to the eight surrounding tiles. Index i matches ghosts[i] and the
	/// "_ObstacleGhost_" name suffix.
	/// </summary>
	private static readonly Vector2[] GhostDirections = new Vector2[]
	{
		new Vector2(-1f, 0f),
		new Vector2(1f, 0f),
		new Vector2(0f, -1f),
		new Vector2(0f, 1f),
		new Vector2(-1f, -1f),
		new Vector2(-1f, 1f),
		new Vector2(1f, -1f),
		new Vector2(1f, 1f)
	};

	private SpriteRenderer sourceRenderer;

	private Collider2D sourceCollider;

	/// <summary>
	/// Stays null if createWrappedCopies is off at Awake. SyncGhosts then does nothing, even if the
	/// flag is turned on later.
	/// </summary>
	private GhostInstance[] ghosts;

	private void Awake()
	{
		this.CacheComponents();
		this.EnsureObstacleSetup();
		this.CreateGhostsIfNeeded();
		this.SyncGhosts();
	}

	private void OnEnable()
	{
		// Re-shows the ghosts after a disable. SyncGhosts hides them again at once if wrapping is
		// off.
		this.SetGhostsActive(true);
		this.SyncGhosts();
	}

	private void LateUpdate()
	{
		this.SyncGhosts();
	}

	private void OnDisable()
	{
		this.SetGhostsActive(false);
	}

	private void OnDestroy()
	{
		if (this.ghosts == null)
		{
			return;
		}

		foreach (GhostInstance ghostInstance in this.ghosts)
		{
			if (ghostInstance != null && ghostInstance.transform != null)
			{
				// Ghosts sit under this object's parent rather than under the obstacle, so
				// destroying the obstacle does not take them with it.
				UnityEngine.Object.Destroy(ghostInstance.transform.gameObject);
			}
		}
	}

	private void OnValidate()
	{
		// Runs on inspector edits, so it only reapplies setup and never creates ghosts.
		this.CacheComponents();
		this.EnsureObstacleSetup();
	}

	private void CacheComponents()
	{
		this.sourceRenderer = base.GetComponent<SpriteRenderer>();
		this.sourceCollider = base.GetComponent<Collider2D>();
	}

	private void EnsureObstacleSetup()
	{
		if (this.sourceCollider != null)
		{
			this.sourceCollider.isTrigger = false;
		}

		Rigidbody2D body = base.GetComponent<Rigidbody2D>();
		if (body != null)
		{
			body.bodyType = RigidbodyType2D.Static;
			body.gravityScale = 0f;
			body.linearVelocity = Vector2.zero;
			body.angularVelocity = 0f;
		}

		WrapSpriteGhosts spriteGhosts = base.GetComponent<WrapSpriteGhosts>();
		if (spriteGhosts != null)
		{
			spriteGhosts.enabled = false;
		}
	}

	private void CreateGhostsIfNeeded()
	{
		if (!this.createWrappedCopies || this.ghosts != null)
		{
			return;
		}

		this.ghosts = new GhostInstance[GhostDirections.Length];
		for (int i = 0; i < GhostDirections.Length; i++)
		{
			GameObject ghostObject = new GameObject(base.name + "_ObstacleGhost_" + i);
			// Sharing the obstacle's parent lets SyncGhosts copy localScale directly and still
			// match the obstacle's world size.
			ghostObject.transform.SetParent(base.transform.parent, false);
			// Ghosts share the obstacle's layer and tag, so collision rules treat them alike.
			ghostObject.layer = base.gameObject.layer;
			ghostObject.tag = base.gameObject.tag;

			GhostInstance ghostInstance = new GhostInstance
			{
				transform = ghostObject.transform
			};

			// A ghost gets a renderer only when the source has one; SyncGhosts fills in the sprite
			// and settings.
			if (this.sourceRenderer != null)
			{
				ghostInstance.spriteRenderer = ghostObject.AddComponent<SpriteRenderer>();
			}

			if (this.sourceCollider != null)
			{
				ghostInstance.collider = this.CreateMatchingCollider(ghostObject, this.sourceCollider);
			}

			this.ghosts[i] = ghostInstance;
		}
	}

	private Collider2D CreateMatchingCollider(GameObject ghostObject, Collider2D originalCollider)
	{
		Collider2D collider;

		// Only the local shape is copied here. The ghost transform supplies rotation and scale,
		// which SyncGhosts matches to the source.
		if (originalCollider is BoxCollider2D boxCollider)
		{
			BoxCollider2D ghost = ghostObject.AddComponent<BoxCollider2D>();
			ghost.size = boxCollider.size;
			ghost.edgeRadius = boxCollider.edgeRadius;
			collider = ghost;
		}
		else if (originalCollider is CircleCollider2D circleCollider)
		{
			CircleCollider2D ghost = ghostObject.AddComponent<CircleCollider2D>();
			ghost.radius = circleCollider.radius;
			collider = ghost;
		}
		else if (originalCollider is CapsuleCollider2D capsuleCollider)
		{
			CapsuleCollider2D ghost = ghostObject.AddComponent<CapsuleCollider2D>();
			ghost.size = capsuleCollider.size;
			ghost.direction = capsuleCollider.direction;
			collider = ghost;
		}
		else if (originalCollider is PolygonCollider2D polygonCollider)
		{
			PolygonCollider2D ghost = ghostObject.AddComponent<PolygonCollider2D>();
			ghost.pathCount = polygonCollider.pathCount;

			for (int i = 0; i < polygonCollider.pathCount; i++)
			{
				ghost.SetPath(i, polygonCollider.GetPath(i));
			}

			collider = ghost;
		}
		else if (originalCollider is EdgeCollider2D edgeCollider)
		{
			EdgeCollider2D ghost = ghostObject.AddComponent<EdgeCollider2D>();
			ghost.points = edgeCollider.points;
			ghost.edgeRadius = edgeCollider.edgeRadius;
			collider = ghost;
		}
		else
		{
			// For an unsupported collider type the ghost stays visual only, with no collision.
			Debug.LogWarning("Obstacle2D could not copy collider type " + originalCollider.GetType().Name + " on " + base.name + ".", this);
			return null;
		}

		this.CopySharedColliderSettings(originalCollider, collider);

		return collider;
	}

	private void CopySharedColliderSettings(Collider2D source, Collider2D destination)
	{
		if (destination == null)
		{
			return;
		}

		destination.enabled = source.enabled;
		destination.offset = source.offset;
		destination.sharedMaterial = source.sharedMaterial;
		destination.usedByEffector = source.usedByEffector;
		// Forced off to match EnsureObstacleSetup, even if the source was later switched to a
		// trigger.
		destination.isTrigger = false;
	}

	private void SyncGhosts()
	{
		if (this.ghosts == null)
		{
			return;
		}

		bool shouldShowGhosts = this.createWrappedCopies
			&& WorldWrapManager.Instance != null
			&& WorldWrapManager.Instance.useSeamlessVisualWrap;

		this.SetGhostsActive(shouldShowGhosts);
		if (!shouldShowGhosts)
		{
			return;
		}

		Vector2 worldSize = WorldWrapManager.Instance.worldSize;

		for (int i = 0; i < this.ghosts.Length; i++)
		{
			GhostInstance ghostInstance = this.ghosts[i];

			if (ghostInstance == null || ghostInstance.transform == null)
			{
				continue;
			}

			// The offset is worldSize times the direction. With worldSize (40, 30) and direction
			// (1, -1), the ghost sits at (+40, -30) from the obstacle.
			ghostInstance.transform.position = base.transform.position + (Vector3)Vector2.Scale(worldSize, GhostDirections[i]);
			ghostInstance.transform.rotation = base.transform.rotation;
			ghostInstance.transform.localScale = base.transform.localScale;

			if (this.sourceRenderer != null && ghostInstance.spriteRenderer != null)
			{
				// Copied every frame, so sprite swaps, tint or sorting changes on the source show
				// on all copies.
				ghostInstance.spriteRenderer.enabled = this.sourceRenderer.enabled;
				ghostInstance.spriteRenderer.sprite = this.sourceRenderer.sprite;
				ghostInstance.spriteRenderer.color = this.sourceRenderer.color;
				ghostInstance.spriteRenderer.flipX = this.sourceRenderer.flipX;
				ghostInstance.spriteRenderer.flipY = this.sourceRenderer.flipY;
				ghostInstance.spriteRenderer.drawMode = this.sourceRenderer.drawMode;
				ghostInstance.spriteRenderer.size = this.sourceRenderer.size;
				ghostInstance.spriteRenderer.sortingLayerID = this.sourceRenderer.sortingLayerID;
				ghostInstance.spriteRenderer.sortingOrder = this.sourceRenderer.sortingOrder;
				ghostInstance.spriteRenderer.maskInteraction = this.sourceRenderer.maskInteraction;
				ghostInstance.spriteRenderer.sharedMaterial = this.sourceRenderer.sharedMaterial;
			}

			if (ghostInstance.collider != null && this.sourceCollider != null)
			{
				// Mirrors the source collider's toggle, so disabling the original also removes
				// collision from the copies.
				ghostInstance.collider.enabled = this.sourceCollider.enabled;
			}
		}
	}

	private void SetGhostsActive(bool isActive)
	{
		if (this.ghosts == null)
		{
			return;
		}

		foreach (GhostInstance ghostInstance in this.ghosts)
		{
			if (ghostInstance != null && ghostInstance.transform != null)
			{
				ghostInstance.transform.gameObject.SetActive(isActive);
			}
		}
	}

	/// <summary>
	/// spriteRenderer or collider is null when the source had no renderer or had a collider type
	/// that could not be copied.
	/// </summary>
	private sealed class GhostInstance
	{
		public Transform transform;

		public SpriteRenderer spriteRenderer;

		public Collider2D collider;
	}
}
