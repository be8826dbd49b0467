/*
 * Drives a loaded stage through its HUD, the player's health bar, the game over and clear panels,
 * the first tip, the boss conversation, the boss's charge and summons, and a mid-boss defeat,
 * checking what the screen and game state show after each step. Each test loads the stage through
 * the StageTest base and often stops the random waves so that only the enemies it spawns act. It
 * then advances time with Commands.Wait or Commands.Frame and reads the results through
 * Commands.Screen, found objects and the GameManager singleton. Private fields such as the music
 * source and the elapsed time are reached by their field names as strings through StageScene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 9 to 17: the HUD, the health bar, the stage's end, the tip, the boss and the mid-bosses.</summary>
public class StageFlowTests : StageTest
{
    static GameManager Game => GameManager.Instance;

    /// <summary>
    /// Reads AudioManager's private field named bgmSource, whose volume the fade checks below
    /// compare before and after.
    /// </summary>
    static AudioSource Music => StageScene.GetField<AudioSource>(AudioManager.Instance, "bgmSource");

    /// <summary>
    /// GameObject.Find skips inactive objects, so a missing or hidden label makes this throw and
    /// fails the test at this call.
    /// </summary>
    static string TextOf(string objectName) => GameObject.Find(objectName).GetComponent<Text>().text;

    /// <summary>
    /// Instantiated prefabs carry the (Clone) suffix, so this finds the copy a spawner placed.
    /// </summary>
    static GameObject Clone(string name) => GameObject.Find(name + "(Clone)");

    [Fact]
    public void Job09_HudShowsTheStateAndTheX10ButtonSpeedsTheTimer()
    {
        LoadStage();
        StopWaves();
        // Screen returns the visible labels as lines of the form name: text, which the Contains
        // checks match.
        string screen = Commands.Screen();
        Assert.Contains("HealthText: HP: 100/100", screen);
        Assert.Contains("LevelText: Lv: 1", screen);
        Assert.Contains("TestTimerButtonLabel: x10 OFF", screen);
        Assert.Contains("CountText: ×0", screen);

        // 5 of the 10 experience needed at level 1 shows as 5/10 and a half-filled bar; the Enemy
        // A given 99 damage dies and raises the count to ×1.
        Player.GetComponent<LevelSystem>().AddExperience(5);
        SpawnEnemy("Enemy A", new Vector2(30f, 0f)).GetComponent<EnemyHealth>().TakeDamage(99f);
        Commands.Wait(1f);
        screen = Commands.Screen();
        Assert.Contains("ExpText: EXP: 5/10", screen);
        Assert.Contains("TimerText: 00:01", screen);
        Assert.Contains("CountText: ×1", screen);
        Assert.Equal(0.5f, GameObject.Find("ExperienceBar").transform.Find("Fill").GetComponent<Image>().fillAmount, 3);
        // Single throws unless the row holds exactly one Image, so a second weapon icon also fails
        // the test.
        Image weaponIcon = GameObject.Find("WeaponIconsRow").GetComponentsInChildren<Image>().Single();
        Assert.Equal("icon_" + WeaponController.FireWeaponKey, weaponIcon.sprite.name);

        // Click returns null when the click went through and a non-null reason otherwise, as
        // Job13's refused click shows.
        Assert.Null(Commands.Click("TestTimerButton"));
        Assert.Contains("TestTimerButtonLabel: x10 ON", Commands.Screen());
        // One real second now runs ten stage seconds: 1.2 s so far, 11.2 s after it.
        Commands.Wait(1f);
        Assert.Contains("TimerText: 00:11", Commands.Screen());
        // With the boost off again, one more second adds one: 11.2 + 1 = 12.2, shown floored as
        // 00:12.
        Assert.Null(Commands.Click("TestTimerButton"));
        Commands.Wait(1f);
        screen = Commands.Screen();
        Assert.Contains("TestTimerButtonLabel: x10 OFF", screen);
        Assert.Contains("TimerText: 00:12", screen);
    }

    [Fact]
    public void Job10_PlayerHealthBarShrinksWithDamage()
    {
        LoadStage();
        StopWaves();
        // The fill starts at an x scale of 1.2, its full width, and is scaled by the health
        // fraction.
        Transform fill = Player.transform.Find("PlayerHealthBar").Find("Fill");
        Assert.Equal(1.2f, fill.localScale.x, 3);

        // Enemy F's touch costs 20 of 100 HP; the shots need longer to take its 120 HP.
        SpawnEnemy("Enemy F", new Vector2(1.5f, 0f));
        Commands.Wait(0.5f);
        Assert.Equal(80f, Player.GetComponent<PlayerStats>().currentHealth);
        // 80 / 100 × 1.2 = 0.96, and the centre moves left by half the lost width, (1.2 − 0.96) /
        // 2 = 0.12.
        Assert.Equal(0.96f, fill.localScale.x, 3);
        // It shrinks towards its left edge.
        Assert.Equal(-0.12f, fill.localPosition.x, 3);
    }

    [Fact]
    public void Job11_GameOverCountsUpTheResultAndSavesThePoints()
    {
        LoadStage();
        StopWaves();
        // Twelve Enemy A placed well away from the player and killed at once bring the kill count
        // to 12.
        for (int i = 0; i < 12; i++)
        {
            SpawnEnemy("Enemy A", new Vector2(30f + i, 20f)).GetComponent<EnemyHealth>().TakeDamage(99f);
        }

        Commands.Wait(2f);
        // 15 HP is below the 20 that Enemy F's touch costs, so its first touch ends the game.
        Player.GetComponent<PlayerStats>().currentHealth = 15f;
        SpawnEnemy("Enemy F", new Vector2(1.5f, 0f));
        Commands.Wait(0.2f);
        Assert.True(Game.IsGameOver);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(GameObject.Find("GameOverPanel").activeInHierarchy);

        var kills = new HashSet<string>();
        // Sampling the kill text in each of 180 frames while timeScale is 0 shows the count-up:
        // more than three distinct texts means it passed through in-between values rather than
        // jumping to 12.
        for (int i = 0; i < 180; i++)
        {
            Commands.Frame();
            Text kill = GameObject.Find("StageEndKillText")?.GetComponent<Text>();
            if (kill != null) kills.Add(kill.text);
        }

        // 12 kills / 10 = 1, no level-up, and the first game over's 100.
        Assert.True(kills.Count > 3, string.Join(", ", kills));
        Assert.Equal("撃破数：12", TextOf("StageEndKillText"));
        Assert.Equal("生存時間：00:02", TextOf("StageEndTimeText"));
        Assert.Equal("獲得強化ポイント：+101", TextOf("StageEndPointText"));

        // Reloading keeps the save folder, so the values below show what was kept across the load.
        LoadStage();
        Assert.Equal(101, SaveDataManager.GetInt("PermanentUpgrade.Points", 0));
        Assert.Equal(1, SaveDataManager.GetInt("PermanentUpgrade.FirstGameOverBonusClaimed", 0));
    }

    [Fact]
    public void Job12_DefeatingTheBossClearsTheStage()
    {
        LoadStage();
        // With the stage 1 conversation off, the boss appears in the very next frame once the
        // timer reads 600 s.
        Find<EnemySpawner>().playStage1BossConversation = false;
        StageScene.SetField(Game, "elapsedTime", 600f);
        Commands.Frame();
        EnemyHealth boss = Clone("Enemy D").GetComponent<EnemyHealth>();

        // Damage equal to MaxHealth kills the boss, which ends the stage as a clear: time stops,
        // the clear music plays and stage 1 is marked cleared.
        boss.TakeDamage(boss.MaxHealth);
        Commands.Wait(1f);
        string screen = Commands.Screen();
        Assert.Contains("timeScale: 0", screen);
        Assert.Contains("music: crear", screen);
        Assert.Contains("Title: CLEAR", screen);
        Assert.True(GameObject.Find("ClearPanel").activeInHierarchy);
        LoadStage();
        Assert.Equal(1, SaveDataManager.GetInt("StageCleared.1", 0));
    }

    [Fact]
    public void Job13_ReturnButtonFadesTheMusicThenLoadsTheMovieScene()
    {
        LoadStage();
        StopWaves();
        // No Clear: blank the request left by an earlier test.
        MovieEventRequest.Set(MovieEventType.Clear, null, null);
        // 1000 damage is far beyond the 100 HP the stage starts with, so the game ends at once.
        Player.GetComponent<PlayerHealth>().TakeDamage(1000f);
        Commands.Frame();
        // Not clickable while the result still counts up.
        Assert.NotNull(Commands.Click("GameOverReturnButton"));
        // After 3.5 s the count-up is over and the button accepts the click.
        Commands.Wait(3.5f);

        float volume = Music.volume;
        Assert.Null(Commands.Click("GameOverReturnButton"));
        Commands.Wait(0.5f);
        // Half a second into the fade the music is below 60% of its earlier volume but not yet
        // silent.
        Assert.InRange(Music.volume, 0.01f, volume * 0.6f);
        Assert.Equal(StageScene.SceneName, SceneManager.GetActiveScene().name);

        // 1.1 s after the click the scene has changed, and the request names the game over movie
        // with HubScene to return to.
        Commands.Wait(0.6f);
        Assert.Equal("MovieEventScene", SceneManager.GetActiveScene().name);
        Assert.Contains("music: none", Commands.Screen());
        Assert.True(MovieEventRequest.HasRequest);
        Assert.Equal(MovieEventType.GameOver, MovieEventRequest.Type);
        Assert.Equal("Movie_01", MovieEventRequest.MovieId);
        Assert.Equal("HubScene", MovieEventRequest.ReturnSceneName);
    }

    [Fact]
    public void Job14_FirstStageTipFadesInAndOutOnlyOnce()
    {
        LoadStage();
        CanvasGroup tip = GameObject.Find("TutorialMessageRoot").GetComponent<CanvasGroup>();
        // One frame after the load the tip has only begun its fade in.
        Assert.InRange(tip.alpha, 0.01f, 0.2f);
        Commands.Wait(1f);
        Assert.Equal(1f, tip.alpha);
        Assert.Contains("TutorialText: 移動：WASD", Commands.Screen());
        // 0.35 s fade in, 3 s shown, 0.35 s fade out.
        Commands.Wait(2.5f);
        // At about 3.5 s the tip is in its fade out, between 3.35 s and 3.7 s, so its alpha is
        // between full and zero.
        Assert.InRange(tip.alpha, 0.1f, 0.9f);
        Commands.Wait(0.5f);
        Assert.Null(GameObject.Find("TutorialMessageRoot"));

        // Loading again in the same save folder shows no tip, so its showing is remembered.
        LoadStage();
        Commands.Wait(1f);
        Assert.Null(GameObject.Find("TutorialMessageRoot"));
    }

    [Fact]
    public void Job15_BossConversationPlaysBeforeTheBossAppears()
    {
        LoadStage();
        Commands.Wait(1f);
        // After a second of play the music's volume is taken as the reference for the lowering
        // check.
        float volume = Music.volume;
        StageScene.SetField(Game, "elapsedTime", 600f);
        // Reaching 600 s with the conversation on shows the first line and freezes play with
        // timeScale 0 instead of spawning the boss.
        Commands.Frame();
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("LineText: ……ここまで来たか。", Commands.Screen());
        Commands.Wait(0.5f);
        Assert.InRange(Music.volume, 0.01f, volume * 0.6f);

        Commands.Wait(1f);
        // Space and Return each advance one line.
        Assert.Null(Commands.Key("Space"));
        Assert.Contains("LineText: この先へは行かせない！", Commands.Screen());
        Assert.Null(Commands.Key("Return"));
        string screen = Commands.Screen();
        Assert.Contains("LineText: 来るなら来い！", screen);
        Assert.Contains("music: none", screen);
        Assert.Equal(0, CountActive("Enemy D"));
        Assert.Equal(0f, Time.timeScale);

        // Closing the last line spawns Enemy D, starts the boss track and puts timeScale back to
        // 1.
        Assert.Null(Commands.Key("Space"));
        screen = Commands.Screen();
        Assert.DoesNotContain("LineText", screen);
        Assert.Contains("music: boss", screen);
        Assert.Equal(1, CountActive("Enemy D"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void Job16_BossChargesWhereThePlayerStoodAndSummonsInPhase2()
    {
        LoadStage();
        StopWaves();
        // Placed 20 units to the left, the boss walks towards the player during its first 5 s.
        GameObject boss = SpawnEnemy("Enemy D", new Vector2(-20f, 0f));
        EnemySpawnEntry enemyA = Entry("Enemy A");
        // Its phase 2 summons will use the Enemy A entry.
        boss.GetComponent<EnemyDBossController>().ConfigureSummonEntry(enemyA);
        PlayerStats stats = Player.GetComponent<PlayerStats>();

        // It walks for the 5 s before its first charge, then winds up, bigger and red.
        Commands.Wait(5.1f);
        Assert.Equal(3.36f, boss.transform.localScale.x, 2);
        Assert.True(boss.transform.position.x < -5f);
        Assert.Equal(100f, stats.currentHealth);

        // The player steps 1.05 up during the windup; the boss still charges to (0, 0), where its
        // 1.2 radius reaches the player: its charge hit and its touch cost 25 each.
        Commands.Move(0f, 1f);
        Commands.Wait(0.3f);
        Commands.Move(0f, 0f);
        Commands.Wait(0.9f);
        Assert.Equal(1.05f, Player.transform.position.y, 2);
        // The charge ends at the origin, where the player stood when the windup began.
        Assert.Equal(0f, ((Vector2)boss.transform.position).magnitude, 1);
        Assert.Equal(50f, stats.currentHealth);

        EnemyHealth health = boss.GetComponent<EnemyHealth>();
        // Losing half its health puts the boss into phase 2, whose summon places five Enemy A by
        // the next frame.
        health.TakeDamage(health.MaxHealth / 2f);
        Commands.Frame();
        Assert.Equal(5, CountActive("Enemy A"));
    }

    [Fact]
    public void Job17_MidBossDefeatStopsTimeShakesTheCameraAndFlashes()
    {
        LoadStage();
        // 420 s is when Enemy F comes as a mid-boss, spawned in the frame that follows.
        StageScene.SetField(Game, "elapsedTime", 420f);
        Commands.Frame();
        // Waves are stopped only after that frame, so the mid-boss is spawned but nothing else
        // follows.
        StopWaves();
        GameObject enemyF = Clone("Enemy F");
        Transform camera = GameObject.FindGameObjectWithTag("MainCamera").transform;

        enemyF.GetComponent<EnemyHealth>().TakeDamage(9999f);
        // The kill starts a hit stop of timeScale 0.05 at once, before any frame runs.
        Assert.Equal(0.05f, Time.timeScale);
        Commands.Frame();
        // During the stop the camera is shaken off the player and a white flash is shown.
        Assert.NotEqual((Vector2)Player.transform.position, (Vector2)camera.position);
        Image flash = GameObject.Find("MidBossWhiteFlash").GetComponent<Image>();
        Assert.True(flash.color.a > 0f);

        // After 0.3 s the stop, the shake and the flash have all ended.
        Commands.Wait(0.3f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal((Vector2)Player.transform.position, (Vector2)camera.position);
        Assert.False(flash.gameObject.activeSelf);
    }
}
