/*
 * Play tests load the stage scene and drive it through Commands: held moves, waits, single frames,
 * clicks, number keys and a text dump of the screen. They then check positions, health, counts,
 * screen text and upgrade cards. PlayerJobsTest builds shared helpers on StageTest: shortcuts to
 * the player's components, a setter for the private stage clock, a parser that reads card titles
 * out of the screen dump, a map from a card title to how often it was taken, a watcher that waits
 * for the next fire volley, and a gem dropper. Most tests call LoadStage and then StopWaves before
 * acting.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>What jobs 1 to 8 and their rules share: the clock, the upgrade cards, fire volleys.</summary>
public abstract class PlayerJobsTest : StageTest
{
    /// <summary>
    /// These are expression properties, so each use looks the component up again on whatever Player
    /// is after the latest LoadStage.
    /// </summary>
    protected static PlayerStats Stats => Player.GetComponent<PlayerStats>();
    protected static WeaponController Weapons => Player.GetComponent<WeaponController>();
    protected static LevelSystem Levels => Player.GetComponent<LevelSystem>();

    /// <summary>Sets the stage clock (seconds played).</summary>
    protected static void SetClock(float seconds) => StageScene.SetField(GameManager.Instance, "elapsedTime", seconds);

    /// <summary>The titles of the upgrade cards on screen, in card order, e.g. "炎スピリット\nLv.2".</summary>
    protected static List<string> Cards() => Commands.Screen().Split('\n')
        .Where(l => l.StartsWith("  Title: ")).Select(l => l.Substring(9).Replace("\\n", "\n")).ToList();

    /// <summary>How many times the upgrade of that card title was taken (weapon level for weapons).</summary>
    protected static int Taken(string title) => title.Split('\n')[0] switch
    {
        "炎スピリット" => Weapons.FireLevel,
        "風スピリット" => Weapons.WindLevel,
        "魔法力+1" => Stats.attackUpgradeCount,
        "移動速度アップ" => Stats.moveSpeedUpgradeCount,
        "最大HPアップ" => Stats.maxHealthUpgradeCount,
        "防御力アップ" => Stats.defenseUpgradeCount,
        "経験値回収範囲" => Stats.pickupRangeUpgradeCount,
        "HP自動回復" => Stats.healthRegenUpgradeCount,
        _ => throw new System.ArgumentException(title)
    };

    /// <summary>Plays frames until new shots appear; returns them and the seconds played.</summary>
    protected static (Projectile[] shots, float seconds) NextVolley()
    {
        // This snapshots the shots already alive, so the loop reports only projectiles created
        // after this call. Shots still flying from an earlier volley are ignored.
        var before = new HashSet<Projectile>(Object.FindObjectsByType<Projectile>(FindObjectsSortMode.None));
        // The loop gives up after 120 frames and returns an empty array and 0 seconds. A caller
        // that applies Single to that empty array throws, so the test fails instead of waiting for
        // ever.
        for (int frame = 1; frame <= 120; frame++)
        {
            Commands.Frame();
            Projectile[] shots = Object.FindObjectsByType<Projectile>(FindObjectsSortMode.None).Where(p => !before.Contains(p)).ToArray();
            // The seconds count from this call, not from the last volley. Calling NextVolley twice
            // in a row therefore makes the second result one full firing interval, to within a
            // frame.
            if (shots.Length > 0) return (shots, frame * Commands.FrameSeconds);
        }
        return (new Projectile[0], 0f);
    }

    protected static Vector2 Velocity(Projectile shot) => shot.GetComponent<Rigidbody2D>().linearVelocity;

    protected static GameObject DropGem(Vector2 at, int experience)
    {
        // The gem prefab is taken from the enemy of the first spawn entry, so the dropped gem is
        // the one a killed enemy leaves. This needs an EnemySpawner with at least one entry in the
        // loaded scene.
        GameObject prefab = Find<EnemySpawner>().spawnDatabase.entries[0].prefab.GetComponent<EnemyHealth>().experienceGemPrefab;
        GameObject gem = Object.Instantiate(prefab, at, Quaternion.identity);
        // The amount is set on the new instance only, so the test fixes exactly how much
        // experience the pickup gives.
        gem.GetComponent<ExperienceGem>().experienceAmount = experience;
        return gem;
    }

    /// <summary>
    /// This passes when the two points lie within 0.001 units of each other, so float rounding in
    /// the world math does not fail an exact comparison.
    /// </summary>
    protected static void Near(Vector2 expected, Vector2 actual) =>
        Assert.True((expected - actual).magnitude < 0.001f, $"expected {expected}, got {actual}");
}

/// <summary>
/// Each test plays one player-facing job end to end against the loaded stage and checks what a
/// player would see.
/// </summary>
public class PlayTests : PlayerJobsTest
{
    [Fact]
    public void Job01_HeldDirectionMovesThePlayerInsideTheWorld()
    {
        LoadStage();
        StopWaves();
        Commands.Move(1f, 1f);
        Commands.Wait(1f);
        // 3.5 units a second, diagonals no faster.
        // Input is read in the frame after it is held, so 49 of the 50 physics steps move.
        Assert.InRange(((Vector2)Player.transform.position).magnitude, 3.4f, 3.5f);
        // Equal x and y, to 3 decimals, show that the move went straight along the diagonal and
        // that neither axis moved faster.
        Assert.Equal(Player.transform.position.x, Player.transform.position.y, 3);

        // The player is put 1.4 and 1.6 units from the top-right edges while still holding
        // up-right. A second at about 2.47 units per axis would carry it to about (87.5, 49.5), so
        // the screen must show the clamped corner, half of 172.8 and half of 97.2.
        Player.transform.position = new Vector3(85f, 47f, 0f);
        Commands.Wait(1f);
        // The world is the background, 172.8 x 97.2 around (0, 0).
        Assert.Contains("player: at (86.4, 48.6)", Commands.Screen());
    }

    [Fact]
    public void Job02_ShotsFlyAtTheNearestEnemyInRangeAndTakeItsHealth()
    {
        LoadStage();
        StopWaves();
        // With no enemy about, the shot follows the move direction: straight up at 8 units a
        // second, the level-1 speed.
        Commands.Move(0f, 1f);
        Projectile first = NextVolley().shots.Single();
        Assert.Equal(new Vector2(0f, 8f), Velocity(first));
        Commands.Move(0f, 0f);

        // Enemy B is 5 units to the right and Enemy A is 6.5 to the left. Both are within the 7
        // units of range, so the choice must come from distance alone.
        Vector3 at = Player.transform.position;
        EnemyHealth near = SpawnEnemy("Enemy B", at + new Vector3(5f, 0f)).GetComponent<EnemyHealth>();
        EnemyHealth far = SpawnEnemy("Enemy A", at + new Vector3(-6.5f, 0f)).GetComponent<EnemyHealth>();
        Projectile shot = NextVolley().shots.Single();
        // An x above 7.9 at a speed of 8 means the shot heads almost straight at the nearer enemy
        // on the right.
        Assert.True(Velocity(shot).x > 7.9f);
        Commands.Wait(0.5f);
        // Only the nearer enemy lost health: B is down to 2, while A is still at 1.
        Assert.Equal(2f, near.CurrentHealth);
        Assert.Equal(1f, far.CurrentHealth);
        // Unity objects compare equal to null once destroyed, so this checks that the shot was
        // removed on hitting and did not fly on.
        Assert.True(shot == null);
    }

    [Fact]
    public void Job03_WindOrbsCircleAndHitOncePerInterval_FumaReplacesBothAtLevelTen()
    {
        LoadStage();
        StopWaves();
        // Wind starts at level 0, so one upgrade gives level 1 with a single orb. The orb begins 2
        // units right of the player at the origin.
        Weapons.UpgradeWind();
        Transform orb = Object.FindFirstObjectByType<OrbitingWeapon>().transform;
        Assert.Equal(new Vector3(2f, 0f, 0f), orb.position);
        GameObject enemy = SpawnEnemy("Enemy F", new Vector2(2f, 0f));
        // F is frozen at the orb's start point, so its health loss depends only on the orb's
        // sweep.
        enemy.GetComponent<EnemyController>().moveSpeed = 0f;
        EnemyHealth health = enemy.GetComponent<EnemyHealth>();

        Commands.Wait(0.5f);
        // 120 degrees a second; the orb touches F for about 0.33 s: hits at 0 and 0.2 s.
        Assert.Equal(60f, Vector2.SignedAngle(Vector2.right, orb.position), 0);
        Assert.Equal(2f, orb.position.magnitude, 3);
        // Two hits brought F to 118. A third would need the orb to come round again, which takes
        // 360 / 120 = 3 seconds.
        Assert.Equal(118f, health.CurrentHealth);

        // Fire starts at level 1 and wind is already at 1, so nine more of each brings both to
        // level 10, the levels at which the Fuma card is offered.
        for (int i = 0; i < 9; i++)
        {
            Weapons.UpgradeFire();
            Weapons.UpgradeWind();
        }
        Weapons.EquipFuma();
        Commands.Wait(1f);
        Assert.Equal(new[] { WeaponController.FumaWeaponKey }, Weapons.GetEquippedWeaponKeys());
        Assert.Equal(0, CountActive("WindOrb"));
        Assert.Equal(1, CountActive("Fuma"));
        Assert.Equal(0, CountActive("Projectile"));
        // In the extra second the Fuma alone has taken more than 20 further health from the still
        // enemy at (2, 0).
        Assert.True(health.CurrentHealth < 118f - 20f);
    }

    [Fact]
    public void Job04_WavesComeInARingAroundThePlayer_OneTimeEnemiesOnceAtTheirTime()
    {
        LoadStage();
        // The first wave comes at about one second: no Enemy A at 0.95 s, one by 1.05 s.
        Commands.Wait(0.95f);
        Assert.Equal(0, CountActive("Enemy A"));
        Commands.Wait(0.1f);
        Assert.Equal(1, CountActive("Enemy A"));
        // Wave enemies appear on a ring 8 to 16 units from the player, never on top of it.
        float distance = Vector2.Distance(Player.transform.position, GameObject.FindGameObjectWithTag("Enemy").transform.position);
        Assert.InRange(distance, 8f, 16f);

        // Enemy E is a one-time enemy due at 180 s. Jumping the clock to 179.5 s shows it appear
        // between 179.9 and 180.1 s and then stay single for two more seconds.
        SetClock(179.5f);
        Commands.Wait(0.4f);
        Assert.Equal(0, CountActive("Enemy E"));
        Commands.Wait(0.2f);
        Assert.Equal(1, CountActive("Enemy E"));
        Commands.Wait(2f);
        Assert.Equal(1, CountActive("Enemy E"));
        // Enemy F, a one-time enemy due at 420 s according to the MidBosses rows, must not come
        // early.
        Assert.Equal(0, CountActive("Enemy F"));
    }

    [Fact]
    public void Job05_EnemiesChaseAndHurtThePlayerOncePerContact_RegenHeals()
    {
        LoadStage();
        StopWaves();
        Stats.damageReduction = 5;
        GameObject enemy = SpawnEnemy("Enemy E", new Vector2(4f, 0f));
        Commands.Wait(1f);
        // E moved from x = 4 to about 2.5 toward the player at the origin in the first second,
        // before touching it.
        Assert.Equal(2.5f, enemy.transform.position.x, 1);

        while (Stats.currentHealth == 100f) Commands.Frame();
        // 15 contact damage less 5 defence, with the red flash.
        Assert.Equal(90f, Stats.currentHealth);
        Assert.Equal(new Color(1f, 0.25f, 0.25f, 1f), Player.GetComponent<SpriteRenderer>().color);
        // Contact goes on, but no second hit lands for 0.9 s and the tint is back to white. The
        // next hit lands within another 0.2 s, so contact damage repeats about once a second.
        Commands.Wait(0.9f);
        Assert.Equal(90f, Stats.currentHealth);
        Assert.Equal(Color.white, Player.GetComponent<SpriteRenderer>().color);
        Commands.Wait(0.2f);
        Assert.Equal(80f, Stats.currentHealth);

        // Removing the enemy ends contact damage, so only regeneration moves health: 80 plus 3
        // after one whole second gives the 83 shown.
        Object.Destroy(enemy);
        Stats.healthRegenPerSecond = 3;
        Commands.Wait(1.1f);
        Assert.Contains("HP 83/100", Commands.Screen());
    }

    [Fact]
    public void Job06_AnEnemyAtZeroHealthCountsDropsItsGemAndMayClearTheStage()
    {
        LoadStage();
        StopWaves();
        // Enemy A, with 1 health in Job02, sits 3 units left, within fire range, and dies to the
        // first shots.
        SpawnEnemy("Enemy A", new Vector2(-3f, 0f));
        Commands.Wait(1.2f);
        Assert.Equal(0, CountActive("Enemy A"));
        Assert.Equal(1, GameManager.Instance.DefeatedEnemyCount);
        // The gem of the first minute holds 5 and falls inside the pickup range.
        string screen = Commands.Screen();
        Assert.Contains("CountText: ×1", screen);
        Assert.Contains("ExpText: EXP: 5/10", screen);

        // Enemy B needs more than one hit (one hit leaves it at 2 in Job02), hence the longer
        // 3-second wait.
        EnemyHealth boss = SpawnEnemy("Enemy B", new Vector2(-3f, 0f)).GetComponent<EnemyHealth>();
        // This marks B as the stage-clearing kill, so its death must end the game and freeze time
        // with timeScale 0.
        boss.clearGameOnDeath = true;
        Commands.Wait(3f);
        Assert.Equal(2, GameManager.Instance.DefeatedEnemyCount);
        Assert.True(GameManager.Instance.IsGameOver);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void Job07_GemsInRangeFlyToThePlayer_EnoughExperienceOpensThreeCards()
    {
        LoadStage();
        StopWaves();
        // The 4-experience gem lies 1.9 units away, inside the starting pickup range. The
        // 6-experience gem lies 2.2 away, outside it.
        DropGem(new Vector2(1.9f, 0f), 4);
        GameObject far = DropGem(new Vector2(0f, -2.2f), 6);
        Commands.Wait(0.5f);
        Assert.Equal(1, CountActive("ExperienceGem"));
        Assert.Equal(new Vector3(0f, -2.2f, 0f), far.transform.position);
        Assert.Contains("ExpText: EXP: 4/10", Commands.Screen());
        Assert.Empty(Cards());

        // One more pickup upgrade widens the range by 2.
        Stats.UpgradePickupRange();
        Commands.Wait(0.5f);
        Assert.Equal(0, CountActive("ExperienceGem"));
        // The 6 joins the 4 already held. Ten meets the level-2 need of 10, so the level rises, 0
        // of the next need of 15 remains, three cards open and time stops.
        string screen = Commands.Screen();
        Assert.Contains("LevelText: Lv: 2", screen);
        Assert.Contains("ExpText: EXP: 0/15", screen);
        Assert.Equal(3, Cards().Count);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void Job08_ClickingACardOrPressingItsNumberAppliesItAndResumes()
    {
        LoadStage();
        StopWaves();
        // Exactly the level-2 need, so the cards open at once without any gem.
        Levels.AddExperience(10);
        // This is the middle card. Its button is ChoiceButton_1, so buttons are numbered from 0 in
        // card order.
        string card = Cards()[1];
        int before = Taken(card);
        Assert.Null(Commands.Click("ChoiceButton_1"));
        Assert.Equal(before + 1, Taken(card));
        Assert.Empty(Cards());
        Assert.Equal(1f, Time.timeScale);

        // 15 is the level-3 need, so a second choice opens straight away.
        Levels.AddExperience(15);
        card = Cards()[2];
        before = Taken(card);
        // Number keys count from 1: Alpha3 takes the third card, index 2.
        Assert.Null(Commands.Key("Alpha3"));
        Assert.Equal(before + 1, Taken(card));
        Assert.Empty(Cards());
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(3, Levels.currentLevel);
    }
}
