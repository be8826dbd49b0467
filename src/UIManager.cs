/*
 * A single HUD controller that shows player HP, level, experience, elapsed time, an experience
 * bar, rows of weapon and power-up icons, and a defeated-enemy counter. Start finds the
 * Player-tagged object, caches its components, and builds any missing UI pieces under the first
 * Canvas found. Update then reads values each frame and rewrites the texts and icons. Icons come
 * from keys supplied by WeaponController and PlayerStats, which are mapped to sprites through a
 * lookup built from the inspector list and shown in pooled Image objects. SetTimer and
 * RefreshTestTimerButton are public so other scripts can push the timer and the ×10 state.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public TMP_Text healthText; // プレイヤーのHPを表示するテキスト
    public TMP_Text levelText; // プレイヤーのレベルを表示するテキスト
    public TMP_Text expText; // プレイヤーの経験値を表示するテキスト
    public TMP_Text timerText; // 経過時間を表示するテキスト
    public TMP_Text testTimerButtonLabel; // ×10ボタン表示用テキスト
    [Header("Debug UI")]
    public bool showTestTimerButton;

    [Header("Enemy Defeat UI")]
    public Sprite defeatedEnemyIcon;

    [Header("Status Icons")]
    public List<StatusIconDefinition> statusIconDefinitions = new();

    private PlayerStats playerStats;
    private LevelSystem levelSystem;
    private WeaponController weaponController;
    private Image experienceBarFill;
    private RectTransform statusIconsRoot;
    private RectTransform weaponIconsRow;
    private RectTransform powerUpIconsRow;
    private RectTransform defeatedEnemyRoot;
    private Image defeatedEnemyIconImage;
    private TMP_Text defeatedEnemyCountText;
    private readonly List<Image> weaponIconImages = new();
    private readonly List<Image> powerUpIconImages = new();
    private readonly Dictionary<string, StatusIconDefinition> statusIconLookup = new();
    /// <summary>
    /// Static, so it is created once on first request and then shared by every instance.
    /// </summary>
    private static Sprite runtimeWhiteSprite;
    /// <summary>
    /// Layout sizes and margins in canvas units for the generated icon rows and the defeat counter.
    /// </summary>
    private const float StatusIconSize = 88f;
    private const float StatusIconSpacing = 16f;
    private const float StatusTopMargin = 28f;
    private const float StatusLeftMargin = 28f;
    private const float StatusRowGap = 12f;
    private const float DefeatIconSize = 56f;
    private const float DefeatTopMargin = 28f;
    private const float DefeatRightMargin = 28f;
    private const float DefeatSpacing = 14f;

    /// <summary>
    /// Set in Awake by the first instance to wake up; any later instance destroys itself.
    /// </summary>
    public static UIManager Instance { get; private set; }

    [Serializable]
    public class StatusIconDefinition
    {
        public string key;
        public StatusIconRow row = StatusIconRow.Weapons;
        public Sprite icon;
    }

    public enum StatusIconRow
    {
        Weapons,
        PowerUps
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Destroys the whole GameObject of the duplicate, not only this component.
            Destroy(gameObject);
            return;
        }

        Instance = this;
        EnsureStatusIconSprites();
        RebuildStatusIconLookup();
    }

    /// <summary>
    /// Rebuilds the lookup in the editor whenever inspector values change, so edited keys take
    /// effect.
    /// </summary>
    private void OnValidate()
    {
        EnsureStatusIconSprites();
        RebuildStatusIconLookup();
    }

    private void Start()
    {
        // If no Player-tagged object exists, the cached references stay null, and the HP, level,
        // EXP and icon updates are skipped.
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            playerStats = player.GetComponent<PlayerStats>();
            levelSystem = player.GetComponent<LevelSystem>();
            weaponController = player.GetComponent<WeaponController>();
        }

        // The UI objects are built before fonts and values are applied, so the generated count
        // text already exists when ApplyJapaneseFonts runs.
        CreateExperienceBarIfNeeded();
        CreateStatusIconsIfNeeded();
        CreateDefeatedEnemyCounterIfNeeded();
        ApplyJapaneseFonts();
        ApplyTestTimerButtonVisibility();
        RefreshUI();
        SetTimer(0f);
        RefreshTestTimerButton(GameManager.Instance != null && GameManager.Instance.IsTestTimerBoostEnabled);
        RefreshDefeatedEnemyCounter();
    }

    public void RefreshUI()
    {
        if (playerStats != null && healthText != null)
        {
            // Rounds up; 12.3 of 50 shows as "HP: 13/50".
            healthText.text = $"HP: {Mathf.CeilToInt(playerStats.currentHealth)}/{Mathf.CeilToInt(playerStats.maxHealth)}";
        }

        if (levelSystem != null && levelText != null)
        {
            levelText.text = $"Lv: {levelSystem.currentLevel}";
        }

        if (levelSystem != null && expText != null)
        {
            expText.text = $"EXP: {levelSystem.currentExperience}/{levelSystem.experienceToNextLevel}";
        }

        RefreshExperienceBar();
    }

    public void SetTimer(float elapsedTime)
    {
        if (timerText == null)
        {
            return;
        }

        // For 125.7 seconds, minutes = 2 and seconds = 5, shown as "02:05". Minutes do not wrap,
        // so 3600 seconds shows as "60:00".
        int minutes = Mathf.FloorToInt(elapsedTime / 60f);
        int seconds = Mathf.FloorToInt(elapsedTime % 60f);
        timerText.text = $"{minutes:00}:{seconds:00}";
    }

    public void RefreshTestTimerButton(bool isEnabled)
    {
        if (testTimerButtonLabel == null)
        {
            return;
        }

        testTimerButtonLabel.text = isEnabled ? "x10 ON" : "x10 OFF";
    }

    private void ApplyTestTimerButtonVisibility()
    {
        if (testTimerButtonLabel == null)
        {
            return;
        }

        // ×10 はデバッグ用UIのため、設定で表示を切り替えられるようにする。
        Button parentButton = testTimerButtonLabel.GetComponentInParent<Button>(true);
        GameObject target = parentButton != null ? parentButton.gameObject : testTimerButtonLabel.gameObject;
        target.SetActive(showTestTimerButton);
    }

    private void Update()
    {
        // Runs when at least one player component was found; the defeat counter depends only on
        // GameManager, so it refreshes every frame regardless.
        if (playerStats != null || weaponController != null)
        {
            RefreshUI();
            RefreshStatusIcons();
        }

        RefreshDefeatedEnemyCounter();
    }

    private void CreateExperienceBarIfNeeded()
    {
        if (experienceBarFill != null)
        {
            return;
        }

        // Every builder attaches to the first Canvas found. Without one, nothing is built and the
        // matching refresh methods return early.
        Canvas canvas = FindFirstObjectByType<Canvas>();
        if (canvas == null)
        {
            return;
        }

        Sprite runtimeSprite = GetRuntimeWhiteSprite();

        GameObject barRoot = new GameObject("ExperienceBar");
        barRoot.transform.SetParent(canvas.transform, false);

        RectTransform barRect = barRoot.AddComponent<RectTransform>();
        // The anchors stretch the bar across the bottom edge of the canvas with a fixed height of
        // 20.
        barRect.anchorMin = new Vector2(0f, 0f);
        barRect.anchorMax = new Vector2(1f, 0f);
        barRect.pivot = new Vector2(0.5f, 0f);
        barRect.anchoredPosition = Vector2.zero;
        barRect.sizeDelta = new Vector2(0f, 20f);

        Image backgroundImage = barRoot.AddComponent<Image>();
        backgroundImage.sprite = runtimeSprite;
        backgroundImage.type = Image.Type.Sliced;
        backgroundImage.color = new Color(0.05f, 0.08f, 0.16f, 0.95f);

        GameObject fillObject = new GameObject("Fill");
        fillObject.transform.SetParent(barRoot.transform, false);

        RectTransform fillRect = fillObject.AddComponent<RectTransform>();
        fillRect.anchorMin = new Vector2(0f, 0f);
        fillRect.anchorMax = new Vector2(1f, 1f);
        fillRect.pivot = new Vector2(0.5f, 0.5f);
        fillRect.anchoredPosition = Vector2.zero;
        // Zero size delta with full anchors makes the fill cover the whole background.
        fillRect.sizeDelta = Vector2.zero;

        experienceBarFill = fillObject.AddComponent<Image>();
        experienceBarFill.sprite = runtimeSprite;
        // A horizontal fill from the left, so fillAmount 0.25 colours the left quarter of the bar.
        experienceBarFill.type = Image.Type.Filled;
        experienceBarFill.fillMethod = Image.FillMethod.Horizontal;
        experienceBarFill.fillOrigin = (int)Image.OriginHorizontal.Left;
        experienceBarFill.fillAmount = 0f;
        experienceBarFill.color = new Color(0.15f, 0.45f, 1f, 1f);
    }

    private void RefreshExperienceBar()
    {
        if (experienceBarFill == null || levelSystem == null)
        {
            return;
        }

        // The guard avoids dividing by zero. 30 of 120 gives 0.25, and any overflow above the goal
        // is clamped to 1.
        float ratio = levelSystem.experienceToNextLevel <= 0
            ? 0f
            : Mathf.Clamp01((float)levelSystem.currentExperience / levelSystem.experienceToNextLevel);

        experienceBarFill.fillAmount = ratio;
    }

    private void CreateStatusIconsIfNeeded()
    {
        if (statusIconsRoot != null)
        {
            return;
        }

        Canvas canvas = FindFirstObjectByType<Canvas>();
        if (canvas == null)
        {
            return;
        }

        GameObject rootObject = new GameObject("StatusIconsRoot");
        rootObject.transform.SetParent(canvas.transform, false);

        statusIconsRoot = rootObject.AddComponent<RectTransform>();
        statusIconsRoot.anchorMin = new Vector2(0f, 1f);
        statusIconsRoot.anchorMax = new Vector2(0f, 1f);
        statusIconsRoot.pivot = new Vector2(0f, 1f);
        statusIconsRoot.anchoredPosition = new Vector2(StatusLeftMargin, -StatusTopMargin);
        // A fixed-size top-left box that holds both icon rows.
        statusIconsRoot.sizeDelta = new Vector2(600f, 220f);

        weaponIconsRow = CreateStatusRow("WeaponIconsRow", statusIconsRoot, 0f);
        // The power-up row sits one icon height plus the row gap below the weapon row, at y =
        // -100.
        powerUpIconsRow = CreateStatusRow("PowerUpIconsRow", statusIconsRoot, -(StatusIconSize + StatusRowGap));
    }

    private RectTransform CreateStatusRow(string objectName, RectTransform parent, float anchoredY)
    {
        GameObject rowObject = new GameObject(objectName);
        rowObject.transform.SetParent(parent, false);

        RectTransform rowRect = rowObject.AddComponent<RectTransform>();
        rowRect.anchorMin = new Vector2(0f, 1f);
        rowRect.anchorMax = new Vector2(0f, 1f);
        rowRect.pivot = new Vector2(0f, 1f);
        rowRect.anchoredPosition = new Vector2(0f, anchoredY);
        rowRect.sizeDelta = new Vector2(600f, StatusIconSize);

        HorizontalLayoutGroup layout = rowObject.AddComponent<HorizontalLayoutGroup>();
        layout.childAlignment = TextAnchor.UpperLeft;
        // The layout only positions its children; each icon keeps its own 88×88 size.
        layout.childControlWidth = false;
        layout.childControlHeight = false;
        layout.childForceExpandWidth = false;
        layout.childForceExpandHeight = false;
        layout.spacing = StatusIconSpacing;

        return rowRect;
    }

    /// <summary>
    /// Builds fresh sprite lists every frame from the current keys, then fits each row's image pool
    /// to them.
    /// </summary>
    private void RefreshStatusIcons()
    {
        if (weaponIconsRow == null || powerUpIconsRow == null)
        {
            return;
        }

        List<Sprite> weaponSprites = new();
        if (weaponController != null)
        {
            AddSpritesForKeys(weaponSprites, weaponController.GetEquippedWeaponKeys(), StatusIconRow.Weapons);
        }

        List<Sprite> powerUpSprites = new();
        if (playerStats != null)
        {
            AddSpritesForKeys(powerUpSprites, playerStats.GetAcquiredPowerUpKeys(), StatusIconRow.PowerUps);
        }

        SyncIconRow(weaponIconsRow, weaponIconImages, weaponSprites);
        SyncIconRow(powerUpIconsRow, powerUpIconImages, powerUpSprites);
    }

    /// <summary>
    /// The pool grows to the sprite count but never shrinks. Extra images are deactivated, so a
    /// pool of 3 with 1 sprite shows only the first image.
    /// </summary>
    private void SyncIconRow(RectTransform row, List<Image> imagePool, List<Sprite> targetSprites)
    {
        if (row == null)
        {
            return;
        }

        while (imagePool.Count < targetSprites.Count)
        {
            // The pool index is used for the object name, giving Icon_0, Icon_1 and so on.
            Image image = CreateStatusIconImage(row, imagePool.Count);
            imagePool.Add(image);
        }

        for (int i = 0; i < imagePool.Count; i++)
        {
            bool hasSprite = i < targetSprites.Count && targetSprites[i] != null;
            imagePool[i].gameObject.SetActive(hasSprite);

            if (hasSprite)
            {
                imagePool[i].sprite = targetSprites[i];
                imagePool[i].preserveAspect = true;
                imagePool[i].color = Color.white;
            }
        }
    }

    private Image CreateStatusIconImage(RectTransform parent, int index)
    {
        GameObject iconObject = new GameObject($"Icon_{index}");
        iconObject.transform.SetParent(parent, false);

        RectTransform iconRect = iconObject.AddComponent<RectTransform>();
        iconRect.sizeDelta = new Vector2(StatusIconSize, StatusIconSize);

        LayoutElement layoutElement = iconObject.AddComponent<LayoutElement>();
        layoutElement.preferredWidth = StatusIconSize;
        layoutElement.preferredHeight = StatusIconSize;

        Image image = iconObject.AddComponent<Image>();
        image.preserveAspect = true;
        // Keeps the icons from catching pointer clicks meant for controls beneath them.
        image.raycastTarget = false;
        return image;
    }

    private void TryAddSprite(List<Sprite> targetList, Sprite sprite)
    {
        if (sprite != null)
        {
            targetList.Add(sprite);
        }
    }

    /// <summary>
    /// Keeps key order. Blank keys, unknown keys and keys defined for the other row are skipped,
    /// and a repeated key adds its icon again.
    /// </summary>
    private void AddSpritesForKeys(List<Sprite> targetList, List<string> keys, StatusIconRow row)
    {
        if (keys == null)
        {
            return;
        }

        for (int i = 0; i < keys.Count; i++)
        {
            string key = keys[i];
            if (string.IsNullOrWhiteSpace(key))
            {
                continue;
            }

            if (statusIconLookup.TryGetValue(key, out StatusIconDefinition definition) && definition != null && definition.row == row)
            {
                TryAddSprite(targetList, definition.icon);
            }
        }
    }

    private void EnsureStatusIconSprites()
    {
    }

    private void RebuildStatusIconLookup()
    {
        // Cleared first so removed or renamed definitions do not linger.
        statusIconLookup.Clear();
        for (int i = 0; i < statusIconDefinitions.Count; i++)
        {
            StatusIconDefinition definition = statusIconDefinitions[i];
            if (definition == null || string.IsNullOrWhiteSpace(definition.key))
            {
                continue;
            }

            // Keys match case-sensitively, and a later definition with the same key replaces an
            // earlier one.
            statusIconLookup[definition.key] = definition;
        }
    }

    private void CreateDefeatedEnemyCounterIfNeeded()
    {
        if (defeatedEnemyRoot != null)
        {
            return;
        }

        Canvas canvas = FindFirstObjectByType<Canvas>();
        if (canvas == null)
        {
            return;
        }

        GameObject rootObject = new GameObject("DefeatedEnemyCounter");
        rootObject.transform.SetParent(canvas.transform, false);

        defeatedEnemyRoot = rootObject.AddComponent<RectTransform>();
        // The counter is anchored at the top-right corner, 28 units in from the right and top
        // edges, and its children are laid out right-aligned.
        defeatedEnemyRoot.anchorMin = new Vector2(1f, 1f);
        defeatedEnemyRoot.anchorMax = new Vector2(1f, 1f);
        defeatedEnemyRoot.pivot = new Vector2(1f, 1f);
        defeatedEnemyRoot.anchoredPosition = new Vector2(-DefeatRightMargin, -DefeatTopMargin);
        defeatedEnemyRoot.sizeDelta = new Vector2(260f, 72f);

        HorizontalLayoutGroup layout = rootObject.AddComponent<HorizontalLayoutGroup>();
        layout.childAlignment = TextAnchor.UpperRight;
        layout.childControlWidth = false;
        layout.childControlHeight = false;
        layout.childForceExpandWidth = false;
        layout.childForceExpandHeight = false;
        layout.spacing = DefeatSpacing;

        GameObject iconObject = new GameObject("Icon");
        iconObject.transform.SetParent(defeatedEnemyRoot, false);
        RectTransform iconRect = iconObject.AddComponent<RectTransform>();
        iconRect.sizeDelta = new Vector2(DefeatIconSize, DefeatIconSize);
        LayoutElement iconLayout = iconObject.AddComponent<LayoutElement>();
        iconLayout.preferredWidth = DefeatIconSize;
        iconLayout.preferredHeight = DefeatIconSize;

        defeatedEnemyIconImage = iconObject.AddComponent<Image>();
        defeatedEnemyIconImage.raycastTarget = false;
        defeatedEnemyIconImage.preserveAspect = true;
        // The sprite is assigned here, and RefreshDefeatedEnemyCounter reapplies it every frame so
        // inspector changes show up.
        defeatedEnemyIconImage.sprite = defeatedEnemyIcon;
        defeatedEnemyIconImage.color = Color.white;

        GameObject textObject = new GameObject("CountText");
        textObject.transform.SetParent(defeatedEnemyRoot, false);
        RectTransform textRect = textObject.AddComponent<RectTransform>();
        textRect.sizeDelta = new Vector2(160f, 64f);
        LayoutElement textLayout = textObject.AddComponent<LayoutElement>();
        textLayout.preferredWidth = 160f;
        textLayout.preferredHeight = 64f;

        // The count text is created in code and gets the same font treatment as the
        // inspector-assigned texts.
        defeatedEnemyCountText = textObject.AddComponent<TextMeshProUGUI>();
        defeatedEnemyCountText.raycastTarget = false;
        defeatedEnemyCountText.fontSize = 48f;
        defeatedEnemyCountText.enableAutoSizing = false;
        defeatedEnemyCountText.alignment = TextAlignmentOptions.MidlineRight;
        defeatedEnemyCountText.color = Color.white;
        JapaneseFontUtility.ApplyTo(defeatedEnemyCountText);

        defeatedEnemyCountText.text = "×0";
    }

    /// <summary>
    /// UI内の既存/追加テキストへ日本語フォントを明示適用する。
    /// </summary>
    private void ApplyJapaneseFonts()
    {
        JapaneseFontUtility.ApplyTo(healthText);
        JapaneseFontUtility.ApplyTo(levelText);
        JapaneseFontUtility.ApplyTo(expText);
        JapaneseFontUtility.ApplyTo(timerText);
        JapaneseFontUtility.ApplyTo(testTimerButtonLabel);
        JapaneseFontUtility.ApplyTo(defeatedEnemyCountText);
    }

    private void RefreshDefeatedEnemyCounter()
    {
        if (defeatedEnemyCountText == null)
        {
            return;
        }

        // Shows 0 when no GameManager exists.
        int defeatedCount = GameManager.Instance != null ? GameManager.Instance.DefeatedEnemyCount : 0;
        defeatedEnemyCountText.text = $"×{defeatedCount}";

        if (defeatedEnemyIconImage != null && defeatedEnemyIcon == null)
        {
            // With no sprite assigned, the image is disabled rather than drawn as a plain white
            // box.
            defeatedEnemyIconImage.enabled = false;
            return;
        }

        if (defeatedEnemyIconImage != null)
        {
            defeatedEnemyIconImage.enabled = true;
            defeatedEnemyIconImage.sprite = defeatedEnemyIcon;
        }
    }

    /// <summary>
    /// Returns a sprite covering a 1×1 area of Unity's built-in white texture, which the Image
    /// colours tint to the bar colours.
    /// </summary>
    private Sprite GetRuntimeWhiteSprite()
    {
        if (runtimeWhiteSprite == null)
        {
            runtimeWhiteSprite = Sprite.Create(
                Texture2D.whiteTexture,
                new Rect(0f, 0f, 1f, 1f),
                new Vector2(0.5f, 0.5f),
                1f);

            runtimeWhiteSprite.name = "RuntimeUiWhiteSprite";
        }

        return runtimeWhiteSprite;
    }
}
