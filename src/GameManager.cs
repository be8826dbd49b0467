/*
 * Runs one stage from start to result screen. A singleton advances a scaled stage timer each
 * frame, raises enemy difficulty every 30 timer seconds, and ends the stage through GameOver or
 * ClearGame, whichever is called first. Ending awards permanent upgrade points once and freezes
 * time with timeScale 0. It then builds and animates a result panel on unscaled time, so it still
 * plays while frozen. The panel's buttons lead to ReturnToHub, which fades the music for one real
 * second and loads either a movie event scene (when the end movie is still locked) or the hub
 * scene. On stage 1 a one-time controls tip is built and faded in and out at runtime.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake only by the first surviving instance and cleared in OnDestroy only by that same
    /// instance, so a destroyed duplicate never nulls the live reference.
    /// </summary>
    public static GameManager Instance { get; private set; }
    /// <summary>
    /// True once either GameOver or ClearGame has run; both check it first, so only the first stage
    /// end takes effect. Update stops advancing the timer while it is set.
    /// </summary>
    public bool IsGameOver { get; private set; }

    public string hubSceneName = "HubScene";
    public string movieEventSceneName = "MovieEventScene";
    /// <summary>
    /// GetStageEndMovieId picks this or clearMovieId by how the stage ended; a blank id means
    /// ShouldPlayMovieEvent never routes to the movie scene.
    /// </summary>
    public string gameOverMovieId = "Movie_01";
    public string clearMovieId = "Movie_02";
    /// <summary>
    /// When true, Update calls ClearGame once elapsedTime reaches clearTime. Because elapsedTime is
    /// scaled by CurrentTimerSpeed, 300 timer seconds at 10x speed (multiplier 1) take 30 real
    /// seconds.
    /// </summary>
    public bool clearOnTimer = false;
    public float clearTime = 300f;

    private float elapsedTime;

    public float ElapsedTime => elapsedTime;
    public int DefeatedEnemyCount { get; private set; }
    /// <summary>
    /// Next elapsedTime threshold, in seconds, for a difficulty step; it starts at 30 and grows by
    /// 30 after each step.
    /// </summary>
    private int nextDifficultyTime = 30;
    /// <summary>
    /// Matches the cases in GetClearBonus and the stage passed to SaveDataManager.MarkStageCleared;
    /// stage 1 alone shows the start tutorial.
    /// </summary>
    [Range(1, 4)]
    public int stageNumber = 1;
    public GameObject gameOverPanel;
    public GameObject clearPanel;

    private EnemySpawner enemySpawner;
    public bool enableDebugLog = false;
    public float normalTimerSpeed = 1f;
    public float testTimerSpeed = 10f;
    private bool testTimerBoostEnabled;
    /// <summary>
    /// Every button in the stage end panels, and every scene button named "Retry", is resized to
    /// this and placed at StageEndButtonY when a return sprite is assigned.
    /// </summary>
    private static readonly Vector2 ReturnToHubButtonSize = new Vector2(260f, 82f);
    /// <summary>
    /// Used as both offsetMin and offsetMax, so the label keeps the button's full size but is
    /// shifted up 8 units.
    /// </summary>
    private static readonly Vector2 ReturnToHubLabelOffset = new Vector2(0f, 8f);
    private const string ReturnToHubLabel = "拠点へ戻る";
    private const float ReturnToHubButtonAnchoredX = 0f;
    /// <summary>
    /// Final dim alpha for a clear; a game over uses the slightly darker GameOverStageEndDimAlpha.
    /// </summary>
    private const float StageEndDimAlpha = 0.48f;
    private const float GameOverStageEndDimAlpha = 0.56f;
    private const float StageEndTitleDuration = 0.42f;
    private const float StageEndButtonDelay = 0.62f;
    private const float StageEndRowFadeDuration = 0.22f;
    private const float StageEndCountDuration = 0.7f;
    private const float StageEndTitleY = 125f;
    private const float StageEndKillY = 50f;
    private const float StageEndTimeY = 15f;
    private const float StageEndPointY = -35f;
    private const float StageEndButtonY = -125f;
    /// <summary>
    /// Save key set to 1 the first time a game-over bonus is paid, so FirstGameOverBonusPoints is
    /// added only once across all runs.
    /// </summary>
    private const string FirstGameOverBonusClaimedKey = "PermanentUpgrade.FirstGameOverBonusClaimed";
    private const int FirstGameOverBonusPoints = 100;
    private const string StageEndKillTextName = "StageEndKillText";
    private const string StageEndTimeTextName = "StageEndTimeText";
    private const string StageEndPointTextName = "StageEndPointText";
    private const string KillLabel = "撃破数：";
    private const string ClearTimeLabel = "クリア時間：";
    private const string SurvivalTimeLabel = "生存時間：";
    private const string UpgradePointLabel = "獲得強化ポイント：";
    /// <summary>
    /// Save key set to 1 before the tutorial routine starts, so the tip appears only once, even if
    /// the stage is left while it is showing.
    /// </summary>
    private const string Stage1TutorialShownKey = "Stage1TutorialShown";
    private const float TutorialFadeDuration = 0.35f;
    private const float TutorialVisibleDuration = 3f;
    public bool IsTestTimerBoostEnabled => testTimerBoostEnabled;
    /// <summary>
    /// Worked example: with the boost on, testTimerSpeed 10 and a multiplier of 1, the stage timer
    /// advances 10 seconds per real second; with the boost off and normalTimerSpeed 1 it advances
    /// 1:1.
    /// </summary>
    public float CurrentTimerSpeed => (testTimerBoostEnabled ? testTimerSpeed : normalTimerSpeed) * PermanentUpgradeData.TimerSpeedMultiplier;
    private TMP_FontAsset japaneseTmpFontAsset;
    private Font japaneseLegacyFont;
    private Coroutine stageEndRoutine;
    /// <summary>
    /// Guard that makes AwardPermanentUpgradePoints pay out at most once per stage instance.
    /// </summary>
    private bool permanentUpgradePointsAwarded;
    /// <summary>
    /// Filled by AwardPermanentUpgradePoints before the end presentation starts, because the
    /// presentation counts the point line up to this value.
    /// </summary>
    private int lastEarnedUpgradePoints;
    /// <summary>
    /// Chooses clear or game-over text, colours and movie id after the stage ends; false until
    /// ClearGame sets it.
    /// </summary>
    private bool stageEndedWithClear;
    /// <summary>
    /// Latch so repeated button presses start the hub-return coroutine only once.
    /// </summary>
    private bool isReturningToHub;
    public Sprite returnToHubButtonSprite;

    void Awake()
    {
        // A second GameManager in the scene destroys itself and returns before touching Instance
        // or any stage state.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // The runtime state is reset here, before other objects' Start runs, so their first frame
        // sees a running stage with timeScale 1.
        InitializeStageRuntimeState();
        AssignMissingSprites();
        HideStageEndPanels();
    }

    void Start()
    {
        // The spawner is found in Start rather than Awake so objects created in other Awake calls
        // already exist; if none is found, difficulty steps are skipped.
        enemySpawner = FindObjectOfType<EnemySpawner>();
        AssignMissingSprites();
        HideStageEndPanels();
        // Runs before the scene-wide font pass. Its own exceptions are caught, so the tutorial
        // below still starts.
        ApplyJapaneseFontToStageEndTexts();
        JapaneseFontUtility.ApplyToScene();
        // Syncs the test-timer button with the boost flag, which InitializeStageRuntimeState
        // turned off.
        if (UIManager.Instance != null)
        {
            UIManager.Instance.RefreshTestTimerButton(testTimerBoostEnabled);
        }

        LogStageStartState();
        ShowStageStartTutorialIfNeeded();
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Called only from Awake of the surviving instance; it brings every per-stage flag and counter
    /// back to its starting value.
    /// </summary>
    private void InitializeStageRuntimeState()
    {
        // Save data must be ready before any later Get/Set call, such as the tutorial flag in
        // Start.
        SaveDataManager.EnsureInitialized();
        // ステージ開始時に一時停止状態が残り、敵ごと止まって見える事故を防ぐため毎回通常速度へ戻す。
        Time.timeScale = 1f;
        IsGameOver = false;
        elapsedTime = 0f;
        nextDifficultyTime = 30;
        testTimerBoostEnabled = false;
        permanentUpgradePointsAwarded = false;
        lastEarnedUpgradePoints = 0;
        stageEndedWithClear = false;
        isReturningToHub = false;
    }

    private void LogStageStartState()
    {
        // Logging is opt-in; when enableDebugLog is off, no objects are searched.
        if (!enableDebugLog)
        {
            return;
        }

        bool isBossConversationPlaying = false;

        // FindObjectsInactive.Include lets an inactive conversation object still report its
        // IsPlaying state.
        BossConversationController bossConversation = FindFirstObjectByType<BossConversationController>(FindObjectsInactive.Include);
        if (bossConversation != null)
        {
            isBossConversationPlaying = bossConversation.IsPlaying;
        }

        bool isShowingUpgradeChoices = UpgradeManager.Instance != null && UpgradeManager.Instance.IsShowingChoices;
        Debug.Log($"Stage1 Start: timeScale={Time.timeScale}, isPaused=false, isGameOver={IsGameOver}, isGameCleared={stageEndedWithClear}, isResultShowing={IsGameOver}, isConversationPlaying={isShowingUpgradeChoices}, isBossConversationPlaying={isBossConversationPlaying}, scene={UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}");
    }

    private void ShowStageStartTutorialIfNeeded()
    {
        // Shown only on stage 1 and only while the saved flag is still 0.
        if (stageNumber != 1 || SaveDataManager.GetInt(Stage1TutorialShownKey, 0) != 0)
        {
            return;
        }

        // The flag is written and saved before the coroutine starts, so the tip counts as seen
        // even if it never finishes.
        SaveDataManager.SetInt(Stage1TutorialShownKey, 1);
        SaveDataManager.SaveNow();
        StartCoroutine(ShowStageStartTutorialRoutine());
    }

    /// <summary>
    /// Builds the tip UI at runtime under the first Canvas found, creating an overlay canvas at
    /// 1920×1080 reference size if none exists or the first is in the world. Uses realtime waits
    /// so it still completes if timeScale is 0.
    /// </summary>
    private IEnumerator ShowStageStartTutorialRoutine()
    {
        Canvas canvas = FindFirstObjectByType<Canvas>();
        // A world-space canvas would place the tip in the scene, not on screen, so a new overlay
        // canvas is made in that case too.
        if (canvas == null || canvas.renderMode == RenderMode.WorldSpace)
        {
            GameObject canvasObject = new GameObject("Canvas");
            canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;
            canvasObject.AddComponent<GraphicRaycaster>();
        }

        GameObject root = new GameObject("TutorialMessageRoot");
        root.transform.SetParent(canvas.transform, false);
        root.transform.SetAsLastSibling();
        RectTransform rootRect = root.AddComponent<RectTransform>();
        // Anchored to the top centre with a top pivot, so the 780×170 box hangs 115 units below
        // the top edge.
        rootRect.anchorMin = new Vector2(0.5f, 1f);
        rootRect.anchorMax = new Vector2(0.5f, 1f);
        rootRect.pivot = new Vector2(0.5f, 1f);
        rootRect.anchoredPosition = new Vector2(0f, -115f);
        rootRect.sizeDelta = new Vector2(780f, 170f);

        CanvasGroup canvasGroup = root.AddComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        // The tip must not catch clicks or navigation meant for the game underneath.
        canvasGroup.blocksRaycasts = false;

        Image background = root.AddComponent<Image>();
        background.color = new Color(0f, 0f, 0f, 0.68f);

        GameObject textObject = new GameObject("TutorialText");
        textObject.transform.SetParent(root.transform, false);
        RectTransform textRect = textObject.AddComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = new Vector2(28f, 18f);
        textRect.offsetMax = new Vector2(-28f, -18f);
        Text text = textObject.AddComponent<Text>();
        text.text = "移動：WASD / 方向キー\n攻撃：自動\n経験値を集めてレベルアップ！";
        // Legacy Text with the cached Japanese font is used so the Japanese characters render.
        text.font = GetJapaneseLegacyFont();
        text.fontSize = 34;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = Color.white;
        text.raycastTarget = false;

        // Total visible life is about 0.35 + 3 + 0.35 = 3.7 real seconds, unaffected by pauses.
        yield return FadeCanvasGroup(canvasGroup, 0f, 1f, TutorialFadeDuration);
        yield return new WaitForSecondsRealtime(TutorialVisibleDuration);
        yield return FadeCanvasGroup(canvasGroup, 1f, 0f, TutorialFadeDuration);

        // Unity's null check also covers the root having been destroyed with its canvas during the
        // waits.
        if (root != null)
        {
            Destroy(root);
        }
    }

    /// <summary>
    /// Moves a CanvasGroup's alpha linearly from one value to another over real time.
    /// Mathf.Max(0.001f, duration) avoids division by zero. With a duration of 0 the loop never
    /// runs and the final line jumps straight to the target alpha.
    /// </summary>
    private IEnumerator FadeCanvasGroup(CanvasGroup canvasGroup, float from, float to, float duration)
    {
        if (canvasGroup == null)
        {
            yield break;
        }

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / Mathf.Max(0.001f, duration));
            canvasGroup.alpha = Mathf.Lerp(from, to, t);
            yield return null;
        }

        canvasGroup.alpha = to;
    }

    void Update()
    {
        // After a stage end the timer, difficulty and timer display all freeze, though timeScale 0
        // would already make deltaTime 0.
        if (IsGameOver) return;

        // Time.deltaTime is scaled, so pauses that set timeScale to 0 also stop the stage timer.
        elapsedTime += Time.deltaTime * CurrentTimerSpeed;

        // 難易度上昇（30秒ごと）
        if (enemySpawner != null && elapsedTime >= nextDifficultyTime)
        {
            // At most one step per frame: if a long frame pushes elapsedTime from 29 to 65, the 30
            // step fires now and the 60 step fires on the next frame.
            enemySpawner.IncreaseDifficulty();
            nextDifficultyTime += 30;
        }


        if (clearOnTimer && elapsedTime >= clearTime)
        {
            // ClearGame sets IsGameOver, so this fires only once; the timer display below is still
            // updated in this same frame.
            ClearGame();
        }

        if (UIManager.Instance != null)
        {
            UIManager.Instance.SetTimer(elapsedTime);
        }
    }

    /// <summary>
    /// Ends the stage as a loss. Points are awarded before the panel is shown, because the
    /// presentation reads lastEarnedUpgradePoints. If gameOverPanel is unassigned, the stage still
    /// freezes and awards points but shows nothing.
    /// </summary>
    public void GameOver()
    {
        if (IsGameOver) return;

        IsGameOver = true;
        stageEndedWithClear = false;
        AwardPermanentUpgradePoints(false);
        // Freezing time stops gameplay; every later animation and wait uses unscaled or realtime
        // timing so it keeps running.
        Time.timeScale = 0f;
        AudioManager.Instance.StopAllLoopSE();
        AudioManager.Instance.StopVoice();
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(true);
            PlayStageEndPresentation(gameOverPanel, false);
        }
    }

    /// <summary>
    /// Ends the stage as a win. It shares the IsGameOver guard with GameOver, so whichever is
    /// called first decides the outcome and the other call is ignored.
    /// </summary>
    public void ClearGame()
    {
        if (IsGameOver) return;

        IsGameOver = true;
        stageEndedWithClear = true;
        AwardPermanentUpgradePoints(true);
        Time.timeScale = 0f;
        AudioManager.Instance.StopAllLoopSE();
        AudioManager.Instance.StopVoice();
        AudioManager.Instance.PlayBGM("crear", 0.8f);
        if (clearPanel != null)
        {
            clearPanel.SetActive(true);
            PlayStageEndPresentation(clearPanel, true);
        }
    }

    /// <summary>
    /// Restart has no separate path; it leaves through the same hub return as the result buttons.
    /// </summary>
    public void RestartGame()
    {
        ReturnToHub();
    }

    /// <summary>
    /// Can be called during play as well as from the result panel. Buttons are disabled at once so
    /// a second click cannot start another return.
    /// </summary>
    public void ReturnToHub()
    {
        if (isReturningToHub)
        {
            return;
        }

        isReturningToHub = true;
        DisableStageEndButtons();
        // Time is frozen here as well, so calling this mid-stage also stops gameplay during the
        // one-second music fade.
        Time.timeScale = 0f;
        StartCoroutine(ReturnToHubAfterBGMFadeOut());
    }

    private IEnumerator ReturnToHubAfterBGMFadeOut()
    {
        AudioManager.Instance.StopAllLoopSE();
        AudioManager.Instance.StopVoice();
        AudioManager.Instance.StopBGM(1f);
        // Realtime wait because timeScale is 0; it matches the 1-second BGM fade passed to
        // StopBGM.
        yield return new WaitForSecondsRealtime(1f);

        if (ShouldPlayMovieEvent())
        {
            string movieId = GetStageEndMovieId();
            // The movie scene is told what kind of end it was, which movie to play and which scene
            // to load afterwards.
            MovieEventRequest.Set(stageEndedWithClear ? MovieEventType.Clear : MovieEventType.GameOver, movieId, hubSceneName);
            UnityEngine.SceneManagement.SceneManager.LoadScene(movieEventSceneName);
            yield break;
        }

        UnityEngine.SceneManagement.SceneManager.LoadScene(hubSceneName);
    }

    /// <summary>
    /// True only after a stage end, with a non-blank movie scene name and a non-blank end movie id
    /// that MovieUnlockManager does not yet report as unlocked. Returning mid-stage always goes
    /// straight to the hub.
    /// </summary>
    private bool ShouldPlayMovieEvent()
    {
        if (!IsGameOver || string.IsNullOrWhiteSpace(movieEventSceneName))
        {
            return false;
        }

        string movieId = GetStageEndMovieId();
        return !string.IsNullOrWhiteSpace(movieId) && !MovieUnlockManager.IsUnlocked(movieId);
    }

    private string GetStageEndMovieId()
    {
        return stageEndedWithClear ? clearMovieId : gameOverMovieId;
    }

    private void DisableStageEndButtons()
    {
        DisableButtonsInPanel(gameOverPanel);
        DisableButtonsInPanel(clearPanel);
    }

    /// <summary>
    /// Turns off both the Button and a CanvasGroup on it. The presentation coroutine may later set
    /// the CanvasGroup back to interactable, but the Button's own flag stays off. Inactive buttons
    /// are included.
    /// </summary>
    private void DisableButtonsInPanel(GameObject panel)
    {
        if (panel == null)
        {
            return;
        }

        Button[] buttons = panel.GetComponentsInChildren<Button>(true);
        foreach (Button button in buttons)
        {
            if (button == null)
            {
                continue;
            }

            button.interactable = false;
            CanvasGroup canvasGroup = GetOrCreateCanvasGroup(button.gameObject);
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
    }

    /// <summary>
    /// Flips the test boost used by CurrentTimerSpeed and keeps the UI button state in step.
    /// </summary>
    public void ToggleTestTimerBoost()
    {
        testTimerBoostEnabled = !testTimerBoostEnabled;
        if (UIManager.Instance != null)
        {
            UIManager.Instance.RefreshTestTimerButton(testTimerBoostEnabled);
        }
    }

    public void SetTestTimerBoost(bool enabled)
    {
        testTimerBoostEnabled = enabled;
        if (UIManager.Instance != null)
        {
            UIManager.Instance.RefreshTestTimerButton(testTimerBoostEnabled);
        }
    }

    /// <summary>
    /// The count feeds both the kill bonus and the kill line on the result panel.
    /// </summary>
    public void RegisterEnemyDefeat()
    {
        DefeatedEnemyCount++;
    }

    /// <summary>
    /// Worked example for a stage 2 clear with 47 kills and 3 level-ups: 47/10 = 4 (integer
    /// division), 3×10 = 30, clear bonus 150, no game-over bonus, total 184. A first game over with
    /// the same numbers gives 4 + 30 + 100 = 134.
    /// </summary>
    private void AwardPermanentUpgradePoints(bool isClear)
    {
        if (permanentUpgradePointsAwarded)
        {
            return;
        }

        // Set before any points are computed, so a second stage end cannot add points again.
        permanentUpgradePointsAwarded = true;

        int killBonus = DefeatedEnemyCount / 10;
        int levelUpCount = GetStageLevelUpCount();
        int levelUpPointBonus = levelUpCount * 10;
        int clearBonus = isClear ? GetClearBonus() : 0;
        // Has the side effect of saving the claimed flag, so it must run only within this guarded,
        // once-per-stage path.
        int firstGameOverBonus = GetFirstGameOverBonus(isClear);
        int awarded = killBonus + levelUpPointBonus + clearBonus + firstGameOverBonus;
        lastEarnedUpgradePoints = awarded;

        PermanentUpgradeData.AddPoints(awarded);

        // A clear records the stage through MarkStageCleared; a game over saves the new point
        // total directly.
        if (isClear)
        {
            SaveDataManager.MarkStageCleared(stageNumber);
        }
        else
        {
            SaveDataManager.SaveNow();
        }
        Debug.Log($"Permanent upgrade points earned: {awarded} (Kills:{DefeatedEnemyCount}, LevelUps:{levelUpCount}, ClearBonus:{clearBonus}, FirstGameOverBonus:{firstGameOverBonus})");
    }

    private int GetFirstGameOverBonus(bool isClear)
    {
        // Clears never get this bonus; a game over gets it only while the saved flag is 0.
        if (isClear || SaveDataManager.GetInt(FirstGameOverBonusClaimedKey, 0) != 0)
        {
            return 0;
        }

        SaveDataManager.SetInt(FirstGameOverBonusClaimedKey, 1);
        SaveDataManager.SaveNow();
        return FirstGameOverBonusPoints;
    }

    /// <summary>
    /// Reads the level-up count from the first LevelSystem found; none found counts as 0 level-ups.
    /// </summary>
    private int GetStageLevelUpCount()
    {
        LevelSystem levelSystem = FindFirstObjectByType<LevelSystem>();
        if (levelSystem == null)
        {
            return 0;
        }

        return levelSystem.LevelUpCount;
    }

    private int GetClearBonus()
    {
        // Stages outside 1–4 give no clear bonus.
        switch (stageNumber)
        {
            case 1:
                return 100;
            case 2:
                return 150;
            case 3:
                return 200;
            case 4:
                return 300;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Called in both Awake and Start so the panels begin hidden whatever their saved active state
    /// is.
    /// </summary>
    private void HideStageEndPanels()
    {
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(false);
        }

        if (clearPanel != null)
        {
            clearPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Restyles the return buttons on both panels and every "Retry" button. Any exception only logs
    /// a warning, so Start goes on to the scene font pass and tutorial.
    /// </summary>
    private void ApplyJapaneseFontToStageEndTexts()
    {
        try
        {
            ApplyJapaneseFontToReturnButtons(gameOverPanel);
            ApplyJapaneseFontToReturnButtons(clearPanel);
            ApplyJapaneseFontToRetryNamedButtons();
        }
        catch (System.Exception exception)
        {
            Debug.LogWarning($"Failed to apply Japanese font to stage end UI: {exception.Message}");
        }
    }

    private void ApplyJapaneseFontToReturnButtons(GameObject panel)
    {
        if (panel == null)
        {
            return;
        }

        Button[] buttons = panel.GetComponentsInChildren<Button>(true);
        foreach (Button button in buttons)
        {
            ApplyReturnToHubButtonSprite(button);
            ApplyJapaneseFontToButtonTexts(button.gameObject);
        }
    }

    private void ApplyJapaneseFontToRetryNamedButtons()
    {
        // Searches the whole scene, inactive objects included, for buttons whose object is named
        // exactly "Retry".
        Button[] buttons = FindObjectsByType<Button>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (Button button in buttons)
        {
            if (button == null || button.gameObject.name != "Retry")
            {
                continue;
            }

            ApplyReturnToHubButtonSprite(button);
            ApplyJapaneseFontToButtonTexts(button.gameObject);
        }
    }

    private void ApplyReturnToHubButtonSprite(Button button)
    {
        // Does nothing when no return sprite is assigned, leaving the button's authored look and
        // layout untouched.
        if (button == null || returnToHubButtonSprite == null)
        {
            return;
        }

        Image image = button.GetComponent<Image>();
        if (image == null)
        {
            return;
        }

        RectTransform rectTransform = button.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            // Size and position are forced together with the sprite, so every restyled button ends
            // up 260×82 at x 0, y -125.
            rectTransform.sizeDelta = ReturnToHubButtonSize;
            rectTransform.anchoredPosition = new Vector2(ReturnToHubButtonAnchoredX, StageEndButtonY);
        }

        image.sprite = returnToHubButtonSprite;
        // Sliced drawing lets the sprite's borders stretch cleanly to the 260×82 size.
        image.type = Image.Type.Sliced;
        image.color = Color.white;
        button.targetGraphic = image;
    }

    /// <summary>
    /// Any earlier presentation coroutine is stopped first so two animations never drive the same
    /// objects.
    /// </summary>
    private void PlayStageEndPresentation(GameObject panel, bool isClear)
    {
        if (stageEndRoutine != null)
        {
            StopCoroutine(stageEndRoutine);
        }

        SetupStageEndPresentation(panel, isClear);
        stageEndRoutine = StartCoroutine(AnimateStageEndPresentation(panel, isClear));
    }

    /// <summary>
    /// Puts every part of the panel into its hidden starting state before the coroutine animates
    /// it: dim at alpha 0, title at its start scale, count lines empty and transparent, buttons
    /// transparent and not interactive. This avoids a one-frame flash of the final layout.
    /// </summary>
    private void SetupStageEndPresentation(GameObject panel, bool isClear)
    {
        Image dimImage = GetOrCreateStageEndDim(panel);
        dimImage.color = new Color(0f, 0f, 0f, 0f);
        // The panel is moved last among its siblings so it draws above the other UI and the dim.
        panel.transform.SetAsLastSibling();

        TMP_Text title = GetStageEndTitle(panel);
        if (title != null)
        {
            title.text = isClear ? "CLEAR" : "GAME OVER";
            title.color = isClear
                ? new Color(1f, 0.86f, 0.28f, 1f)
                : new Color(1f, 0.2f, 0.2f, 1f);
            // Mathf.Max only enlarges: a title authored at 120 stays 120, while one at 60 becomes
            // 100 for a clear or 88 for a game over.
            title.fontSize = isClear ? Mathf.Max(title.fontSize, 100f) : Mathf.Max(title.fontSize, 88f);
            title.alignment = TextAlignmentOptions.Center;
            title.enableWordWrapping = false;
            title.overflowMode = TextOverflowModes.Overflow;
            ApplyStageEndTitleEffects(title, isClear);
            RectTransform titleRect = title.GetComponent<RectTransform>();
            if (titleRect != null)
            {
                titleRect.anchoredPosition = new Vector2(0f, StageEndTitleY);
                // Width and height are only ever raised, to at least 920×130, so the unwrapped
                // title has room.
                titleRect.sizeDelta = new Vector2(Mathf.Max(titleRect.sizeDelta.x, 920f), Mathf.Max(titleRect.sizeDelta.y, 130f));
                // Matches the coroutine's start scale: a clear grows from zero, a game over
                // shrinks from 1.2.
                titleRect.localScale = isClear ? Vector3.zero : Vector3.one * 1.2f;
            }

            title.transform.SetAsLastSibling();
        }

        Text resultText = GetOrCreateStageEndResultText(panel);
        if (isClear)
        {
            resultText.text = $"倒した敵  ×{DefeatedEnemyCount}\nクリア時間  {FormatTime(elapsedTime)}";
            resultText.color = new Color(1f, 0.96f, 0.78f, 1f);
            resultText.gameObject.SetActive(true);
            resultText.transform.SetAsLastSibling();
        }
        else
        {
            resultText.gameObject.SetActive(false);
        }

        // Hidden here regardless of the branch above.
        resultText.gameObject.SetActive(false);
        // The three lines are direct children of the panel, found by name and reused across calls,
        // with fixed slots 0, 1 and 2 setting their heights.
        Text killText = GetOrCreateStageEndLineText(panel, StageEndKillTextName, 0);
        Text timeText = GetOrCreateStageEndLineText(panel, StageEndTimeTextName, 1);
        Text pointText = GetOrCreateStageEndLineText(panel, StageEndPointTextName, 2);
        PrepareStageEndLine(killText, Color.white, 34);
        PrepareStageEndLine(timeText, new Color(0.92f, 0.92f, 0.92f, 1f), 34);
        PrepareStageEndLine(pointText, isClear ? new Color(1f, 0.88f, 0.35f, 1f) : new Color(1f, 0.72f, 0.34f, 1f), 44);

        // Buttons are hidden and made unclickable until the coroutine reveals them; each gets the
        // return label and sprite.
        Button[] buttons = panel.GetComponentsInChildren<Button>(true);
        foreach (Button button in buttons)
        {
            ApplyReturnToHubButtonSprite(button);
            ApplyJapaneseFontToButtonTexts(button.gameObject);
            CanvasGroup canvasGroup = GetOrCreateCanvasGroup(button.gameObject);
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            button.transform.SetAsLastSibling();
        }
    }

    private IEnumerator AnimateStageEndPresentation(GameObject panel, bool isClear)
    {
        // These lookups find the objects created in SetupStageEndPresentation, so nothing is
        // duplicated.
        Image dimImage = GetOrCreateStageEndDim(panel);
        TMP_Text title = GetStageEndTitle(panel);
        Text resultText = GetOrCreateStageEndResultText(panel);
        Text killText = GetOrCreateStageEndLineText(panel, StageEndKillTextName, 0);
        Text timeText = GetOrCreateStageEndLineText(panel, StageEndTimeTextName, 1);
        Text pointText = GetOrCreateStageEndLineText(panel, StageEndPointTextName, 2);
        Button[] buttons = panel.GetComponentsInChildren<Button>(true);

        yield return FadeDim(dimImage, isClear ? StageEndDimAlpha : GameOverStageEndDimAlpha, 0.28f);

        if (title != null)
        {
            RectTransform titleRect = title.GetComponent<RectTransform>();
            Vector3 startScale = isClear ? Vector3.zero : Vector3.one * 1.2f;
            Vector3 overshootScale = isClear ? Vector3.one * 1.2f : Vector3.one;
            titleRect.localScale = startScale;
            float elapsed = 0f;
            while (elapsed < StageEndTitleDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                float progress = Mathf.Clamp01(elapsed / StageEndTitleDuration);
                // Cubic ease-out: at progress 0.5 the eased value is 1 - 0.5³ = 0.875, so most of
                // the growth happens early.
                float eased = 1f - Mathf.Pow(1f - progress, 3f);
                // For a clear the title grows from 0 past full size to 1.2 and then settles to 1
                // over 0.12 s; for a game over it shrinks from 1.2 to 1 and the settle step holds
                // at 1.
                titleRect.localScale = Vector3.LerpUnclamped(startScale, overshootScale, eased);
                yield return null;
            }

            elapsed = 0f;
            while (elapsed < 0.12f)
            {
                elapsed += Time.unscaledDeltaTime;
                float progress = Mathf.Clamp01(elapsed / 0.12f);
                titleRect.localScale = Vector3.Lerp(overshootScale, Vector3.one, progress);
                yield return null;
            }

            titleRect.localScale = Vector3.one;
        }

        if (resultText != null && resultText.gameObject.activeSelf)
        {
            CanvasGroup resultCanvasGroup = GetOrCreateCanvasGroup(resultText.gameObject);
            resultCanvasGroup.alpha = 0f;
            float elapsed = 0f;
            while (elapsed < StageEndRowFadeDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                resultCanvasGroup.alpha = Mathf.Clamp01(elapsed / StageEndRowFadeDuration);
                yield return null;
            }
        }

        // Each line finishes before the next starts, since each reveal is yielded in turn.
        yield return RevealCountText(killText, KillLabel, DefeatedEnemyCount, false, StageEndCountDuration);
        yield return RevealPlainText(timeText, (isClear ? ClearTimeLabel : SurvivalTimeLabel) + FormatTime(elapsedTime), StageEndRowFadeDuration);
        yield return RevealCountText(pointText, UpgradePointLabel, lastEarnedUpgradePoints, true, StageEndCountDuration, true);

        yield return new WaitForSecondsRealtime(StageEndButtonDelay);

        foreach (Button button in buttons)
        {
            if (button == null)
            {
                continue;
            }

            CanvasGroup canvasGroup = GetOrCreateCanvasGroup(button.gameObject);
            // Clicks are enabled at the start of each button's fade-in, not after it ends.
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;

            RectTransform buttonRect = button.GetComponent<RectTransform>();
            Vector3 normalScale = Vector3.one;
            Vector3 popScale = Vector3.one * 0.88f;
            if (buttonRect != null)
            {
                buttonRect.localScale = popScale;
            }

            float elapsed = 0f;
            while (elapsed < StageEndRowFadeDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                float progress = Mathf.Clamp01(elapsed / StageEndRowFadeDuration);
                canvasGroup.alpha = progress;
                if (buttonRect != null)
                {
                    buttonRect.localScale = Vector3.Lerp(popScale, normalScale, progress);
                }
                yield return null;
            }

            canvasGroup.alpha = 1f;
            if (buttonRect != null)
            {
                buttonRect.localScale = normalScale;
            }
        }
    }

    /// <summary>
    /// Raises the dim from alpha 0 to targetAlpha over real time, always in black. The loop runs
    /// only when duration is above 0, so there is no division by zero.
    /// </summary>
    private IEnumerator FadeDim(Image dimImage, float targetAlpha, float duration)
    {
        if (dimImage == null)
        {
            yield break;
        }

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float progress = Mathf.Clamp01(elapsed / duration);
            dimImage.color = new Color(0f, 0f, 0f, Mathf.Lerp(0f, targetAlpha, progress));
            yield return null;
        }

        dimImage.color = new Color(0f, 0f, 0f, targetAlpha);
    }

    /// <summary>
    /// Sets the full string first, then fades the line in; a null text skips the reveal.
    /// </summary>
    private IEnumerator RevealPlainText(Text text, string value, float duration)
    {
        if (text == null)
        {
            yield break;
        }

        text.text = value;
        yield return FadeStageEndLine(text, duration);
    }

    /// <summary>
    /// Counts a number up from 0 while fading in. Alpha is progress × 2.5, so the line is fully
    /// opaque at 40% of the time (0.28 s of 0.7 s). Worked example: final 184 at progress 0.5 shows
    /// 92. With pulse set, the scale rises along a sine to 1.12 at the midpoint and returns to 1.
    /// </summary>
    private IEnumerator RevealCountText(Text text, string label, int finalValue, bool showPlus, float duration, bool pulse = false)
    {
        if (text == null)
        {
            yield break;
        }

        text.text = label + "0";
        text.gameObject.SetActive(true);
        CanvasGroup canvasGroup = GetOrCreateCanvasGroup(text.gameObject);
        canvasGroup.alpha = 0f;
        RectTransform rectTransform = text.rectTransform;
        Vector3 normalScale = Vector3.one;
        Vector3 pulseScale = pulse ? Vector3.one * 1.12f : Vector3.one;
        if (rectTransform != null)
        {
            rectTransform.localScale = pulse ? Vector3.one * 0.92f : Vector3.one;
        }

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float progress = Mathf.Clamp01(elapsed / duration);
            int currentValue = Mathf.RoundToInt(Mathf.Lerp(0f, finalValue, progress));
            text.text = label + (showPlus ? "+" : string.Empty) + currentValue;
            canvasGroup.alpha = Mathf.Clamp01(progress * 2.5f);

            if (pulse && rectTransform != null)
            {
                float pulseProgress = Mathf.Sin(progress * Mathf.PI);
                rectTransform.localScale = Vector3.Lerp(normalScale, pulseScale, pulseProgress);
            }

            yield return null;
        }

        // The exact final value, alpha and scale are set at the end in case the last frame stopped
        // short of progress 1.
        text.text = label + (showPlus ? "+" : string.Empty) + finalValue;
        canvasGroup.alpha = 1f;
        if (rectTransform != null)
        {
            rectTransform.localScale = normalScale;
        }
    }

    /// <summary>
    /// Has no null check of its own; its only caller, RevealPlainText, checks first.
    /// </summary>
    private IEnumerator FadeStageEndLine(Text text, float duration)
    {
        text.gameObject.SetActive(true);
        CanvasGroup canvasGroup = GetOrCreateCanvasGroup(text.gameObject);
        canvasGroup.alpha = 0f;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            canvasGroup.alpha = Mathf.Clamp01(elapsed / duration);
            yield return null;
        }

        canvasGroup.alpha = 1f;
    }

    private void ApplyStageEndTitleEffects(TMP_Text title, bool isClear)
    {
        if (title == null)
        {
            return;
        }

        // Existing Shadow and Outline components are reused, so repeated calls recolour them
        // instead of stacking new ones.
        Shadow shadow = title.GetComponent<Shadow>();
        if (shadow == null)
        {
            shadow = title.gameObject.AddComponent<Shadow>();
        }

        shadow.effectColor = isClear
            ? new Color(1f, 0.55f, 0f, 0.65f)
            : new Color(0f, 0f, 0f, 0.8f);
        shadow.effectDistance = isClear ? new Vector2(4f, -4f) : new Vector2(3f, -3f);

        Outline outline = title.GetComponent<Outline>();
        if (outline == null)
        {
            outline = title.gameObject.AddComponent<Outline>();
        }

        outline.effectColor = isClear
            ? new Color(1f, 0.98f, 0.68f, 0.55f)
            : new Color(0.18f, 0f, 0f, 0.8f);
        outline.effectDistance = isClear ? new Vector2(2f, 2f) : new Vector2(1.5f, 1.5f);
    }

    private void ApplyStageEndTextEffects(Text text)
    {
        if (text == null)
        {
            return;
        }

        Shadow shadow = text.GetComponent<Shadow>();
        if (shadow == null)
        {
            shadow = text.gameObject.AddComponent<Shadow>();
        }

        shadow.effectColor = new Color(0f, 0f, 0f, 0.75f);
        shadow.effectDistance = new Vector2(2.5f, -2.5f);

        Outline outline = text.GetComponent<Outline>();
        if (outline == null)
        {
            outline = text.gameObject.AddComponent<Outline>();
        }

        outline.effectColor = new Color(0f, 0f, 0f, 0.55f);
        outline.effectDistance = new Vector2(1.2f, 1.2f);
    }

    /// <summary>
    /// The dim goes under the panel's parent as its first child, so it spans the parent and draws
    /// behind everything, while the panel is moved last to draw on top. A panel with no parent gets
    /// the dim as its own first child. Its raycastTarget is off, so clicks are not blocked.
    /// </summary>
    private Image GetOrCreateStageEndDim(GameObject panel)
    {
        Transform parent = panel.transform.parent != null ? panel.transform.parent : panel.transform;
        Transform existing = parent.Find("StageEndDim");
        if (existing != null && existing.TryGetComponent(out Image existingImage))
        {
            existing.SetAsFirstSibling();
            panel.transform.SetAsLastSibling();
            StretchToFillParent(existingImage.rectTransform);
            return existingImage;
        }

        GameObject dimObject = new GameObject("StageEndDim");
        dimObject.transform.SetParent(parent, false);
        dimObject.transform.SetAsFirstSibling();
        panel.transform.SetAsLastSibling();
        RectTransform rectTransform = dimObject.AddComponent<RectTransform>();
        StretchToFillParent(rectTransform);

        Image image = dimObject.AddComponent<Image>();
        image.raycastTarget = false;
        return image;
    }

    private void StretchToFillParent(RectTransform rectTransform)
    {
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// Picks the first TMP text in hierarchy order, inactive ones included, that is not inside a
    /// Button; null if every TMP text belongs to a button.
    /// </summary>
    private TMP_Text GetStageEndTitle(GameObject panel)
    {
        TMP_Text[] texts = panel.GetComponentsInChildren<TMP_Text>(true);
        foreach (TMP_Text text in texts)
        {
            if (text == null || text.GetComponentInParent<Button>() != null)
            {
                continue;
            }

            return text;
        }

        return null;
    }

    private Text GetOrCreateStageEndLineText(GameObject panel, string objectName, int lineIndex)
    {
        // Transform.Find with a plain name searches only direct children, so a line text nested
        // deeper is not found and a new one is created.
        Transform existing = panel.transform.Find(objectName);
        if (existing != null && existing.TryGetComponent(out Text existingText))
        {
            PositionStageEndLineText(existingText.rectTransform, lineIndex);
            return existingText;
        }

        GameObject textObject = new GameObject(objectName);
        textObject.transform.SetParent(panel.transform, false);
        RectTransform rectTransform = textObject.AddComponent<RectTransform>();
        PositionStageEndLineText(rectTransform, lineIndex);

        Text text = textObject.AddComponent<Text>();
        text.font = GetJapaneseLegacyFont();
        text.alignment = TextAnchor.MiddleCenter;
        text.raycastTarget = false;
        return text;
    }

    private void PrepareStageEndLine(Text text, Color color, int fontSize)
    {
        if (text == null)
        {
            return;
        }
        text.text = string.Empty;
        text.font = GetJapaneseLegacyFont();
        text.fontSize = fontSize;
        text.color = color;
        text.alignment = TextAnchor.MiddleCenter;
        text.gameObject.SetActive(true);
        text.transform.SetAsLastSibling();
        ApplyStageEndTextEffects(text);

        CanvasGroup canvasGroup = GetOrCreateCanvasGroup(text.gameObject);
        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        RectTransform rectTransform = text.rectTransform;
        if (rectTransform != null)
        {
            rectTransform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Slot 0 sits at y 50, slot 1 at 15, slot 2 at -35, and any other index at -72. Slot 2, the
    /// point line, gets the larger 860×72 box for its bigger font.
    /// </summary>
    private void PositionStageEndLineText(RectTransform rectTransform, int lineIndex)
    {
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        float y = -72f;
        if (lineIndex == 0) y = StageEndKillY;
        else if (lineIndex == 1) y = StageEndTimeY;
        else if (lineIndex == 2) y = StageEndPointY;
        rectTransform.anchoredPosition = new Vector2(0f, y);
        rectTransform.sizeDelta = lineIndex == 2 ? new Vector2(860f, 72f) : new Vector2(760f, 54f);
    }

    private Text GetOrCreateStageEndResultText(GameObject panel)
    {
        const string objectName = "StageEndResultText";
        Transform existing = panel.transform.Find(objectName);
        if (existing != null && existing.TryGetComponent(out Text existingText))
        {
            PositionStageEndResultText(existingText.rectTransform);
            return existingText;
        }

        GameObject textObject = new GameObject(objectName);
        textObject.transform.SetParent(panel.transform, false);
        RectTransform rectTransform = textObject.AddComponent<RectTransform>();
        PositionStageEndResultText(rectTransform);

        Text text = textObject.AddComponent<Text>();
        text.font = GetJapaneseLegacyFont();
        text.fontSize = 34;
        text.alignment = TextAnchor.MiddleCenter;
        text.raycastTarget = false;
        return text;
    }

    private void PositionStageEndResultText(RectTransform rectTransform)
    {
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        rectTransform.anchoredPosition = new Vector2(0f, -105f);
        rectTransform.sizeDelta = new Vector2(620f, 100f);
    }

    private CanvasGroup GetOrCreateCanvasGroup(GameObject target)
    {
        CanvasGroup canvasGroup = target.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = target.AddComponent<CanvasGroup>();
        }

        return canvasGroup;
    }

    /// <summary>
    /// Floors to whole seconds and clamps negatives to 0: 125.7 gives 125, which formats as
    /// "02:05". Minutes are not capped, so 3600 seconds gives "60:00".
    /// </summary>
    private string FormatTime(float seconds)
    {
        int safeSeconds = Mathf.Max(0, Mathf.FloorToInt(seconds));
        int wholeMinutes = safeSeconds / 60;
        int remainingSeconds = safeSeconds % 60;
        return $"{wholeMinutes:00}:{remainingSeconds:00}";
    }

    private void ApplyJapaneseFontToButtonTexts(GameObject buttonObject)
    {
        // ボタン内表示は「拠点へ戻る」に統一する。TMPにもLegacy ASCIIフォントを
        // 挿すとRetry/Aiueoのようなフォールバック文字が見えるため、TMPは完全に隠す。
        TMP_Text[] tmpTexts = buttonObject.GetComponentsInChildren<TMP_Text>(true);
        foreach (TMP_Text tmpText in tmpTexts)
        {
            tmpText.gameObject.SetActive(false);
        }

        // Each button keeps one reused legacy label, so repeated restyling never stacks labels.
        Text legacyText = GetOrCreateReturnToHubLegacyLabel(buttonObject);
        legacyText.text = ReturnToHubLabel;
        legacyText.font = GetJapaneseLegacyFont();
        legacyText.resizeTextForBestFit = true;
        // Best fit may go up to at least 42 and down to at most 18, keeping larger or smaller
        // limits already set.
        legacyText.resizeTextMaxSize = Mathf.Max(legacyText.resizeTextMaxSize, legacyText.fontSize, 42);
        legacyText.resizeTextMinSize = Mathf.Min(legacyText.resizeTextMinSize, 18);
        legacyText.gameObject.SetActive(true);
    }

    private Text GetOrCreateReturnToHubLegacyLabel(GameObject buttonObject)
    {
        Transform existing = buttonObject.transform.Find("ReturnToHubLegacyLabel");
        if (existing != null && existing.TryGetComponent(out Text existingText))
        {
            PositionReturnToHubLabel(existingText.rectTransform);
            return existingText;
        }

        GameObject labelObject = new GameObject("ReturnToHubLegacyLabel");
        labelObject.transform.SetParent(buttonObject.transform, false);
        // Placed last among the button's children so it draws above the button's other graphics.
        labelObject.transform.SetAsLastSibling();
        RectTransform rectTransform = labelObject.AddComponent<RectTransform>();
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        PositionReturnToHubLabel(rectTransform);

        Text legacyText = labelObject.AddComponent<Text>();
        legacyText.alignment = TextAnchor.MiddleCenter;
        legacyText.color = Color.white;
        legacyText.fontSize = 30;
        legacyText.raycastTarget = false;
        return legacyText;
    }

    private void PositionReturnToHubLabel(RectTransform rectTransform)
    {
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.offsetMin = ReturnToHubLabelOffset;
        rectTransform.offsetMax = ReturnToHubLabelOffset;
    }

    /// <summary>
    /// Loads the Japanese TMP font at size 48 once and keeps it for later calls; Unity's null check
    /// refetches it if the asset was destroyed.
    /// </summary>
    private TMP_FontAsset GetJapaneseTmpFontAsset()
    {
        if (japaneseTmpFontAsset != null)
        {
            return japaneseTmpFontAsset;
        }

        japaneseTmpFontAsset = JapaneseFontUtility.GetTmpFontAsset(48);

        return japaneseTmpFontAsset;
    }

    /// <summary>
    /// Loads the Japanese legacy font at size 42 once and caches it for every runtime Text this
    /// class creates.
    /// </summary>
    private Font GetJapaneseLegacyFont()
    {
        if (japaneseLegacyFont != null)
        {
            return japaneseLegacyFont;
        }

        japaneseLegacyFont = JapaneseFontUtility.GetLegacyFont(42);

        return japaneseLegacyFont;
    }

    private void AssignMissingSprites()
    {
    }
}
