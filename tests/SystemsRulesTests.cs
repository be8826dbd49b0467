/*
 * Checks the rules of the audio manager, the save data, the permanent upgrade values, the world
 * wrap setup and the camera shake, mostly by calling those systems directly on a loaded stage and
 * reading the audio sources, saved values or transforms they change. Helpers from SystemsTests
 * look up sources by name and record the effects played or the messages logged during an action.
 * Several tests reload the stage to show that a value was kept in the save folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules under sound, saves, permanent upgrades and the camera shake.</summary>
public class SystemsRulesTests : StageTest
{
    /// <summary>
    /// The names passed are the source objects' names, such as BGMSource or LoopSE_wind.
    /// </summary>
    static AudioSource Source(string name) => SystemsTests.Source(name);

    [Theory]
    [InlineData(1.5f, 1f)]
    [InlineData(-0.5f, 0f)]
    [InlineData(0.6f, 0.6f)]
    public void SavedVolumesAreClampedAppliedAndReadBackAfterAReload(float value, float expected)
    {
        LoadStage();
        AudioManager audio = AudioManager.Instance;
        audio.StartLoopSE("wind", 0.5f);
        audio.SetBGMVolume(value);
        audio.SetSEVolume(value);
        audio.SetVoiceVolume(value);
        Assert.Equal(expected, Source("BGMSource").volume, 3);
        Assert.Equal(expected, Source("SESource").volume, 3);
        Assert.Equal(expected * 0.5f, Source("LoopSE_wind").volume, 3);
        Assert.Equal(expected, Source("VoiceSource").volume, 3);

        // After a reload the SE and voice sources carry the saved volume at once, while the music
        // source reaches it only after half a second.
        LoadStage();
        Assert.Equal(expected, AudioManager.Instance.GetBGMVolume(), 3);
        Assert.Equal(expected, Source("SESource").volume, 3);
        Assert.Equal(expected, Source("VoiceSource").volume, 3);
        Commands.Wait(0.5f);
        Assert.Equal(expected, Source("BGMSource").volume, 3);
    }

    [Theory]
    [InlineData(0.5f, 0.25f, 1)]
    [InlineData(0.5f, 0.6f, 2)]
    [InlineData(0f, 0f, 3)]
    public void LimitedEffectsWaitTheirCooldownInUnscaledTime(float cooldown, float wait, int plays)
    {
        LoadStage();
        Time.timeScale = 0f;
        List<string> played = SystemsTests.EffectsPlayedBy(() =>
        {
            AudioManager.Instance.PlayLimitedSE("get", cooldown);
            Commands.Wait(wait);
            AudioManager.Instance.PlayLimitedSE("get", cooldown);
            AudioManager.Instance.PlayLimitedSE("get", cooldown);
        });
        Assert.Equal(plays, played.Count(k => k == "get"));
    }

    [Theory]
    [InlineData("stage1", false)]
    [InlineData("boss", true)]
    public void OnlyAnotherTrackRestartsTheMusicAfterFadingOut(string key, bool restarts)
    {
        LoadStage();
        Commands.Wait(0.5f);
        AudioSource music = Source("BGMSource");
        // The stand-in's Play() rewinds the clip to 0; the same track only gets its volume back.
        music.time = 5f;
        music.volume = 0.1f;
        // The same track keeps its place at 5 s; another track is started after the fade, from 0.
        AudioManager.Instance.PlayBGM(key, 0.5f);
        Commands.Wait(0.25f);
        Assert.Equal("stage1", music.clip.name);
        // At 0.25 s the old clip still plays; another track's volume is still fading down, while
        // the same track's has already risen past 0.29.
        Assert.Equal(restarts, music.volume < 0.29f);

        Commands.Wait(1f);
        Assert.True(music.isPlaying);
        Assert.Equal(key, music.clip.name);
        Assert.Equal(restarts ? 0f : 5f, music.time);
        // Either way the volume ends at DefaultBGMVolume, not at the 0.1 set before.
        Assert.Equal(AudioManager.DefaultBGMVolume, music.volume, 3);
    }

    [Fact]
    public void TheSameTrackAskedForDuringItsFadeOutKeepsPlaying()
    {
        LoadStage();
        Commands.Wait(0.5f);
        AudioSource music = Source("BGMSource");
        // The PlayBGM 0.1 s into this fade asks for the very track that is fading, which must not
        // be lost when the stop completes.
        AudioManager.Instance.StopBGM(0.5f);
        Commands.Wait(0.1f);
        AudioManager.Instance.PlayBGM("stage1", 0.5f);
        // It fades out the rest of the way, then starts again.
        Commands.Wait(1.2f);
        Assert.True(music.isPlaying);
        Assert.Equal("stage1", music.clip.name);
        Assert.Equal(AudioManager.DefaultBGMVolume, music.volume, 3);
    }

    [Fact]
    public void UnknownKeysWarnAndPlayNothing()
    {
        LoadStage();
        Commands.Wait(0.5f);
        AudioManager audio = AudioManager.Instance;
        List<string> log = SystemsTests.Logged(() =>
        {
            audio.PlayBGM("nope");
            audio.PlaySE("nope");
            audio.StartLoopSE("nope");
            audio.PlayVoiceLoop("nope");
            Commands.Wait(1f);
        });
        // Each kind logs its own warning with the key, and none changes what plays: the stage
        // music goes on, no LoopSE_nope source is made and the voice stays silent.
        foreach (string kind in new[] { "BGM", "SE", "Loop SE", "Voice" })
        {
            Assert.Contains("Warning: " + kind + " key is not registered: nope", log);
        }

        Assert.True(Source("BGMSource").isPlaying);
        Assert.Equal("stage1", Source("BGMSource").clip.name);
        Assert.Null(audio.transform.Find("LoopSE_nope"));
        Assert.False(Source("VoiceSource").isPlaying);
    }

    [Fact]
    public void ALoopEffectKeepsOneSourceAndASecondStartDoesNotRestartIt()
    {
        LoadStage();
        AudioManager audio = AudioManager.Instance;
        audio.StartLoopSE("wind", 1f);
        AudioSource loop = Source("LoopSE_wind");
        loop.time = 2f;
        // The second start keeps the playback time at 2 s and only sets the new volume, SE volume
        // × 0.5.
        audio.StartLoopSE("wind", 0.5f);
        Assert.Equal(2f, loop.time);
        Assert.Equal(AudioManager.DefaultSEVolume * 0.5f, loop.volume, 3);

        // Stopping clears the clip but keeps the source, so the next start reuses it and no second
        // LoopSE_wind child is made.
        audio.StopLoopSE("wind");
        Assert.False(loop.isPlaying);
        Assert.Null(loop.clip);
        audio.StartLoopSE("wind");
        Assert.True(loop.isPlaying);
        Assert.Single(audio.GetComponentsInChildren<AudioSource>(), s => s.name == "LoopSE_wind");
    }

    [Fact]
    public void AVoiceLoopsByKeyWithoutRestartingUntilStopped()
    {
        LoadStage();
        AudioManager audio = AudioManager.Instance;
        // Replaces the voice table with one clip of 4410 samples at 44100 Hz, 0.1 s long, under
        // the key boss.
        StageScene.SetField(audio, "voiceEntries", new List<AudioEntry> { new AudioEntry { key = "boss", clip = AudioClip.Create("boss_voice", 4410, 1, 44100, false) } });
        audio.SetVoiceVolume(0.7f);
        audio.PlayVoiceLoop("boss");
        AudioSource voice = Source("VoiceSource");
        Assert.True(voice.isPlaying && voice.loop);
        Assert.Equal("boss_voice", voice.clip.name);
        Assert.Equal(0.7f, voice.volume, 3);
        voice.time = 3f;
        // A repeat call with the same key keeps the voice at 3 s instead of restarting it.
        audio.PlayVoiceLoop("boss");
        Assert.Equal(3f, voice.time);

        audio.StopVoice();
        Assert.False(voice.isPlaying);
        audio.PlayVoiceLoop("boss");
        Assert.True(voice.isPlaying);
    }

    [Theory]
    [InlineData("CancelButton", null, "cancel")]
    [InlineData("BackButton", null, "cancel")]
    [InlineData("ReturnButton", null, "cancel")]
    [InlineData("NoButton", null, "cancel")]
    [InlineData("StartButton", null, "ok")]
    [InlineData("StartButton", "", null)]
    public void NextSceneButtonsClickCancelOrOkByNameUnlessTheirOwnerSetTheSound(string name, string ownKey, string played)
    {
        LoadStage();
        Action<string> builder = EngineHost.SceneBuilder;
        // The builder is swapped for one that adds only the named button to the next scene, and
        // put back in finally so later loads build normally.
        EngineHost.SceneBuilder = scene =>
        {
            GameObject button = new GameObject(name, typeof(RectTransform));
            button.AddComponent<Button>();
            if (ownKey != null)
            {
                button.AddComponent<ButtonAudioFeedback>().Configure(ownKey, false, true);
            }
        };
        try
        {
            SceneManager.LoadScene("HubScene");
            Commands.Wait(0.05f);
        }
        finally
        {
            EngineHost.SceneBuilder = builder;
        }

        // The click must go through and play exactly the expected effect, or none.
        Assert.Equal(played == null ? new string[0] : new[] { played }, SystemsTests.EffectsPlayedBy(() => Assert.Null(Commands.Click(name))));
    }

    [Theory]
    [InlineData(-10, 0)]
    [InlineData(0, 5)]
    [InlineData(2, 5)]
    public void PermanentLevelsStepFromNeutralAndCapThePickupLevel(int saved, int pickupLevel)
    {
        LoadStage();
        // Each type gets its own level: saved plus its place in the enum (MoveSpeed 0 ... EnemyFrequency 7).
        Func<PermanentUpgradeType, int> level = type => Math.Max(0, saved + (int)type);
        foreach (PermanentUpgradeType type in Enum.GetValues(typeof(PermanentUpgradeType)))
        {
            SaveDataManager.SetInt("PermanentUpgrade.Level." + type, saved + (int)type);
        }

        // Move speed and max health grow 10% per level, compounded: level 2 gives 1.1² = 1.21.
        Assert.Equal(MathF.Pow(1.1f, level(PermanentUpgradeType.MoveSpeed)), PermanentUpgradeData.MoveSpeedMultiplier, 4);
        Assert.Equal(MathF.Pow(1.1f, level(PermanentUpgradeType.MaxHealth)), PermanentUpgradeData.MaxHealthMultiplier, 4);
        Assert.Equal(level(PermanentUpgradeType.MagicAttack), PermanentUpgradeData.MagicAttackBonus);
        Assert.Equal(level(PermanentUpgradeType.Defense), PermanentUpgradeData.DamageReduction);
        Assert.Equal(level(PermanentUpgradeType.HealthRegen), PermanentUpgradeData.HealthRegenPerSecond);
        Assert.Equal(pickupLevel, PermanentUpgradeData.PickupLevel);
        // Pickup radius is 2 plus 2 per level, 12 at level 5; the pickup speed cap grows 10% per
        // level, not compounded.
        Assert.Equal(2f + 2f * pickupLevel, PermanentUpgradeData.PickupRadius, 4);
        Assert.Equal(1f + 0.1f * pickupLevel, PermanentUpgradeData.PickupMaxSpeedMultiplier, 4);
        // Timer speed and enemy frequency add 10% per level: level 2 gives 1.2.
        Assert.Equal(1f + 0.1f * level(PermanentUpgradeType.TimerSpeed), PermanentUpgradeData.TimerSpeedMultiplier, 4);
        Assert.Equal(1f + 0.1f * level(PermanentUpgradeType.EnemyFrequency), PermanentUpgradeData.EnemyFrequencyMultiplier, 4);
    }

    [Fact]
    public void SavesReachTheFileWithSaveNowOrAStageClear()
    {
        LoadStage();
        SaveDataManager.SetInt("Test.Int", 7);
        SaveDataManager.SetFloat("Test.Float", 0.25f);
        // No SaveNow is called here: marking the stage cleared writes the int and float set before
        // it to the file too.
        SaveDataManager.MarkStageCleared(3);
        LoadStage();
        Assert.Equal(7, SaveDataManager.GetInt("Test.Int", 0));
        Assert.Equal(0.25f, SaveDataManager.GetFloat("Test.Float", 0f));
        Assert.Equal(1, SaveDataManager.GetInt("StageCleared.3", 0));

        SaveDataManager.SetInt("Test.Int", 8);
        // Without a clear, SaveNow writes the change.
        SaveDataManager.SaveNow();
        LoadStage();
        Assert.Equal(8, SaveDataManager.GetInt("Test.Int", 0));
    }

    [Theory]
    [InlineData(false, 4, false)]
    [InlineData(true, 0, true)]
    public void AWorldTakesTheBackgroundSizeAndWallsOnlyWithoutWrap(bool wrap, int walls, bool seamless)
    {
        LoadStage();
        WorldWrapManager loaded = Find<WorldWrapManager>();
        SpriteRenderer background = StageScene.GetField<SpriteRenderer>(loaded, "backgroundRenderer");
        // The background scaled to 100 × 60 gives the world size the new manager reads.
        background.transform.localScale = new Vector3(100f, 60f, 1f);
        UnityEngine.Object.Destroy(loaded.gameObject);
        Commands.Frame();

        // Built the way the scene loader builds it: fields first, then Awake.
        GameObject world = new GameObject("World");
        // Kept inactive so that Awake waits until the fields below are set; SetActive(true) then
        // runs it.
        world.SetActive(false);
        WorldWrapManager manager = world.AddComponent<WorldWrapManager>();
        StageScene.SetField(manager, "backgroundRenderer", background);
        StageScene.SetField(manager, "enablePositionWrap", wrap);
        manager.useSeamlessVisualWrap = true;
        world.SetActive(true);
        Assert.Equal(new Vector2(100f, 60f), manager.worldSize);
        Assert.Equal(walls, world.transform.childCount);
        Assert.Equal(seamless, manager.useSeamlessVisualWrap);
    }

    [Fact]
    public void AShakeKeepsTheLongerStrongerOneAndEndsInUnscaledTimeWhilePaused()
    {
        LoadStage();
        StopWaves();
        CameraFollow follow = Find<CameraFollow>();
        Time.timeScale = 0f;
        // With timeScale 0 the first shake, 0.5 s at strength 1, still runs; the shorter, weaker
        // one at 0.25 s doesn't replace it, so the camera is still off the player at 0.45 s.
        follow.Shake(0.5f, 1f);
        Commands.Wait(0.25f);
        follow.Shake(0.1f, 0.001f);
        Commands.Wait(0.2f);
        Vector3 player = Player.transform.position;
        Assert.True(Vector2.Distance(follow.transform.position, player) > 0.001f);

        Commands.Wait(0.1f);
        // At 0.55 s the 0.5 s shake has ended in unscaled time and the camera sits on the player
        // at z −10.
        Assert.Equal(new Vector3(player.x, player.y, -10f), follow.transform.position);
    }
}
