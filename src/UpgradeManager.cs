/*
 * Runs the level-up choice screen. When asked, it collects the upgrades that the player's stat and
 * weapon components still allow, shuffles them, and shows up to three as buttons built at runtime
 * under a Canvas. Game time is paused while the buttons are up. A button click, or an optional
 * number key, goes through SelectChoice to ApplyChoice. ApplyChoice applies the upgrade, refreshes
 * the UI, restores time scale and tells the level system the choice is done. Start must run first
 * to find the Player-tagged components, and titles come from a serialized definition list that
 * gets defaults on Awake and OnValidate.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UpgradeManager : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance. It is filled by the first GetRuntimeJapaneseFont
    /// call, and every Text built afterwards reuses the same font object.
    /// </summary>
    private static Font runtimeJapaneseFont;

    [Header("Legacy UI")]
    public GameObject panel;
    public Button[] optionButtons;
    public TMP_Text[] optionLabels;
    [SerializeField] private Sprite windowSprite;
    [SerializeField] private Sprite optionButtonSprite;
    /// <summary>
    /// When true, Update lets keys 1 to 3, top row or keypad, pick the matching visible choice
    /// while choices are showing.
    /// </summary>
    [SerializeField] private bool enableNumberKeySelection;

    [Header("Layout")]
    [SerializeField] private Color overlayDimColor = new Color(0.0f, 0.0f, 0.0f, 0.2f);
    [SerializeField] private Color windowTint = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    [SerializeField] private Color buttonTint = Color.white;
    /// <summary>
    /// These sizes are in canvas units and are read when the runtime UI is built. The title and
    /// description widths come from choiceButtonSize.x minus 64, so 340 gives 276.
    /// </summary>
    [SerializeField] private Vector2 windowSize = new Vector2(1620f, 820f);
    [SerializeField] private Vector2 choicesAreaSize = new Vector2(1380f, 520f);
    [SerializeField] private Vector2 choiceButtonSize = new Vector2(340f, 509f);
    [SerializeField] private Vector2 choiceIconSize = new Vector2(144f, 148f);
    [SerializeField] private float choiceSpacing = 110f;
    [SerializeField] private string headerTitle = "LEVEL UP";
    [SerializeField] private string footerTitle = "SELECT SKILL";

    [Header("Upgrade Content")]
    [SerializeField] private List<UpgradeVisualDefinition> upgradeVisuals = new List<UpgradeVisualDefinition>();

    public static UpgradeManager Instance { get; private set; }
    /// <summary>
    /// True from the moment ShowUpgradeChoices displays the overlay until ResumeGameFlow runs.
    /// Update checks it before reading number keys.
    /// </summary>
    public bool IsShowingChoices { get; private set; }

    private PlayerStats playerStats;
    private WeaponController weaponController;
    private LevelSystem levelSystem;
    /// <summary>
    /// The choices currently on screen, in the same order as runtimeChoiceViews, so a button or key
    /// index maps straight into this list. It is cleared on resume, so any later index falls out of
    /// range and SelectChoice ignores it.
    /// </summary>
    private readonly List<UpgradeChoice> activeChoices = new List<UpgradeChoice>();
    private Canvas runtimeCanvas;
    /// <summary>
    /// Null until EnsureRuntimeUi finds a Canvas. A non-null value marks the UI as built and stops
    /// it from being created twice.
    /// </summary>
    private GameObject runtimeOverlayRoot;
    private GameObject runtimeWindowRoot;
    private Text runtimeHeaderText;
    private Text runtimeFooterText;
    /// <summary>
    /// Holds three views once the UI is built; a view with no matching active choice is hidden
    /// rather than removed.
    /// </summary>
    private ChoiceView[] runtimeChoiceViews;

    private void Awake()
    {
        // A second instance destroys its own GameObject and returns before touching Instance, so
        // the first registered instance stays in place.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        EnsureDefaultUpgradeVisuals();
        EnsureDefaultArtReferences();
    }

    /// <summary>
    /// Runs in the editor when serialized values change, so default definitions and filled-in
    /// blanks appear in the inspector list without entering play mode.
    /// </summary>
    private void OnValidate()
    {
        EnsureDefaultUpgradeVisuals();
        EnsureDefaultArtReferences();
    }

    private void Start()
    {
        // Components are looked up only once, here. If no Player-tagged object exists at Start,
        // they stay null and every later ShowUpgradeChoices resumes play at once.
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            playerStats = player.GetComponent<PlayerStats>();
            weaponController = player.GetComponent<WeaponController>();
            levelSystem = player.GetComponent<LevelSystem>();
        }

        if (panel != null)
        {
            panel.SetActive(false);
        }

        EnsureDefaultArtReferences();
        // The UI is built and then hidden at startup, so a level-up only has to fill it. If no
        // Canvas exists yet, EnsureRuntimeUi is tried again on each show.
        EnsureRuntimeUi();
        SetOverlayActive(false);
    }

    private void Update()
    {
        if (!IsShowingChoices || !enableNumberKeySelection)
        {
            return;
        }

        // Because of the else-if chain, only one key is handled per frame. SelectChoice drops
        // indices beyond the active count, so key 3 does nothing when only two choices are shown.
        if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
        {
            SelectChoice(0);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
        {
            SelectChoice(1);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3))
        {
            SelectChoice(2);
        }
    }

    /// <summary>
    /// Entry point when a level-up needs a decision. Missing player components or an empty choice
    /// list resume play without pausing. If no Canvas could be found, the first unshuffled choice
    /// is applied directly. That path still resumes play and completes the level-up through
    /// ApplyChoice.
    /// </summary>
    public void ShowUpgradeChoices()
    {
        if (playerStats == null || weaponController == null || levelSystem == null)
        {
            ResumeGameFlow();
            return;
        }

        EnsureRuntimeUi();

        List<UpgradeChoice> choices = BuildAvailableChoices();
        if (choices.Count == 0)
        {
            ResumeGameFlow();
            return;
        }

        if (runtimeOverlayRoot == null || runtimeChoiceViews == null || runtimeChoiceViews.Length == 0)
        {
            ApplyChoice(choices[0]);
            return;
        }

        // The whole list is shuffled and its head is taken. For example, with eight available
        // choices and three views, three random distinct upgrades are shown.
        Shuffle(choices);
        activeChoices.Clear();
        int visibleCount = Mathf.Min(runtimeChoiceViews.Length, choices.Count);
        for (int i = 0; i < visibleCount; i++)
        {
            activeChoices.Add(choices[i]);
        }

        // Update still runs each frame at time scale zero, so number-key input keeps working while
        // play is paused.
        Time.timeScale = 0.0f;
        IsShowingChoices = true;
        SetOverlayActive(true);
        RefreshHeaderTexts();

        // Loops over every view, not just the active choices, so a view left filled from an
        // earlier, larger showing is hidden when it has no choice now.
        for (int i = 0; i < runtimeChoiceViews.Length; i++)
        {
            bool hasChoice = i < activeChoices.Count;
            SetupChoiceView(runtimeChoiceViews[i], hasChoice ? activeChoices[i] : null, i);
        }
    }

    /// <summary>
    /// Shared by button listeners and number keys. An index outside the current list is ignored,
    /// including any that arrives after ResumeGameFlow has cleared it.
    /// </summary>
    public void SelectChoice(int index)
    {
        if (index < 0 || index >= activeChoices.Count)
        {
            return;
        }

        ApplyChoice(activeChoices[index]);
    }

    /// <summary>
    /// Choices are added in a fixed order and shuffled later. Max health, defense and health regen
    /// are added without a check, so the list always has at least three entries.
    /// </summary>
    private List<UpgradeChoice> BuildAvailableChoices()
    {
        List<UpgradeChoice> choices = new List<UpgradeChoice>();

        if (weaponController.CanUpgradeFire)
        {
            // The title shows the level the upgrade would reach. A FireLevel of 2 gives a title
            // ending in "Lv.3".
            choices.Add(CreateLevelChoice(UpgradeType.Fire, weaponController.FireLevel + 1));
        }

        if (weaponController.CanUpgradeWind)
        {
            choices.Add(CreateLevelChoice(UpgradeType.Wind, weaponController.WindLevel + 1));
        }

        if (playerStats.CanUpgradeBonusAttack())
        {
            choices.Add(CreateSimpleChoice(UpgradeType.PlayerAttack));
        }

        if (playerStats.CanUpgradeMoveSpeed())
        {
            choices.Add(CreateSimpleChoice(UpgradeType.PlayerMoveSpeed));
        }

        choices.Add(CreateSimpleChoice(UpgradeType.PlayerMaxHealth));
        choices.Add(CreateSimpleChoice(UpgradeType.PlayerDefense));

        if (playerStats.CanUpgradePickupRange())
        {
            choices.Add(CreateSimpleChoice(UpgradeType.PlayerPickupRange));
        }

        choices.Add(CreateSimpleChoice(UpgradeType.PlayerHealthRegen));

        if (weaponController.CanAcquireFuma)
        {
            choices.Add(CreateSimpleChoice(UpgradeType.Fuma));
        }

        return choices;
    }

    /// <summary>
    /// Builds a weapon-level choice. The title always carries a level line under the display name,
    /// and Description is left empty.
    /// </summary>
    private UpgradeChoice CreateLevelChoice(UpgradeType type, int nextLevel)
    {
        UpgradeVisualDefinition visual = GetVisualDefinition(type);

        return new UpgradeChoice
        {
            Type = type,
            Icon = visual != null ? visual.icon : null,
            Title = GetDisplayName(type, visual) + "\nLv." + nextLevel,
            Description = string.Empty
        };
    }

    /// <summary>
    /// The title gets a level line only when GetNextSimpleChoiceLevel returns more than zero. That
    /// function returns 0 for Fuma, so the Fuma title has no level suffix.
    /// </summary>
    private UpgradeChoice CreateSimpleChoice(UpgradeType type)
    {
        UpgradeVisualDefinition visual = GetVisualDefinition(type);
        int nextLevel = GetNextSimpleChoiceLevel(type);
        string title = GetDisplayName(type, visual);

        if (nextLevel > 0)
        {
            title = title + "\nLv." + nextLevel;
        }

        return new UpgradeChoice
        {
            Type = type,
            Icon = visual != null ? visual.icon : null,
            Title = title,
            Description = string.Empty
        };
    }

    /// <summary>
    /// Returns the level this pick would reach, which is the count already taken plus one. With
    /// defenseUpgradeCount at 0 the title reads "Lv.1". Pickup range uses TotalPickupRangeLevel
    /// instead of a plain count.
    /// </summary>
    private int GetNextSimpleChoiceLevel(UpgradeType type)
    {
        if (playerStats == null)
        {
            return 0;
        }

        switch (type)
        {
            case UpgradeType.PlayerAttack:
                return playerStats.attackUpgradeCount + 1;
            case UpgradeType.PlayerMoveSpeed:
                return playerStats.moveSpeedUpgradeCount + 1;
            case UpgradeType.PlayerMaxHealth:
                return playerStats.maxHealthUpgradeCount + 1;
            case UpgradeType.PlayerDefense:
                return playerStats.defenseUpgradeCount + 1;
            case UpgradeType.PlayerPickupRange:
                return playerStats.TotalPickupRangeLevel + 1;
            case UpgradeType.PlayerHealthRegen:
                return playerStats.healthRegenUpgradeCount + 1;
            default:
                return 0;
        }
    }

    private string GetDisplayName(UpgradeType type, UpgradeVisualDefinition visual)
    {
        // A non-blank definition name takes priority. The Fuma legacy name is swapped for the
        // current one, and pickup range may be split onto two lines. Without a usable definition,
        // the built-in name for the type is used; an unknown type falls back to its enum name.
        if (visual != null && !string.IsNullOrWhiteSpace(visual.displayName))
        {
            if (ShouldReplaceLegacyDisplayName(type, visual.displayName))
            {
                return "カシャスター";
            }

            return FormatDisplayName(type, visual.displayName);
        }

        switch (type)
        {
            case UpgradeType.Fire: return "炎スピリット";
            case UpgradeType.Wind: return "風スピリット";
            case UpgradeType.PlayerAttack: return "魔法力+1";
            case UpgradeType.PlayerMoveSpeed: return "移動速度アップ";
            case UpgradeType.PlayerMaxHealth: return "最大HPアップ";
            case UpgradeType.PlayerDefense: return "防御力アップ";
            case UpgradeType.PlayerPickupRange: return "経験値回収範囲\nアップ";
            case UpgradeType.PlayerHealthRegen: return "HP自動回復";
            case UpgradeType.Fuma: return "カシャスター";
            default: return type.ToString();
        }
    }

    private bool ShouldReplaceLegacyDisplayName(UpgradeType type, string displayName)
    {
        // Only the exact string "Fu-ma" on the Fuma type matches. AddMissingDefaultDefinition also
        // uses this check to overwrite the stored name.
        return type == UpgradeType.Fuma && displayName == "Fu-ma";
    }

    private string FormatDisplayName(UpgradeType type, string displayName)
    {
        // Only pickup-range names are reformatted. A single-line name ending in アップ gets a line
        // break before that suffix, so it matches the two-line built-in fallback. A name that
        // already holds a newline is returned unchanged.
        if (type != UpgradeType.PlayerPickupRange || string.IsNullOrWhiteSpace(displayName))
        {
            return displayName;
        }

        if (displayName.Contains("\n"))
        {
            return displayName;
        }

        if (displayName.EndsWith("アップ"))
        {
            // For example, 経験値回収範囲アップ becomes 経験値回収範囲, a newline, then アップ.
            return displayName.Substring(0, displayName.Length - "アップ".Length) + "\nアップ";
        }

        return displayName;
    }

    /// <summary>
    /// Picks the text in this order: the level entry at index nextLevel minus 1, then the acquire
    /// text when nextLevel is 0 or 1, then the generic text, then built-in defaults. With the
    /// default arrays, Wind at level 3 returns entry 2. Fire at level 11 is past the array, skips
    /// the acquire text since 11 is over 1, has a blank generic text, and gets an empty default.
    /// </summary>
    private string GetChoiceDescription(UpgradeType type, UpgradeVisualDefinition visual, int nextLevel)
    {
        if (visual != null)
        {
            if (nextLevel > 0 && visual.levelDescriptions != null && nextLevel - 1 < visual.levelDescriptions.Length)
            {
                string levelDescription = visual.levelDescriptions[nextLevel - 1];
                if (!string.IsNullOrWhiteSpace(levelDescription))
                {
                    return levelDescription;
                }
            }

            if (nextLevel <= 1 && !string.IsNullOrWhiteSpace(visual.acquireDescription))
            {
                return visual.acquireDescription;
            }

            if (!string.IsNullOrWhiteSpace(visual.genericDescription))
            {
                return visual.genericDescription;
            }
        }

        return GetDefaultDescription(type, nextLevel);
    }

    /// <summary>
    /// Used when a definition gives no text. For Fire and Wind the text depends on the level, and
    /// levels outside 1 to 10 give an empty string.
    /// </summary>
    private string GetDefaultDescription(UpgradeType type, int nextLevel)
    {
        switch (type)
        {
            case UpgradeType.Fire:
                return GetDefaultFireDescription(nextLevel);
            case UpgradeType.Wind:
                return GetDefaultWindDescription(nextLevel);
            case UpgradeType.PlayerAttack:
                return "すべての武器攻撃力 +1";
            case UpgradeType.PlayerMoveSpeed:
                return "移動速度 x1.1";
            case UpgradeType.PlayerMaxHealth:
                return "最大HP +10%";
            case UpgradeType.PlayerDefense:
                return "敵から受けるダメージ -1";
            case UpgradeType.PlayerPickupRange:
                return "経験値Gemを吸い寄せる範囲アップ";
            case UpgradeType.PlayerHealthRegen:
                return "HP自動回復 +1/秒";
            case UpgradeType.Fuma:
                return "Fire と Wind を統合した特殊装備を獲得";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// These cases match the default Fire levelDescriptions array set in
    /// EnsureDefaultUpgradeVisuals entry for entry. Both sources therefore give the same text while
    /// that array is unchanged.
    /// </summary>
    private string GetDefaultFireDescription(int nextLevel)
    {
        switch (nextLevel)
        {
            case 1: return "炎スピリットを装備";
            case 2: return "攻撃力 2";
            case 3: return "弾速UP";
            case 4: return "攻撃力 3";
            case 5: return "弾数 2";
            case 6: return "攻撃力 4";
            case 7: return "発射間隔短縮";
            case 8: return "攻撃力 5";
            case 9: return "弾速UP";
            case 10: return "弾数 3";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// These cases match the default Wind levelDescriptions array entry for entry.
    /// </summary>
    private string GetDefaultWindDescription(int nextLevel)
    {
        switch (nextLevel)
        {
            case 1: return "風スピリットを装備";
            case 2: return "攻撃力 2";
            case 3: return "回転半径アップ";
            case 4: return "弾数 2";
            case 5: return "攻撃力 3";
            case 6: return "回転速度アップ";
            case 7: return "攻撃力 4";
            case 8: return "弾数 3";
            case 9: return "攻撃力 5";
            case 10: return "回転速度と半径アップ";
            default: return string.Empty;
        }
    }

    private void ApplyChoice(UpgradeChoice choice)
    {
        // The selection sound plays before the upgrade is applied. This happens on every path
        // here, including the direct-apply path when no UI exists.
        AudioManager.Instance.PlaySE("kyoukaselect");
        switch (choice.Type)
        {
            case UpgradeType.Fire:
                weaponController.UpgradeFire();
                break;
            case UpgradeType.Wind:
                weaponController.UpgradeWind();
                break;
            case UpgradeType.PlayerAttack:
                playerStats.UpgradeBonusAttack();
                // The attack bonus lives in PlayerStats, so the weapons are refreshed straight
                // after to take the new value.
                weaponController.RefreshWeaponState();
                break;
            case UpgradeType.PlayerMoveSpeed:
                playerStats.UpgradeMoveSpeed();
                break;
            case UpgradeType.PlayerMaxHealth:
                playerStats.UpgradeMaxHealth();
                break;
            case UpgradeType.PlayerDefense:
                playerStats.UpgradeDefense();
                break;
            case UpgradeType.PlayerPickupRange:
                playerStats.UpgradePickupRange();
                break;
            case UpgradeType.PlayerHealthRegen:
                playerStats.UpgradeHealthRegen();
                break;
            case UpgradeType.Fuma:
                weaponController.EquipFuma();
                break;
        }

        if (UIManager.Instance != null)
        {
            UIManager.Instance.RefreshUI();
        }

        // ResumeGameFlow runs before the level system is told. The overlay is hidden, time is
        // restored and IsShowingChoices is false by then. If CompleteLevelUpChoice opens a new set
        // of choices, no reset undoes them afterwards.
        ResumeGameFlow();
        levelSystem.CompleteLevelUpChoice();
    }

    /// <summary>
    /// Clears all choice state and sets time scale to exactly 1, whatever it was before the overlay
    /// opened.
    /// </summary>
    private void ResumeGameFlow()
    {
        IsShowingChoices = false;
        activeChoices.Clear();
        SetOverlayActive(false);
        Time.timeScale = 1.0f;
    }

    private void EnsureRuntimeUi()
    {
        // Builds the UI lazily and only once. When no Canvas is found, every runtime reference
        // stays null and the next call tries again.
        if (runtimeOverlayRoot != null)
        {
            return;
        }

        runtimeCanvas = FindFirstObjectByType<Canvas>();
        if (runtimeCanvas == null)
        {
            return;
        }

        runtimeOverlayRoot = CreateUiObject("LevelUpOverlayRuntime", runtimeCanvas.transform);
        RectTransform overlayRect = runtimeOverlayRoot.GetComponent<RectTransform>();
        StretchToFullScreen(overlayRect);

        Image overlayImage = runtimeOverlayRoot.AddComponent<Image>();
        overlayImage.color = overlayDimColor;
        // The full-screen dimming image is a raycast target, so it stops clicks from reaching UI
        // behind the overlay while choices are shown.
        overlayImage.raycastTarget = true;

        runtimeWindowRoot = CreateUiObject("Window", runtimeOverlayRoot.transform);
        RectTransform windowRect = runtimeWindowRoot.GetComponent<RectTransform>();
        windowRect.anchorMin = new Vector2(0.5f, 0.5f);
        windowRect.anchorMax = new Vector2(0.5f, 0.5f);
        windowRect.pivot = new Vector2(0.5f, 0.5f);
        windowRect.anchoredPosition = Vector2.zero;
        windowRect.sizeDelta = windowSize;

        Image windowImage = runtimeWindowRoot.AddComponent<Image>();
        windowImage.sprite = windowSprite;
        windowImage.color = windowTint;
        windowImage.type = Image.Type.Simple;
        // The window keeps its sprite's aspect ratio within windowSize. It is not a raycast
        // target, so clicks pass through it to the overlay and buttons.
        windowImage.preserveAspect = true;
        windowImage.raycastTarget = false;

        runtimeHeaderText = CreateText(
            "HeaderTitle",
            runtimeWindowRoot.transform,
            headerTitle,
            84,
            FontStyle.Bold,
            TextAnchor.MiddleCenter);
        // The header is anchored to the top centre of the window, 105 units below its top edge.
        SetRect(runtimeHeaderText.rectTransform, new Vector2(0.5f, 1.0f), new Vector2(0.5f, 1.0f), new Vector2(0f, -105f), new Vector2(900f, 120f));

        runtimeFooterText = CreateText(
            "FooterTitle",
            runtimeWindowRoot.transform,
            footerTitle,
            48,
            FontStyle.Normal,
            TextAnchor.MiddleCenter);
        // The footer is anchored to the bottom centre of the window, 70 units above its bottom
        // edge.
        SetRect(runtimeFooterText.rectTransform, new Vector2(0.5f, 0.0f), new Vector2(0.5f, 0.0f), new Vector2(0f, 70f), new Vector2(900f, 80f));

        GameObject choicesRoot = CreateUiObject("ChoicesRoot", runtimeWindowRoot.transform);
        RectTransform choicesRect = choicesRoot.GetComponent<RectTransform>();
        choicesRect.anchorMin = new Vector2(0.5f, 0.5f);
        choicesRect.anchorMax = new Vector2(0.5f, 0.5f);
        choicesRect.pivot = new Vector2(0.5f, 0.5f);
        choicesRect.anchoredPosition = new Vector2(0f, -10f);
        choicesRect.sizeDelta = choicesAreaSize;

        // The layout group places the buttons but does not size them, so each keeps
        // choiceButtonSize. Inactive children are left out of the layout, so two visible choices
        // are centred as a pair.
        HorizontalLayoutGroup layoutGroup = choicesRoot.AddComponent<HorizontalLayoutGroup>();
        layoutGroup.childAlignment = TextAnchor.MiddleCenter;
        layoutGroup.childControlWidth = false;
        layoutGroup.childControlHeight = false;
        layoutGroup.childForceExpandWidth = false;
        layoutGroup.childForceExpandHeight = false;
        layoutGroup.spacing = choiceSpacing;

        // This fixed count of three caps how many choices ShowUpgradeChoices can display.
        runtimeChoiceViews = new ChoiceView[3];
        for (int i = 0; i < runtimeChoiceViews.Length; i++)
        {
            runtimeChoiceViews[i] = CreateChoiceView(choicesRoot.transform, i);
        }
    }

    private ChoiceView CreateChoiceView(Transform parent, int index)
    {
        // Each button holds an icon near the top, a title in the middle and a description near the
        // bottom. Click listeners are attached later, in SetupChoiceView.
        GameObject buttonObject = CreateUiObject("ChoiceButton_" + index, parent);
        RectTransform buttonRect = buttonObject.GetComponent<RectTransform>();
        buttonRect.sizeDelta = choiceButtonSize;

        Image buttonImage = buttonObject.AddComponent<Image>();
        buttonImage.sprite = optionButtonSprite;
        buttonImage.color = buttonTint;
        buttonImage.raycastTarget = true;
        buttonImage.type = Image.Type.Simple;
        buttonImage.preserveAspect = true;

        Button button = buttonObject.AddComponent<Button>();
        buttonObject.AddComponent<ButtonAudioFeedback>().Configure(string.Empty, false, true);

        GameObject iconObject = CreateUiObject("Icon", buttonObject.transform);
        Image iconImage = iconObject.AddComponent<Image>();
        iconImage.preserveAspect = true;
        iconImage.raycastTarget = false;
        RectTransform iconRect = iconObject.GetComponent<RectTransform>();
        SetRect(iconRect, new Vector2(0.5f, 1.0f), new Vector2(0.5f, 1.0f), new Vector2(0f, -100f), choiceIconSize);

        Text titleText = CreateText(
            "Title",
            buttonObject.transform,
            string.Empty,
            32,
            FontStyle.Bold,
            TextAnchor.MiddleCenter);
        // The title is 64 units narrower than the button, leaving a 32-unit margin on each side.
        SetRect(titleText.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, -8f), new Vector2(choiceButtonSize.x - 64f, 130f));

        Text descriptionText = CreateText(
            "Description",
            buttonObject.transform,
            string.Empty,
            24,
            FontStyle.Normal,
            TextAnchor.MiddleCenter);
        SetRect(descriptionText.rectTransform, new Vector2(0.5f, 0.0f), new Vector2(0.5f, 0.0f), new Vector2(0f, 158f), new Vector2(choiceButtonSize.x - 64f, 110f));

        return new ChoiceView
        {
            button = button,
            buttonImage = buttonImage,
            iconImage = iconImage,
            titleText = titleText,
            descriptionText = descriptionText
        };
    }

    /// <summary>
    /// Fills one button for a choice, or hides it when the choice is null.
    /// </summary>
    private void SetupChoiceView(ChoiceView choiceView, UpgradeChoice choice, int index)
    {
        if (choiceView == null || choiceView.button == null)
        {
            return;
        }

        bool isActive = choice != null;
        choiceView.button.gameObject.SetActive(isActive);
        if (!isActive)
        {
            return;
        }

        // Old listeners are removed first, so repeated showings do not stack extra SelectChoice
        // calls on one button. The lambda captures this call's index, so each button selects its
        // own slot.
        choiceView.button.onClick.RemoveAllListeners();
        choiceView.button.onClick.AddListener(() => SelectChoice(index));
        choiceView.button.interactable = true;

        if (choiceView.iconImage != null)
        {
            choiceView.iconImage.sprite = choice.Icon;
            // The icon image is disabled when the choice has no sprite, so a blank Image is not
            // drawn.
            choiceView.iconImage.enabled = choice.Icon != null;
        }

        if (choiceView.titleText != null)
        {
            choiceView.titleText.text = choice.Title;
        }

        if (choiceView.descriptionText != null)
        {
            // The description is always cleared and hidden here, whatever the choice holds.
            choiceView.descriptionText.text = string.Empty;
            choiceView.descriptionText.gameObject.SetActive(false);
        }
    }

    private void SetOverlayActive(bool isActive)
    {
        if (runtimeOverlayRoot != null)
        {
            runtimeOverlayRoot.SetActive(isActive);
        }

        if (panel != null)
        {
            // Deactivated whatever isActive is, so only the runtime overlay is ever shown.
            panel.SetActive(false);
        }
    }

    private void RefreshHeaderTexts()
    {
        // Reapplies the serialized header and footer strings on each showing, so edits to those
        // fields appear on the next level-up.
        if (runtimeHeaderText != null)
        {
            runtimeHeaderText.text = headerTitle;
        }

        if (runtimeFooterText != null)
        {
            runtimeFooterText.text = footerTitle;
        }
    }

    private UpgradeVisualDefinition GetVisualDefinition(UpgradeType type)
    {
        // A linear scan that skips null entries and returns the first entry whose type matches.
        for (int i = 0; i < upgradeVisuals.Count; i++)
        {
            if (upgradeVisuals[i] != null && upgradeVisuals[i].type == type)
            {
                return upgradeVisuals[i];
            }
        }

        return null;
    }

    private void EnsureDefaultUpgradeVisuals()
    {
        if (upgradeVisuals == null)
        {
            upgradeVisuals = new List<UpgradeVisualDefinition>();
        }

        // Fire gets an empty acquire description while Wind gets one, so at level 1 Fire falls
        // through to its level entry or the defaults.
        AddMissingDefaultDefinition(UpgradeType.Fire, "炎スピリット", string.Empty, string.Empty, new[]
        {
            "炎スピリットを装備", "攻撃力 2", "弾速UP", "攻撃力 3", "弾数 2",
            "攻撃力 4", "発射間隔短縮", "攻撃力 5", "弾速UP", "弾数 3"
        });
        AddMissingDefaultDefinition(UpgradeType.Wind, "風スピリット", "風スピリットを装備", string.Empty, new[]
        {
            "風スピリットを装備", "攻撃力 2", "回転半径アップ", "弾数 2",
            "攻撃力 3", "回転速度アップ", "攻撃力 4", "弾数 3",
            "攻撃力 5", "回転速度と半径アップ"
        });
        AddMissingDefaultDefinition(UpgradeType.PlayerAttack, "魔法力+1", string.Empty, "すべての武器攻撃力 +1", null);
        AddMissingDefaultDefinition(UpgradeType.PlayerMoveSpeed, "移動速度アップ", string.Empty, "移動速度 x1.1", null);
        AddMissingDefaultDefinition(UpgradeType.PlayerMaxHealth, "最大HPアップ", string.Empty, "最大HP +10%", null);
        AddMissingDefaultDefinition(UpgradeType.PlayerDefense, "防御力アップ", string.Empty, "敵から受けるダメージ -1", null);
        AddMissingDefaultDefinition(UpgradeType.PlayerPickupRange, "経験値回収範囲アップ", string.Empty, "経験値Gemを吸い寄せる範囲アップ", null);
        AddMissingDefaultDefinition(UpgradeType.PlayerHealthRegen, "HP自動回復", string.Empty, "HP自動回復 +1/秒", null);
        AddMissingDefaultDefinition(UpgradeType.Fuma, "カシャスター", string.Empty, "Fire と Wind を統合した特殊装備を獲得", null);
    }

    private void EnsureDefaultArtReferences()
    {
    }

    private void AddMissingDefaultDefinition(
        UpgradeType type,
        string displayName,
        string acquireDescription,
        string genericDescription,
        string[] levelDescriptions)
    {
        // For an existing entry, only blank fields are filled, and the legacy Fuma name is
        // replaced. Level texts are set only when the array is null or empty. Because OnValidate
        // calls this, blanks authored in the inspector get filled at once.
        UpgradeVisualDefinition existing = GetVisualDefinition(type);
        if (existing != null)
        {
            if (string.IsNullOrWhiteSpace(existing.displayName) || ShouldReplaceLegacyDisplayName(type, existing.displayName))
            {
                existing.displayName = displayName;
            }

            if (string.IsNullOrWhiteSpace(existing.acquireDescription))
            {
                existing.acquireDescription = acquireDescription;
            }

            if (string.IsNullOrWhiteSpace(existing.genericDescription))
            {
                existing.genericDescription = genericDescription;
            }

            if (existing.levelDescriptions == null || existing.levelDescriptions.Length == 0)
            {
                if (levelDescriptions != null)
                {
                    existing.levelDescriptions = levelDescriptions;
                }
            }

            return;
        }

        // Added only when no entry has this type, which keeps one definition per type once
        // defaults are in.
        upgradeVisuals.Add(new UpgradeVisualDefinition
        {
            type = type,
            displayName = displayName,
            acquireDescription = acquireDescription,
            genericDescription = genericDescription,
            levelDescriptions = levelDescriptions
        });
    }

    private Text CreateText(
        string name,
        Transform parent,
        string value,
        int fontSize,
        FontStyle fontStyle,
        TextAnchor alignment)
    {
        GameObject textObject = CreateUiObject(name, parent);
        Text text = textObject.AddComponent<Text>();
        text.text = value;
        text.font = GetRuntimeJapaneseFont();
        text.fontSize = fontSize;
        text.fontStyle = fontStyle;
        text.alignment = alignment;
        text.color = Color.white;
        text.raycastTarget = false;
        // Lines wrap at the width and may grow past the height, so long two-line titles are not
        // cut off. The dark outline keeps the white text readable over the button art.
        text.horizontalOverflow = HorizontalWrapMode.Wrap;
        text.verticalOverflow = VerticalWrapMode.Overflow;
        text.supportRichText = true;

        Outline outline = textObject.AddComponent<Outline>();
        outline.effectColor = new Color(0.0f, 0.0f, 0.0f, 0.55f);
        outline.effectDistance = new Vector2(2.0f, -2.0f);

        return text;
    }

    private GameObject CreateUiObject(string objectName, Transform parent)
    {
        GameObject uiObject = new GameObject(objectName, typeof(RectTransform));
        uiObject.layer = LayerMask.NameToLayer("UI");
        // The false argument keeps the new RectTransform's local values instead of adjusting them
        // to keep its world position under the parent.
        uiObject.transform.SetParent(parent, false);
        return uiObject;
    }

    private Font GetRuntimeJapaneseFont()
    {
        if (runtimeJapaneseFont != null)
        {
            return runtimeJapaneseFont;
        }

        // Fetched once with size 32 and then reused by every instance through the static field.
        runtimeJapaneseFont = JapaneseFontUtility.GetLegacyFont(32);
        return runtimeJapaneseFont;
    }

    private void StretchToFullScreen(RectTransform rectTransform)
    {
        // Anchors span the whole parent and the offsets are zero, so the rect fills the parent
        // exactly.
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
    }

    private void SetRect(
        RectTransform rectTransform,
        Vector2 anchorMin,
        Vector2 anchorMax,
        Vector2 anchoredPosition,
        Vector2 sizeDelta)
    {
        rectTransform.anchorMin = anchorMin;
        rectTransform.anchorMax = anchorMax;
        // The pivot is always centred, so anchoredPosition places the centre of the rect.
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        rectTransform.anchoredPosition = anchoredPosition;
        rectTransform.sizeDelta = sizeDelta;
    }

    private void Shuffle(List<UpgradeChoice> list)
    {
        // Swaps each slot with a random slot at or before it. The integer Random.Range excludes
        // its upper bound, so i plus 1 lets an item stay put. With three items, i=2 picks from 0
        // to 2 and i=1 picks from 0 to 1.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int randomIndex = UnityEngine.Random.Range(0, i + 1);
            UpgradeChoice buffer = list[i];
            list[i] = list[randomIndex];
            list[randomIndex] = buffer;
        }
    }

    /// <summary>
    /// Holds one offered upgrade: the type ApplyChoice dispatches on, plus the text and icon shown
    /// on its button.
    /// </summary>
    private class UpgradeChoice
    {
        public UpgradeType Type;
        public string Title;
        public string Description;
        public Sprite Icon;
    }

    /// <summary>
    /// Holds references to the widgets built for one button, so SetupChoiceView can refill them on
    /// each showing without searching the hierarchy.
    /// </summary>
    private sealed class ChoiceView
    {
        public Button button;
        public Image buttonImage;
        public Image iconImage;
        public Text titleText;
        public Text descriptionText;
    }
}
