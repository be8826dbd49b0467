/*
 * Applies incoming damage through PlayerStats, flashes a tint on all child sprites and triggers
 * game over at zero health. Update adds regeneration in whole-second steps. Sprite colors are
 * captured in Awake, and every restore returns to those captured colors.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(PlayerStats))]
public class PlayerHealth : MonoBehaviour
{
	[Header("Damage Flash")]
	[SerializeField]
	private Color damageFlashColor = new Color(1f, 0.25f, 0.25f, 1f);

	[SerializeField]
	[Min(1)]
	private int damageFlashCount = 3;

	[SerializeField]
	[Min(0.01f)]
	private float damageFlashOnDuration = 0.08f;

	[SerializeField]
	[Min(0.01f)]
	private float damageFlashOffDuration = 0.08f;

	private PlayerStats stats;

	private float regenTimer;

	private SpriteRenderer[] spriteRenderers;

	private Color[] originalColors;

	private Coroutine damageFlashCoroutine;

	private void Awake()
	{
		this.stats = base.GetComponent<PlayerStats>();
		this.CacheSpriteRenderers();
	}

	public void TakeDamage(float damage)
	{
		// Ignoring hits once health is zero keeps GameManager.GameOver from being called again.
		if (this.stats == null || this.stats.currentHealth <= 0f)
		{
			return;
		}

		float previousHealth = this.stats.currentHealth;
		// Reduction never drops a hit below 1: damage 10 against reduction 12 still deals 1.
		float finalDamage = Mathf.Max(1f, damage - this.stats.damageReduction);
		this.stats.currentHealth -= finalDamage;

		if (this.stats.currentHealth < previousHealth)
		{
			this.PlayDamageFlash();

			AudioManager.Instance.PlayLimitedSE("damage", 0.2f);
		}

		if (this.stats.currentHealth <= 0f)
		{
			this.stats.currentHealth = 0f;
			GameManager.Instance.GameOver();
		}
	}

	private void PlayDamageFlash()
	{
		if (this.damageFlashCoroutine != null)
		{
			// A stopped routine may leave the flash color applied, so colors are restored before
			// the restart.
			this.StopCoroutine(this.damageFlashCoroutine);
			this.RestoreOriginalColors();
		}

		this.damageFlashCoroutine = this.StartCoroutine(this.DamageFlashRoutine());
	}

	private IEnumerator DamageFlashRoutine()
	{
		if (this.spriteRenderers == null || this.spriteRenderers.Length == 0)
		{
			this.CacheSpriteRenderers();
		}

		for (int i = 0; i < this.damageFlashCount; i++)
		{
			this.SetSpriteColors(this.damageFlashColor);
			// Realtime waits keep the flash running while Time.timeScale is 0. With 3 flashes and
			// 0.08 s phases, the flash lasts 0.48 s.
			yield return new WaitForSecondsRealtime(this.damageFlashOnDuration);

			this.RestoreOriginalColors();
			yield return new WaitForSecondsRealtime(this.damageFlashOffDuration);
		}

		this.RestoreOriginalColors();
		this.damageFlashCoroutine = null;
	}

	private void CacheSpriteRenderers()
	{
		// Includes inactive children. Colors set elsewhere after this point are overwritten by the
		// next restore.
		this.spriteRenderers = base.GetComponentsInChildren<SpriteRenderer>(true);
		this.originalColors = new Color[this.spriteRenderers.Length];

		for (int i = 0; i < this.spriteRenderers.Length; i++)
		{
			this.originalColors[i] = this.spriteRenderers[i] != null
				? this.spriteRenderers[i].color
				: Color.white;
		}
	}

	private void SetSpriteColors(Color color)
	{
		if (this.spriteRenderers == null)
		{
			return;
		}

		for (int i = 0; i < this.spriteRenderers.Length; i++)
		{
			if (this.spriteRenderers[i] != null)
			{
				this.spriteRenderers[i].color = color;
			}
		}
	}

	private void RestoreOriginalColors()
	{
		if (this.spriteRenderers == null || this.originalColors == null)
		{
			return;
		}

		int count = Mathf.Min(this.spriteRenderers.Length, this.originalColors.Length);

		for (int i = 0; i < count; i++)
		{
			if (this.spriteRenderers[i] != null)
			{
				this.spriteRenderers[i].color = this.originalColors[i];
			}
		}
	}

	private void OnDisable()
	{
		this.RestoreOriginalColors();
	}

	private void OnDestroy()
	{
		this.RestoreOriginalColors();
	}

	private void Update()
	{
		if (this.stats == null || this.stats.healthRegenPerSecond <= 0 || this.stats.currentHealth <= 0f)
		{
			return;
		}

		if (GameManager.Instance != null && GameManager.Instance.IsGameOver)
		{
			return;
		}

		this.regenTimer += Time.deltaTime;

		// Regeneration is applied once per full elapsed second, with the remainder carried. A 2.3
		// s frame gives two ticks and keeps 0.3 s. Health is capped at maxHealth.
		while (this.regenTimer >= 1f)
		{
			this.regenTimer -= 1f;
			this.stats.currentHealth = Mathf.Min(this.stats.maxHealth, this.stats.currentHealth + this.stats.healthRegenPerSecond);
		}
	}
}
