/*
 * Draws a health bar above the player from two tinted copies of a shared runtime white sprite.
 * Awake builds a root child holding background and fill renderers. LateUpdate places the root and
 * scales the fill by currentHealth over maxHealth, anchored to the left edge.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerStats))]
public class PlayerHealthBar : MonoBehaviour
{
	public Vector3 localOffset = new Vector3(0f, 1.62f, 0f);

	public Vector2 barSize = new Vector2(1.2f, 0.14f);

	public Color fillColor = new Color(0.2f, 0.9f, 0.3f, 1f);

	public Color backgroundColor = new Color(0.1f, 0.1f, 0.1f, 0.75f);

	public int sortingOrder = 100;

	/// <summary>
	/// A single 1×1 white sprite at 1 pixel per unit, shared by every bar, so each renderer's
	/// localScale is its size in the bar root's units.
	/// </summary>
	private static Sprite runtimeSprite;

	private PlayerStats playerStats;

	private SpriteRenderer playerSpriteRenderer;

	private Transform barRoot;

	private Transform fillTransform;

	private SpriteRenderer fillRenderer;

	private SpriteRenderer backgroundRenderer;

	private void Awake()
	{
		this.playerStats = base.GetComponent<PlayerStats>();
		this.playerSpriteRenderer = base.GetComponent<SpriteRenderer>();
		this.CreateBarObjects();
	}

	private void LateUpdate()
	{
		if (this.playerStats == null || this.barRoot == null || this.fillTransform == null)
		{
			return;
		}

		// Set in world space, so the offset ignores the player's rotation. As a child, the bar
		// still inherits the player's scale.
		this.barRoot.position = base.transform.position + this.localOffset;

		// A non-positive maxHealth shows an empty bar instead of dividing by zero.
		float healthRatio = this.playerStats.maxHealth <= 0f ? 0f : Mathf.Clamp01(this.playerStats.currentHealth / this.playerStats.maxHealth);
		this.fillTransform.localScale = new Vector3(this.barSize.x * healthRatio, this.barSize.y, 1f);
		// Shifts the centred fill left by half its missing width. With width 1.2 at half health,
		// scale 0.6 and x -0.3 put its left edge at -0.6, matching the background.
		this.fillTransform.localPosition = new Vector3((-this.barSize.x + this.fillTransform.localScale.x) * 0.5f, 0f, 0f);

		this.backgroundRenderer.enabled = true;
		this.fillRenderer.enabled = true;
	}

	private void OnDestroy()
	{
		if (this.barRoot != null)
		{
			Destroy(this.barRoot.gameObject);
		}
	}

	private void CreateBarObjects()
	{
		Sprite sprite = this.GetRuntimeSprite();
		this.barRoot = new GameObject("PlayerHealthBar").transform;
		this.barRoot.SetParent(base.transform, false);

		this.backgroundRenderer = this.CreateBarRenderer("Background", this.backgroundColor, sprite);
		this.backgroundRenderer.transform.SetParent(this.barRoot, false);
		this.backgroundRenderer.transform.localScale = new Vector3(this.barSize.x, this.barSize.y, 1f);

		this.fillRenderer = this.CreateBarRenderer("Fill", this.fillColor, sprite);
		this.fillRenderer.transform.SetParent(this.barRoot, false);
		this.fillTransform = this.fillRenderer.transform;
		this.fillTransform.localScale = new Vector3(this.barSize.x, this.barSize.y, 1f);

		// Wrap ghosts are added only if seamless wrap is on when the bar is built; turning it on
		// later adds none.
		if (WorldWrapManager.Instance != null && WorldWrapManager.Instance.useSeamlessVisualWrap)
		{
			this.backgroundRenderer.gameObject.AddComponent<WrapSpriteGhosts>();
			this.fillRenderer.gameObject.AddComponent<WrapSpriteGhosts>();
		}
	}

	private SpriteRenderer CreateBarRenderer(string objectName, Color color, Sprite sprite)
	{
		GameObject barObject = new GameObject(objectName);
		SpriteRenderer renderer = barObject.AddComponent<SpriteRenderer>();
		renderer.sprite = sprite;
		renderer.color = color;
		// Uses the player's sorting layer when the player has a SpriteRenderer, otherwise layer ID
		// 0.
		renderer.sortingLayerID = this.playerSpriteRenderer != null ? this.playerSpriteRenderer.sortingLayerID : 0;
		renderer.sortingOrder = this.sortingOrder;
		return renderer;
	}

	private Sprite GetRuntimeSprite()
	{
		if (PlayerHealthBar.runtimeSprite == null)
		{
			PlayerHealthBar.runtimeSprite = Sprite.Create(
				Texture2D.whiteTexture,
				new Rect(0f, 0f, 1f, 1f),
				new Vector2(0.5f, 0.5f),
				1f
			);
			PlayerHealthBar.runtimeSprite.name = "RuntimeWhiteSprite";
		}

		return PlayerHealthBar.runtimeSprite;
	}
}
