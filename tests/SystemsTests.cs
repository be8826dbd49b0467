/*
 * Tests load a stage or the dropdown scene through the StageTest helpers (LoadStage, Commands,
 * Player, Find), drive it by frames, waits, clicks and keys, and then check audio, world edges and
 * wrap copies, saved permanent upgrades, fonts, camera following and dropdown output. The audio
 * checks rely on the helpers below: Source finds AudioManager's child sources, Logged captures
 * console output, and EffectsPlayedBy builds on Logged by emptying the effect table so that each
 * effect played leaves a warning line naming its key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 18 to 23: sound, the world's edges, permanent upgrades, fonts, camera, dropdown.</summary>
public class SystemsTests : StageTest
{
    /// <summary>One of AudioManager's sources, by object name ("BGMSource", "LoopSE_wind").</summary>
    internal static AudioSource Source(string name) => AudioManager.Instance.transform.Find(name).GetComponent<AudioSource>();

    /// <summary>What act writes to the console (Debug.Log and its warnings) line by line.</summary>
    internal static List<string> Logged(Action act)
    {
        // The current writer is kept so the finally block can put it back even when act throws;
        // otherwise later output would keep going into this StringWriter.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            act();
        }
        finally
        {
            Console.SetOut(console);
        }

        // Trimming each piece also drops a trailing '\r' from Windows line ends, so StartsWith
        // prefix checks still match; blank lines stay in the list.
        return log.ToString().Split('\n').Select(l => l.Trim()).ToList();
    }

    /// <summary>
    /// The stand-in's PlayOneShot leaves no trace, so the effects are taken out of AudioManager's
    /// table: each effect played then logs its key as unregistered. Returns the keys logged by act.
    /// </summary>
    internal static List<string> EffectsPlayedBy(Action act)
    {
        const string prefix = "Warning: SE key is not registered: ";
        // Nothing here restores the table, so effects stay unregistered afterwards on this
        // AudioManager.
        StageScene.SetField(AudioManager.Instance, "seEntries", new List<AudioEntry>());
        // For example, the line "Warning: SE key is not registered: ok" yields "ok"; each play
        // logs once, so duplicates show as repeated keys.
        return Logged(act).Where(l => l.StartsWith(prefix)).Select(l => l.Substring(prefix.Length)).ToList();
    }

    /// <summary>
    /// Inactive objects are included so the tests can see ghost copies while they are switched off.
    /// </summary>
    static IEnumerable<Transform> Named(string name) =>
        UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).Where(t => t.name == name);

    [Fact]
    public void Job18_MusicFadesInWeaponLoopsPlayAndButtonsClick()
    {
        LoadStage();
        AudioSource music = Source("BGMSource");
        Assert.True(music.isPlaying);
        Assert.Equal("stage1", music.clip.name);
        // Just after loading, the volume is still below the default, which shows a fade-in; half a
        // second later it matches the default to three decimals.
        Assert.True(music.volume < AudioManager.DefaultBGMVolume);
        Commands.Wait(0.5f);
        Assert.Equal(AudioManager.DefaultBGMVolume, music.volume, 3);

        // Shots are rate-limited effects: their last play time is kept by key.
        Commands.Wait(1f);
        // After a second of play, the "fire" key is present, meaning at least one shot went
        // through the rate limiter.
        Assert.True(StageScene.GetField<Dictionary<string, float>>(AudioManager.Instance, "limitedSELastPlayTimes").ContainsKey("fire"));

        Player.GetComponent<WeaponController>().UpgradeWind();
        AudioSource wind = Source("LoopSE_wind");
        Assert.True(wind.isPlaying && wind.loop);
        Assert.Equal("wind", wind.clip.name);

        // The timer button plays exactly one effect, "ok", and Click returns null.
        Assert.Equal(new[] { "ok" }, EffectsPlayedBy(() => Assert.Null(Commands.Click("TestTimerButton"))));

        AudioManager.Instance.SetBGMVolume(0.8f);
        Assert.Equal(0.8f, music.volume, 3);

        // 1000 damage kills the player; one frame later the wind loop has stopped.
        Player.GetComponent<PlayerHealth>().TakeDamage(1000f);
        Commands.Frame();
        Assert.False(wind.isPlaying);
    }

    [Fact]
    public void Job19_WallsStandOnTheEdgesAndSeamlessWrapShowsCopies()
    {
        LoadStage();
        WorldWrapManager world = Find<WorldWrapManager>();
        // Half of 172.8 is 86.4, plus 1 for half the wall gives ±87.4; half of 97.2 is 48.6, plus
        // 1 gives ±49.6.
        Assert.Equal(new Vector2(172.8f, 97.2f), world.worldSize);
        // Each 2-unit wall sits half its thickness outside the edge.
        Assert.Equal(-87.4f, world.transform.Find("Boundary_Left").position.x, 3);
        Assert.Equal(87.4f, world.transform.Find("Boundary_Right").position.x, 3);
        Assert.Equal(-49.6f, world.transform.Find("Boundary_Bottom").position.y, 3);
        Assert.Equal(49.6f, world.transform.Find("Boundary_Top").position.y, 3);
        // With wrap off, every copy of the first rock ghost is inactive.
        Assert.All(Named("Obstacle_ObstacleGhost_1"), t => Assert.False(t.gameObject.activeSelf));

        // enablePositionWrap is set through StageScene.SetField, while useSeamlessVisualWrap is
        // assigned directly.
        StageScene.SetField(world, "enablePositionWrap", true);
        world.useSeamlessVisualWrap = true;
        // The health bar takes its copies when it is built: build it again, as on a stage loaded with wrap on.
        UnityEngine.Object.Destroy(Player.GetComponent<PlayerHealthBar>());
        Player.AddComponent<PlayerHealthBar>();
        Commands.Frame();

        // The rock at (12, 7) shows one world to the right, the health bar one world above.
        Assert.Contains(Named("Obstacle_ObstacleGhost_1"), t => t.gameObject.activeInHierarchy && Vector2.Distance(t.position, new Vector2(184.8f, 7f)) < 0.01f);
        Transform fill = Player.transform.Find("PlayerHealthBar/Fill");
        // Single also asserts that exactly one such copy exists; it sits 97.2 (one world height)
        // above the real fill.
        Transform fillAbove = Named("Fill_Ghost_3").Single();
        Assert.True(fillAbove.gameObject.activeInHierarchy);
        Assert.Equal(fill.position + new Vector3(0f, 97.2f, 0f), fillAbove.position);
    }

    [Fact]
    public void Job20_SavedUpgradeLevelsChangeStatsPickupTimerAndSpawns()
    {
        LoadStage();
        // The baseline interval at time 0 is read before any upgrade level is saved.
        float interval = Find<EnemySpawner>().GetSpawnInterval(0f);
        foreach ((string type, int level) in new[] { ("MoveSpeed", 2), ("MaxHealth", 1), ("PickupRange", 1), ("TimerSpeed", 2), ("EnemyFrequency", 5) })
        {
            // Levels are saved, and the stage is then reloaded so they are read at load.
            SaveDataManager.SetInt("PermanentUpgrade.Level." + type, level);
        }

        SaveDataManager.SaveNow();
        LoadStage();
        StopWaves();
        PlayerStats stats = Player.GetComponent<PlayerStats>();
        // 3.5 × 1.21 = 4.235 at MoveSpeed level 2.
        Assert.Equal(3.5f * 1.21f, stats.moveSpeed, 3);
        Assert.Equal(110f, stats.currentHealth, 3);
        // Frequency 1.5 over timer speed 1.2 spawns 1.25 times as often.
        Assert.Equal(interval / 1.25f, Find<EnemySpawner>().GetSpawnInterval(0f), 3);

        // A gem 3 units away lies outside the base pickup radius 2 but inside 4.
        GameObject gemPrefab = Find<EnemySpawner>().spawnDatabase.entries[0].prefab.GetComponent<EnemyHealth>().experienceGemPrefab;
        UnityEngine.Object.Instantiate(gemPrefab, Player.transform.position + new Vector3(3f, 0f, 0f), Quaternion.identity);
        float start = GameManager.Instance.ElapsedTime;
        Commands.Wait(1f);
        // The gem was pulled in and collected within the second, giving 1 experience.
        Assert.Equal(1, Player.GetComponent<LevelSystem>().currentExperience);
        // TimerSpeed level 2 makes one second of waiting advance ElapsedTime by 1.2.
        Assert.Equal(1.2f, GameManager.Instance.ElapsedTime - start, 3);
    }

    [Fact]
    public void Job21_HudResultAndUpgradeTextsGetTheJapaneseFont()
    {
        LoadStage();
        StopWaves();
        // The TMP asset's sourceFontFile is the same Font object as the legacy font, so legacy
        // Text components are compared against it.
        TMP_FontAsset japanese = JapaneseFontUtility.GetTmpFontAsset(36);
        Assert.Same(JapaneseFontUtility.GetLegacyFont(36), japanese.sourceFontFile);
        UIManager ui = Find<UIManager>();
        Assert.All(new[] { ui.healthText, ui.levelText, ui.expText, ui.timerText }, t => Assert.Same(japanese, t.font));

        Find<UpgradeManager>().ShowUpgradeChoices();
        Assert.Same(japanese.sourceFontFile, GameObject.Find("ChoiceButton_0").transform.Find("Title").GetComponent<Text>().font);
        // Pressing 1 picks the first choice and returns null.
        Assert.Null(Commands.Key("Alpha1"));

        Player.GetComponent<PlayerHealth>().TakeDamage(1000f);
        // Two seconds after death, the game-over panel and the stage-end text exist.
        Commands.Wait(2f);
        Assert.Same(japanese, GameObject.Find("Canvas/GameOverPanel/Title").GetComponent<TMP_Text>().font);
        Assert.Same(japanese.sourceFontFile, GameObject.Find("StageEndKillText").GetComponent<Text>().font);
    }

    [Fact]
    public void Job22_TheCameraFollowsThePlayer()
    {
        LoadStage();
        StopWaves();
        Commands.Move(1f, -1f);
        Commands.Wait(1f);
        Vector3 player = Player.transform.position;
        Vector3 camera = Find<CameraFollow>().transform.position;
        // x above 1 proves the player moved; the camera then matches x and y exactly and keeps z
        // at -10.
        Assert.True(player.x > 1f);
        Assert.Equal(new Vector3(player.x, player.y, -10f), camera);
    }

    [Fact]
    public void Job23_TheDropdownButtonShowsBothValuesOrTheError()
    {
        // The seed makes the dropdown scene repeat the same way on every run.
        UnityEngine.Random.InitState(1);
        DropdownScene.Load();
        Commands.Frame();
        TMP_Text text = GameObject.Find("Text").GetComponent<TMP_Text>();
        Assert.Null(Commands.Click("Button"));
        // Before any pick, the button shows the error text.
        Assert.Equal("Error: Please make a selection", text.text);

        Assert.Null(Commands.Pick("DropdownWithoutPlaceholder", 2));
        Assert.Null(Commands.Pick("DropdownWithPlaceholder", 1));
        Assert.Null(Commands.Click("Button"));
        // The text lists the value from the dropdown without a placeholder first, then the other,
        // joined by " - ".
        Assert.Equal("Selected values:\n2 - 1", text.text);
    }
}
