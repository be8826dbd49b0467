/*
 * Checks the rules behind the stage's end mostly by calling GameManager directly rather than
 * playing: how points are worked out and saved, that a clear and a game over exclude each other,
 * which scene and movie the return to the hub leads to, the timer clear and timer speed, how end
 * times are shown, when the boss conversation runs, and how a mid-boss defeat's hit stop and flash
 * behave. Saved values are read back after reloading the stage in the same save folder, so they
 * show what was kept across the load.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules under the stage's end, its timer, the boss conversation and the mid-boss defeat.</summary>
public class StageRulesTests : StageTest
{
    const string PointsKey = "PermanentUpgrade.Points";

    static GameManager Game => GameManager.Instance;

    /// <summary>
    /// GameObject.Find skips inactive objects, so this is true only while the panel is active.
    /// </summary>
    static bool PanelShown(string name) => GameObject.Find(name) != null;

    /// <summary>Reloads the stage with the same save folder and reads the saved points.</summary>
    int SavedPointsAfterReload()
    {
        LoadStage();
        return SaveDataManager.GetInt(PointsKey, 0);
    }

    /// <summary>
    /// Stage 2, for example, saves 2 + 10 + 150 = 162.
    /// </summary>
    [Theory]
    [InlineData(1, 100)]
    [InlineData(2, 150)]
    [InlineData(3, 200)]
    [InlineData(4, 300)]
    [InlineData(5, 0)]
    public void Points_KillsByTenPlusTenALevelUpPlusTheStagesClearBonus(int stage, int clearBonus)
    {
        LoadStage();
        StopWaves();
        Game.stageNumber = stage;
        for (int i = 0; i < 29; i++) Game.RegisterEnemyDefeat();
        // 10 experience gives exactly one level-up from level 1.
        Player.GetComponent<LevelSystem>().AddExperience(10);

        Game.ClearGame();
        // 29 kills give 2 (integer division), one level-up 10.
        Assert.Equal(2 + 10 + clearBonus, SavedPointsAfterReload());
    }

    [Fact]
    public void Points_FirstGameOverBonusIsPaidOnceAndAClearNeverUsesItUp()
    {
        LoadStage();
        Game.stageNumber = 5;
        // Stage 5 has no clear bonus, and with no kills or level-ups the clear saves 0 points.
        Game.ClearGame();
        Assert.Equal(0, SavedPointsAfterReload());

        // A game over after the clear still pays the 100 bonus, so the clear did not use it up.
        Game.GameOver();
        Assert.Equal(100, SavedPointsAfterReload());

        // The second game over adds nothing: the claimed flag was saved.
        Game.GameOver();
        Assert.Equal(100, SavedPointsAfterReload());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void StageEnd_GameOverAndClearExcludeEachOther(bool clearFirst)
    {
        LoadStage();
        StopWaves();
        // Whichever end comes first wins; the later call changes neither the panel, the music nor
        // the save.
        if (clearFirst)
        {
            Game.ClearGame();
            Game.GameOver();
        }
        else
        {
            Game.GameOver();
            Game.ClearGame();
        }

        Commands.Wait(1f);
        Assert.Equal(clearFirst, PanelShown("ClearPanel"));
        Assert.Equal(!clearFirst, PanelShown("GameOverPanel"));
        Assert.Equal(clearFirst, Commands.Screen().Contains("music: crear"));
        // A clear of stage 1 gives 100, a first game over 100: never both.
        Assert.Equal(clearFirst ? 1 : 0, SaveDataManager.GetInt("StageCleared.1", 0));
        Assert.Equal(100, SavedPointsAfterReload());
    }

    /// <summary>
    /// A clear plays Movie_02 in MovieEventScene; a game over whose movie is unlocked or blank, and
    /// a return with no end, go straight to HubScene with no movie id.
    /// </summary>
    [Theory]
    [InlineData("clear", "", "Movie_01", "MovieEventScene", "Movie_02")]
    [InlineData("gameover", "Movie_01", "Movie_01", "HubScene", null)]
    [InlineData("gameover", "", " ", "HubScene", null)]
    [InlineData("none", "", "Movie_01", "HubScene", null)]
    public void ReturnToHub_PlaysTheStageEndMovieOnlyWhileItIsLocked(string end, string unlocked, string gameOverMovieId, string scene, string movie)
    {
        LoadStage();
        StopWaves();
        if (unlocked != "") SaveDataManager.SetInt("MovieUnlocked." + unlocked, 1);
        Game.gameOverMovieId = gameOverMovieId;
        // A game over request is set first, so the Type check shows that only a clear replaces it.
        MovieEventRequest.Set(MovieEventType.GameOver, null, null);
        if (end == "clear") Game.ClearGame();
        if (end == "gameover") Game.GameOver();

        Game.ReturnToHub();
        // 1.1 s covers the 1 s fade before the scene load.
        Commands.Wait(1.1f);
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        Assert.Equal(movie, MovieEventRequest.MovieId);
        Assert.Equal(end == "clear" ? MovieEventType.Clear : MovieEventType.GameOver, MovieEventRequest.Type);
    }

    [Fact]
    public void ReturnToHub_ASecondClickOrCallStartsNoSecondFade()
    {
        LoadStage();
        StopWaves();
        Game.GameOver();
        Commands.Wait(3.5f);
        // The first click, after the count-up, starts the return; the second is refused and the
        // direct call starts no second fade.
        Assert.Null(Commands.Click("GameOverReturnButton"));
        Commands.Wait(0.5f);
        Assert.NotNull(Commands.Click("GameOverReturnButton"));
        Game.ReturnToHub();

        // One fade of 1 s: the music is gone when the next scene comes.
        Commands.Wait(0.6f);
        // 0.5 + 0.6 s after the first click the scene has changed, so no later fade delayed it.
        Assert.Equal("MovieEventScene", SceneManager.GetActiveScene().name);
        Assert.Contains("music: none", Commands.Screen());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ClearOnTimer_ClearsWhenTheTimerReachesClearTime(bool clearOnTimer)
    {
        LoadStage();
        StopWaves();
        // Starting 0.5 s before clearTime: at 0.4 s the timer is near 199.9, at 0.6 s past 200,
        // where only clearOnTimer ends the game as a clear.
        Game.clearOnTimer = clearOnTimer;
        Game.clearTime = 200f;
        StageScene.SetField(Game, "elapsedTime", 199.5f);
        Commands.Wait(0.4f);
        Assert.False(Game.IsGameOver);

        Commands.Wait(0.2f);
        Assert.Equal(clearOnTimer, Game.IsGameOver);
        Assert.Equal(clearOnTimer, PanelShown("ClearPanel"));
    }

    [Theory]
    [InlineData(125.9f, false, "生存時間：02:05")]
    [InlineData(-3f, true, "クリア時間：00:00")]
    public void FormatTime_FloorsToWholeSecondsAndNeverShowsANegativeTime(float elapsed, bool clear, string shown)
    {
        LoadStage();
        StopWaves();
        StageScene.SetField(Game, "elapsedTime", elapsed);
        if (clear) Game.ClearGame();
        else Game.GameOver();

        // 2.5 s lets the count-up finish before the text is read.
        Commands.Wait(2.5f);
        Assert.Equal(shown, GameObject.Find("StageEndTimeText").GetComponent<Text>().text);
    }

    [Fact]
    public void TimerSpeed_TestBoostMultipliesWithThePermanentTimerMultiplier()
    {
        LoadStage();
        // TimerSpeed level 2 is saved and the stage reloaded, so the multiplier is in effect from
        // the load.
        SaveDataManager.SetInt("PermanentUpgrade.Level.TimerSpeed", 2);
        SaveDataManager.SaveNow();
        LoadStage();
        StopWaves();

        // Level 2 runs the clock at 1.2; with the x10 boost at 12.
        float start = Game.ElapsedTime;
        Commands.Wait(1f);
        Assert.Equal(1.2f, Game.ElapsedTime - start, 2);
        Game.ToggleTestTimerBoost();
        start = Game.ElapsedTime;
        Commands.Wait(1f);
        // 1.2 × 10 = 12: the boost multiplies the permanent speed rather than replacing it.
        Assert.Equal(12f, Game.ElapsedTime - start, 2);
    }

    [Theory]
    [InlineData(2, "……ここまで来たか。")]
    [InlineData(1, " ")]
    public void BossConversation_OnlyOnStage1AndOnlyWithSomethingToSay(int stage, string line)
    {
        LoadStage();
        Game.stageNumber = stage;
        Find<BossConversationController>().lines = new List<string> { line, "" };
        StageScene.SetField(Game, "elapsedTime", 600f);
        Commands.Frame();

        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1, CountActive("Enemy D"));
        Assert.Null(GameObject.Find("BossConversationBox"));
        // Nor does the boss music come.
        Commands.Wait(1.5f);
        Assert.Contains("music: stage1", Commands.Screen());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MidBossDefeat_EnemyEHasNoFlashAndAPausedGameStaysPaused(bool paused)
    {
        LoadStage();
        StageScene.SetField(Game, "elapsedTime", 180f);
        Commands.Frame();
        StopWaves();
        // The level-up cards pause play.
        if (paused) Player.GetComponent<LevelSystem>().AddExperience(10);

        GameObject.Find("Enemy E(Clone)").GetComponent<EnemyHealth>().TakeDamage(9999f);
        Assert.Equal(paused ? 0f : 0.05f, Time.timeScale);
        // The hit stop of E lasts 0.05 s, three frames.
        Commands.Wait(0.05f);
        Assert.Equal(paused ? 0f : 1f, Time.timeScale);
        Assert.Null(GameObject.Find("MidBossWhiteFlash"));
    }

    [Fact]
    public void BossSummonsNeverEndTheGame_EvenWithoutOverriddenStats()
    {
        LoadStage();
        StopWaves();
        EnemySpawnEntry enemyA = Entry("Enemy A").CreateRuntimeCopy();
        enemyA.overrideStats = false;
        // The copy keeps the prefab's own stats, and that prefab is set to clear the game on
        // death; a summon's death must still not end the game.
        enemyA.prefab.GetComponent<EnemyHealth>().clearGameOnDeath = true;
        GameObject boss = SpawnEnemy("Enemy D", new Vector2(-20f, 0f));
        boss.GetComponent<EnemyDBossController>().ConfigureSummonEntry(enemyA);
        EnemyHealth health = boss.GetComponent<EnemyHealth>();
        health.TakeDamage(health.MaxHealth / 2f);
        Commands.Frame();

        GameObject.Find("Enemy A(Clone)").GetComponent<EnemyHealth>().TakeDamage(9999f);
        Commands.Frame();
        Assert.False(Game.IsGameOver);
    }

    [Fact]
    public void ABossDisabledMidChargeChargesAgainOnceEnabled()
    {
        LoadStage();
        StopWaves();
        GameObject boss = SpawnEnemy("Enemy D", new Vector2(-40f, 0f));
        Commands.Wait(5.1f);
        Assert.Equal(3.36f, boss.transform.localScale.x, 2);

        // Disabled and enabled again after winding up, the boss still winds up once more within
        // another 5.1 s.
        boss.SetActive(false);
        boss.SetActive(true);
        Commands.Wait(5.1f);
        Assert.Equal(3.36f, boss.transform.localScale.x, 2);
    }

    [Fact]
    public void TheTipAndTheFlashGoOnAnOverlayCanvasWhenTheFirstCanvasIsInTheWorld()
    {
        // Loaded without LoadStage's seed or first frame, so the first canvas is switched to world
        // space before any frame runs.
        StageScene.Load();
        Find<Canvas>().renderMode = RenderMode.WorldSpace;
        Commands.Frame();
        // The tip goes under an overlay canvas, not the world-space one.
        Assert.Equal(RenderMode.ScreenSpaceOverlay, GameObject.Find("TutorialMessageRoot").GetComponentInParent<Canvas>().renderMode);

        StageScene.SetField(Game, "elapsedTime", 420f);
        Commands.Frame();
        StopWaves();
        GameObject.Find("Enemy F(Clone)").GetComponent<EnemyHealth>().TakeDamage(9999f);
        Commands.Frame();
        Assert.Equal(RenderMode.ScreenSpaceOverlay, GameObject.Find("MidBossWhiteFlash").GetComponentInParent<Canvas>().renderMode);
        // Lets the hit stop run out before the test ends.
        Commands.Wait(0.3f);
    }
}
