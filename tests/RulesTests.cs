/*
 * Rule tests check the numbers behind the play tests: world clamping and wrapping, fire and wind
 * stats by level, the spawn interval with its multipliers and rate table, which entries waves
 * pick, enemy experience, damage less defence, regeneration, chained level-ups, and which upgrade
 * cards the list can offer. Most tests load the stage and then either call one method of a scene
 * component with chosen inputs, or set fields and play a few frames through Commands. Several are
 * theories whose rows are worked examples of one formula. Offered, at the end, collects card
 * titles over 30 showings so tests can check what is and is not offered.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules that jobs 1 to 8 rest on.</summary>
public class RulesTests : PlayerJobsTest
{
    [Fact]
    public void World_ClampsWhenWrapIsOff_WrapsAndTakesTheShortWayWhenOn()
    {
        LoadStage();
        WorldWrapManager world = WorldWrapManager.Instance;
        // The scene's world: 172.8 x 97.2 around (0, 0), wrap off.
        Near(new Vector2(86.4f, -48.6f), world.WrapPosition(new Vector2(90f, -60f)));
        // With wrap off, the delta is the plain difference: (80 - -80, -40 - 40) = (160, -80).
        Near(new Vector2(160f, -80f), world.GetWrappedDelta(new Vector2(-80f, 40f), new Vector2(80f, -40f)));

        // Wrap is switched on through the private field, for this loaded scene only.
        StageScene.SetField(world, "enablePositionWrap", true);
        // (90, -50) is 3.6 past the right edge at 86.4 and 1.4 past the bottom at -48.6. It comes
        // back in at -86.4 + 3.6 = -82.8 and 48.6 - 1.4 = 47.2.
        Near(new Vector2(-82.8f, 47.2f), world.WrapPosition(new Vector2(90f, -50f)));
        // The direct delta (160, -80) is more than half the world on each axis, so a whole world
        // is taken off: 160 - 172.8 = -12.8 and -80 + 97.2 = 17.2.
        Near(new Vector2(-12.8f, 17.2f), world.GetWrappedDelta(new Vector2(-80f, 40f), new Vector2(80f, -40f)));
        // The reverse trip gives exactly the negated delta.
        Near(new Vector2(12.8f, -17.2f), world.GetWrappedDelta(new Vector2(80f, -40f), new Vector2(-80f, 40f)));
        // Exactly half the world keeps the direct way.
        Near(new Vector2(86.4f, 48.6f), world.GetWrappedDelta(Vector2.zero, new Vector2(86.4f, 48.6f)));
    }

    /// <summary>
    /// Each row gives, for one fire level, the shot angles around the aim direction, the speed and
    /// the seconds between volleys. Level 10, for example, fires three shots 12 degrees apart at
    /// 12.5 units a second every 0.05 s.
    /// </summary>
    [Theory]
    [InlineData(1, new[] { 0f }, 8f, 0.8f)]
    [InlineData(3, new[] { 0f }, 10f, 0.8f)]
    [InlineData(7, new[] { -6f, 6f }, 10f, 0.6f)]
    [InlineData(9, new[] { -6f, 6f }, 12.5f, 0.6f)]
    [InlineData(10, new[] { -12f, 0f, 12f }, 12.5f, 0.05f)]
    public void Fire_ShotsSpreadSpeedAndIntervalByLevel(int level, float[] angles, float speed, float interval)
    {
        LoadStage();
        StopWaves();
        // Out of the 7 units of range: the shots keep to the last move direction, left.
        SpawnEnemy("Enemy E", new Vector2(0f, 7.5f)).GetComponent<EnemyController>().moveSpeed = 0f;
        // Fire starts at level 1, so level - 1 upgrades reach the row's level.
        for (int i = 1; i < level; i++) Weapons.UpgradeFire();
        // The first volley only lines the test up with the firing rhythm. The second one's seconds
        // is then a whole interval.
        NextVolley();
        (Projectile[] shots, float seconds) = NextVolley();

        Assert.InRange(seconds, interval - 0.02f, interval + 0.02f);
        // Angles are measured from left and sorted ascending, so they pair with the row's angles
        // whatever order the shots were made in.
        float[] got = shots.Select(s => Vector2.SignedAngle(Vector2.left, Velocity(s))).OrderBy(a => a).ToArray();
        Assert.Equal(angles.Length, got.Length);
        for (int i = 0; i < got.Length; i++) Assert.Equal(angles[i], got[i], 1);
        Assert.All(shots, s => Assert.Equal(speed, Velocity(s).magnitude, 2));
    }

    /// <summary>
    /// Each row gives orb count, orbit radius and turn rate for one wind level. Wind starts at 0,
    /// so exactly level upgrades are applied.
    /// </summary>
    [Theory]
    [InlineData(1, 1, 2f, 120f)]
    [InlineData(3, 1, 2.35f, 120f)]
    [InlineData(6, 2, 2.35f, 160f)]
    [InlineData(10, 3, 2.7f, 220f)]
    public void Wind_OrbCountRadiusAndSpeedByLevel(int level, int count, float radius, float degreesPerSecond)
    {
        LoadStage();
        StopWaves();
        for (int i = 0; i < level; i++) Weapons.UpgradeWind();
        Transform[] orbs = Object.FindObjectsByType<OrbitingWeapon>(FindObjectsSortMode.None).Select(o => o.transform).ToArray();
        Assert.Equal(count, orbs.Length);
        float[] start = orbs.Select(o => Vector2.SignedAngle(Vector2.right, o.position)).ToArray();
        // Evenly spaced around the player.
        float[] ring = start.Select(a => (a + 360f) % 360f).OrderBy(a => a).ToArray();
        // The gaps between sorted start angles must all equal 360 / count: 180 for two orbs, 120
        // for three.
        for (int i = 1; i < count; i++) Assert.Equal(360f / count, ring[i] - ring[i - 1], 0);

        Commands.Wait(0.1f);
        for (int i = 0; i < count; i++)
        {
            Assert.Equal(radius, orbs[i].position.magnitude, 3);
            // Each orb's turn is measured from its own start direction, rebuilt by turning right
            // by its start angle about z. At level 10 the turn is 220 × 0.1 = 22 degrees.
            Assert.Equal(degreesPerSecond * 0.1f, Vector2.SignedAngle(Quaternion.Euler(0f, 0f, start[i]) * Vector2.right, orbs[i].position), 0);
        }
    }

    /// <summary>
    /// The expected interval is the time band's base, divided by the stage multiplier and, when the
    /// density table is on, by that band's density. At 60 s the base is 0.75, so 0.75 / 1.5 = 0.5.
    /// At 120 s, 0.6 / 3 = 0.2. A stage multiplier of 0 counts as 0.01, so at 30 s, 1 / 0.01 / 2 =
    /// 50.
    /// </summary>
    [Theory]
    [InlineData(59f, 1f, false, 1f)]
    [InlineData(60f, 1.5f, false, 0.5f)]
    [InlineData(120f, 1f, true, 0.6f / 3f)]
    [InlineData(180f, 1f, true, 0.5f / 4f)]
    [InlineData(300f, 1f, true, 0.35f / 5f)]
    [InlineData(420f, 1f, true, 0.35f / 6f)]
    [InlineData(600f, 1f, true, 0.25f / 8f)]
    [InlineData(30f, 0f, true, 1f / 0.01f / 2f)]
    public void SpawnInterval_TimeBandsDividedByStageAndDensityMultipliers(float elapsed, float stage, bool density, float expected)
    {
        LoadStage();
        EnemySpawner spawner = Find<EnemySpawner>();
        StageBalanceData data = spawner.stageBalanceData;
        data.spawnMultiplier = stage;
        data.useStage1DensityTable = density;
        (data.density0To1Minute, data.density1To3Minutes, data.density3To5Minutes) = (2f, 3f, 4f);
        (data.density5To7Minutes, data.density7To10Minutes, data.densityAfter10Minutes) = (5f, 6f, 8f);
        Assert.Equal(expected, spawner.GetSpawnInterval(elapsed), 4);
    }

    /// <summary>
    /// With the rate table on, the interval is 1 / the band's rate, and neither the stage
    /// multiplier of 4 nor the density table has any effect. At 29.9 s the first-30-seconds rate of
    /// 2 gives 0.5. From 30 s the 0-to-1-minute rate of 4 gives 0.25. At 180 s the rate of 8 gives
    /// 0.125.
    /// </summary>
    [Theory]
    [InlineData(29.9f, 0.5f)]
    [InlineData(30f, 0.25f)]
    [InlineData(60f, 0.2f)]
    [InlineData(180f, 0.125f)]
    [InlineData(300f, 0.1f)]
    [InlineData(420f, 0.0625f)]
    [InlineData(600f, 100f)]
    public void SpawnInterval_RateTableReplacesTheMultipliers(float elapsed, float expected)
    {
        LoadStage();
        EnemySpawner spawner = Find<EnemySpawner>();
        StageBalanceData data = spawner.stageBalanceData;
        (data.spawnMultiplier, data.useStage1DensityTable, data.useStage1SpawnRateTable) = (4f, true, true);
        (data.spawnRate0To30Seconds, data.spawnRate0To1Minute, data.spawnRate1To3Minutes) = (2f, 4f, 5f);
        (data.spawnRate3To5Minutes, data.spawnRate5To7Minutes, data.spawnRate7To10Minutes) = (8f, 10f, 16f);
        // A rate of 0 counts as 0.01 a second.
        data.spawnRateAfter10Minutes = 0f;
        Assert.Equal(expected, spawner.GetSpawnInterval(elapsed), 4);
    }

    [Fact]
    public void Waves_PickUnlockedEntriesByWeight_NeverTheOneTimeEntries()
    {
        LoadStage();
        // With no shots, every spawned enemy stays alive and the counts below add up exactly.
        Weapons.enabled = false;
        Find<EnemySpawner>().enemiesPerWave = 60;
        // Only A is unlocked before 45 s, so the first wave of 60 is all A.
        Commands.Wait(1f);
        Assert.Equal(60, CountActive("Enemy A"));
        Assert.Equal(0, CountActive("Enemy B"));

        // B unlocks at 45 s and weighs 1 against A's 3.
        SetClock(170f);
        // B's share of 60 is expected near 60 × 1 / 4 = 15, and 9 to 21 allows for the random
        // weighted pick. A and B together reach 120, so exactly one more wave came.
        Commands.Wait(0.65f);
        Assert.InRange(CountActive("Enemy B"), 9, 21);
        Assert.Equal(120, CountActive("Enemy A") + CountActive("Enemy B"));

        // E unlocks at 180 s: it comes once, and never with the waves.
        SetClock(181f);
        // The 181 tagged enemies are the 120 from before, one more wave of 60, and E alone.
        Commands.Wait(0.55f);
        Assert.Equal(1, CountActive("Enemy E"));
        Assert.Equal(181, GameObject.FindGameObjectsWithTag("Enemy").Length);
    }

    /// <summary>
    /// Each row's result is the time-band experience times the stage's exp multiplier, never below
    /// 1. Null data leaves the band value: 5 before 60 s. A multiplier of 1 gives 6 at 60 s and 8
    /// at 120 and 180 s, 1.5 gives 14 at 300 s, and 0 gives the floor of 1.
    /// </summary>
    [Theory]
    [InlineData(59.9f, null, 5)]
    [InlineData(60f, 1f, 6)]
    [InlineData(120f, 1f, 8)]
    [InlineData(180f, 1f, 8)]
    [InlineData(300f, 1.5f, 14)]
    [InlineData(480f, 0f, 1)]
    public void EnemyExp_ByTimeBandTimesTheStageMultiplierAtLeastOne(float elapsed, float? multiplier, int expected)
    {
        LoadStage();
        StageBalanceData data = Find<EnemySpawner>().stageBalanceData;
        if (multiplier.HasValue) data.enemyExpMultiplier = multiplier.Value;
        // Data is passed only when the row has a multiplier, so the null row tests the path
        // without stage data.
        Assert.Equal(expected, EnemySpawner.GetStageAdjustedEnemyExp(elapsed, multiplier.HasValue ? data : null));
    }

    [Theory]
    [InlineData("Enemy E", 180f, 30)]
    [InlineData("Enemy F", 420f, 60)]
    public void MidBosses_DropAtLeastTheirMinimumExperience(string name, float unlockTime, int experience)
    {
        LoadStage();
        Weapons.enabled = false;
        // With no wave enemies, the only EnemyHealth present after the frame is the one-time enemy
        // unlocked at this clock.
        Find<EnemySpawner>().enemiesPerWave = 0;
        SetClock(unlockTime);
        Commands.Frame();
        // Instantiated objects carry a suffix after the prefab name, hence StartsWith.
        EnemyHealth boss = Object.FindObjectsByType<EnemyHealth>(FindObjectsSortMode.None).Single(e => e.name.StartsWith(name));
        boss.TakeDamage(1000f);
        // The hit stop ends before the test does, so the next stage starts without one.
        Commands.Wait(0.2f);
        // At 180 s the time band alone gives 8 (see the EnemyExp rows), so a gem of 30 shows the
        // boss minimum taking over.
        Assert.Equal(experience, Find<ExperienceGem>().experienceAmount);
    }

    /// <summary>
    /// A runtime value, once set, wins even below the time floor: 2 gives 2. Otherwise the
    /// inspector value is raised to the first-minute floor of 5: 7 stays 7, and 1 becomes 5, which
    /// times the multiplier 3 gives 15.
    /// </summary>
    [Theory]
    [InlineData(0, 7, false, 7)]
    [InlineData(2, 7, false, 2)]
    [InlineData(0, 1, true, 15)]
    public void EnemyExperience_RuntimeValueElseInspectorFloorOnTime_ThenMultiplier(int runtime, int inspector, bool multiply, int expected)
    {
        LoadStage();
        StopWaves();
        // The enemy sits 30 units away, well outside the 7 units of fire range.
        EnemyHealth enemy = SpawnEnemy("Enemy A", new Vector2(30f, 0f)).GetComponent<EnemyHealth>();
        // The first minute gives 5.
        (enemy.experienceOnDeath, enemy.applyExperienceMultiplier, enemy.experienceMultiplier) = (inspector, multiply, 3);
        // The runtime value is set only when the row gives one, so a 0 row tests the unset path.
        if (runtime > 0) enemy.SetRuntimeExperienceOnDeath(runtime);
        Assert.Equal(expected, enemy.GetExperienceOnDeath());
    }

    /// <summary>
    /// 10 less 3 defence takes 7, leaving 93. 5 less 8 would be negative, so the floor of 1 applies
    /// and 99 is left.
    /// </summary>
    [Theory]
    [InlineData(10f, 3, 93f)]
    [InlineData(5f, 8, 99f)]
    public void PlayerDamage_IsLessDefenceButAtLeastOne(float damage, int defence, float healthLeft)
    {
        LoadStage();
        StopWaves();
        Stats.damageReduction = defence;
        Player.GetComponent<PlayerHealth>().TakeDamage(damage);
        Assert.Equal(healthLeft, Stats.currentHealth);
    }

    [Fact]
    public void Regen_AddsItsRateOnceEachWholeSecondUpToMaxHealth()
    {
        LoadStage();
        StopWaves();
        (Stats.currentHealth, Stats.healthRegenPerSecond) = (95f, 2);
        // Regeneration adds only on whole seconds: nothing by 0.9 s, 97 by 1.1 s, then 99, then
        // 100, because 101 is capped at the maximum.
        Commands.Wait(0.9f);
        Assert.Equal(95f, Stats.currentHealth);
        Commands.Wait(0.2f);
        Assert.Equal(97f, Stats.currentHealth);
        Commands.Wait(1f);
        Assert.Equal(99f, Stats.currentHealth);
        Commands.Wait(1f);
        Assert.Equal(100f, Stats.currentHealth);
    }

    [Fact]
    public void LevelUps_FromOneBigGemComeOneAfterAnother_EachAfterAChoice()
    {
        LoadStage();
        StopWaves();
        // 10 + 15 + 20 to reach level 4, and 3 more.
        DropGem(new Vector2(1f, 0f), 48);
        Commands.Wait(0.5f);
        // Each level-up waits for its own choice. Cards show and time stops at levels 2, 3 and 4,
        // and Alpha1 takes the first card and opens the next level-up.
        for (int level = 2; level <= 4; level++)
        {
            Assert.Equal(level, Levels.currentLevel);
            Assert.Equal(3, Cards().Count);
            Assert.Equal(0f, Time.timeScale);
            Assert.Null(Commands.Key("Alpha1"));
        }

        Assert.Empty(Cards());
        Assert.Equal(3, Levels.LevelUpCount);
        // The need grows by 5 a level, so at level 4 it is 25, and 48 - 45 = 3 carries over.
        Assert.Contains("ExpText: EXP: 3/25", Commands.Screen());
    }

    [Fact]
    public void UpgradeList_CapsAttackAndMoveSpeedAtFive_PickupRangeWithThePermanentLevel()
    {
        LoadStage();
        StopWaves();
        // A permanent pickup level of 3 from save data counts toward the pickup cap of 5.
        SaveDataManager.SetInt("PermanentUpgrade.Level.PickupRange", 3);
        // Six calls leave bonus attack at 5, and the attack card is no longer offered.
        for (int i = 0; i < 6; i++) Stats.UpgradeBonusAttack();
        for (int i = 0; i < 4; i++) Stats.UpgradeMoveSpeed();
        // Move speed is at 4 and pickup at 3 + 1 = 4, so both cards offer Lv.5. Multi-line titles
        // keep their line breaks.
        Stats.UpgradePickupRange();
        Assert.Equal(5, Stats.bonusAttack);
        HashSet<string> offered = Offered();
        Assert.DoesNotContain(offered, c => c.StartsWith("魔法力+1"));
        Assert.Contains("移動速度アップ\nLv.5", offered);
        Assert.Contains("経験値回収範囲\nアップ\nLv.5", offered);

        // Permanent 3 and two in the run make the cap of 5.
        Stats.UpgradePickupRange();
        Stats.UpgradePickupRange();
        // Three pickup calls were made in this run, but the count is 2: the call past the cap of 3
        // + 2 = 5 changes nothing.
        Assert.Equal(2, Stats.pickupRangeUpgradeCount);
        Assert.DoesNotContain(Offered(), c => c.StartsWith("経験値回収範囲"));
    }

    [Fact]
    public void UpgradeList_OffersFumaOnlyWithFireAndWindAtTen_ThenNeitherWeapon()
    {
        LoadStage();
        StopWaves();
        // Fire goes from 1 to 10 and wind from 0 to 9. The wind card still offers Lv.10, while
        // fire is capped and the Fuma card is withheld.
        for (int i = 0; i < 9; i++)
        {
            Weapons.UpgradeFire();
            Weapons.UpgradeWind();
        }
        HashSet<string> offered = Offered();
        Assert.Contains("風スピリット\nLv.10", offered);
        Assert.DoesNotContain(offered, c => c.StartsWith("炎スピリット") || c == "カシャスター");

        // Wind at 10 with fire at 10 brings in the Fuma card and drops both spirit cards.
        Weapons.UpgradeWind();
        offered = Offered();
        Assert.Contains("カシャスター", offered);
        Assert.DoesNotContain(offered, c => c.Contains("スピリット"));
        while (!Cards().Contains("カシャスター")) UpgradeManager.Instance.ShowUpgradeChoices();
        // Cards are shown again until the Fuma card is among them. Its index is its button number,
        // since buttons count from 0.
        Assert.Null(Commands.Click("ChoiceButton_" + Cards().IndexOf("カシャスター")));

        Assert.True(Weapons.IsFumaEquipped);
        // Taking the Fuma card resets both spirit levels to 0, and no card for either is offered
        // again.
        Assert.Equal((0, 0), (Weapons.FireLevel, Weapons.WindLevel));
        Assert.DoesNotContain(Offered(), c => c.Contains("スピリット") || c == "カシャスター");
    }

    /// <summary>Every card the list offers: the cards are shown (three of the list, shuffled) 30 times.</summary>
    static HashSet<string> Offered()
    {
        // A set keeps each title once, however many of the 30 showings it appears in.
        var offered = new HashSet<string>();
        for (int i = 0; i < 30; i++)
        {
            UpgradeManager.Instance.ShowUpgradeChoices();
            offered.UnionWith(Cards());
        }
        return offered;
    }
}
