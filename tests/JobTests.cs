/*
 * Drives the game's scripts through the "Main" scene one frame at a time, with chosen keys held,
 * and checks the state left in Game's static fields, the components and the animators. xUnit
 * builds a new instance per test, so the constructor gives each test a freshly built scene. Some
 * helpers reload the scene mid-test to compare runs. Tests also move objects or call TakeDamage
 * directly to set up a case without playing it out.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test for each job of the scripts, through example's scene "Main", then the rules those jobs rest on.
public class JobTests
{
    /// <summary>
    /// The first Play(1) builds the scene that Load requested, so each test starts with the player,
    /// enemies and camera in place.
    /// </summary>
    public JobTests()
    {
        Console.SetError(TextWriter.Null);
        Game.Load();
        Play(1);
    }

    private static PlayerController Player => Game.player;

    /// <summary>
    /// The same keys are held for every frame of the call, and an empty key list plays frames with
    /// nothing pressed.
    /// </summary>
    private static void Play(int frames, params KeyCode[] keys)
    {
        for (int i = 0; i < frames; i++)
        {
            PlayerLoop.RunFrame(keys);
        }
    }

    private static FlyingSword[] Swords() => UnityEngine.Object.FindObjectsOfType<FlyingSword>();

    /// <summary>
    /// Sets the position directly, skipping physics and movement rules, to stage distances between
    /// objects.
    /// </summary>
    private static void MoveTo(Component component, float x, float y) => component.transform.position = new Vector3(x, y, 0f);

    [Fact]
    public void RunMovesAtSpeedAndTurnsThePlayer()
    {
        // Eleven frames held yield ten frames of movement: 5 × deltaTime × 10.
        Play(11, KeyCode.RightArrow);
        Assert.Equal(Player.speed * Time.deltaTime * 10, Player.transform.position.x, 3);
        Assert.Equal(1f, Player.ani.GetFloat("Speed"));
        Play(2, KeyCode.LeftArrow);
        Assert.False(Player.faceRight);
        Assert.True(Player.transform.localScale.x < 0f);
        Play(1);
        Assert.Equal(0f, Player.ani.GetFloat("Speed"));
    }

    [Fact]
    public void TouchingAPlatformStopsRunning()
    {
        // Eighty frames running left take the player into the platform at -6.5 to -5.5. After
        // that, ten more frames must not change x.
        Play(80, KeyCode.LeftArrow);
        float x = Player.transform.position.x;
        Assert.False(Player.canRun);
        Assert.True(x > -6f);
        Play(10, KeyCode.LeftArrow);
        Assert.Equal(x, Player.transform.position.x, 3);
    }

    [Fact]
    public void JumpSwordJumpAndLandingLetANewJumpStart()
    {
        Play(1, KeyCode.UpArrow);
        Play(3);
        Assert.False(Player.isGrounded);
        Assert.True(Player.ani.GetBool("Jump"));
        Assert.False(Player.ani.GetBool("Sword Jump"));
        Play(1, KeyCode.UpArrow);
        Play(1);
        Assert.True(Player.ani.GetBool("Sword Jump"));
        Play(150);
        Assert.True(Player.isGrounded);
        Assert.False(Player.ani.GetBool("Jump"));
        Play(1, KeyCode.UpArrow);
        Play(2);
        Assert.True(Player.ani.GetBool("Jump"));
        Assert.True(Player.rb.velocity.y > 0f);
    }

    [Fact]
    public void SwordJumpIsThreeAndAHalfTimesStrongerWhenFalling()
    {
        // Each gain reloads the scene. With swordJumpSpeed 4 the difference must be 10, so a
        // rising gain of 4 means a falling gain of 14, 3.5 times as much. Gravity over the equal
        // frames cancels out in the subtraction.
        float rising = SwordJumpGain(3), falling = SwordJumpGain(30);
        Assert.Equal(2.5f * Player.swordJumpSpeed, falling - rising, 2);
    }

    private static float SwordJumpGain(int framesInAir)
    {
        Game.Load();
        Play(1);
        Play(1, KeyCode.UpArrow);
        Play(framesInAir);
        float before = Player.rb.velocity.y;
        Play(1, KeyCode.UpArrow);
        Play(1);
        return Player.rb.velocity.y - before;
    }

    [Fact]
    public void CrouchShrinksTheColliderAndFadesThePlayerAndTheSwords()
    {
        // X comes first so that live swords exist and their fading can be checked too.
        Play(1, KeyCode.X);
        Play(3, KeyCode.LeftControl);
        Assert.True(Player.ani.GetBool("Crouch"));
        // The crouch values replace the standing 0.2461 and -0.0322 set by BuildMain, and they
        // come back after two frames without the key.
        Assert.Equal(0.15f, Player.bc.size.y);
        Assert.Equal(-0.08f, Player.bc.offset.y);
        Assert.Equal(0.4f, Player.GetComponent<SpriteRenderer>().color.a);
        Assert.All(Swords(), s => Assert.Equal(0.4f, s.GetComponent<SpriteRenderer>().color.a));
        Play(2);
        Assert.Equal(0.2461f, Player.bc.size.y);
        Assert.Equal(1f, Player.GetComponent<SpriteRenderer>().color.a);
        Assert.All(Swords(), s => Assert.Equal(1f, s.GetComponent<SpriteRenderer>().color.a));
    }

    [Fact]
    public void AttackHoldsTheFacingUntilZIsReleased()
    {
        // Holding Left while attacking must neither turn the player nor move it from x 0.
        Play(3, KeyCode.Z, KeyCode.LeftArrow);
        Assert.True(Player.ani.GetBool("Attacking"));
        Assert.True(Player.faceRight);
        Assert.Equal(0f, Player.transform.position.x, 3);
        Play(1);
        Assert.False(Player.ani.GetBool("Attacking"));
    }

    [Fact]
    public void XSummonsTheSwordsOnceAScene()
    {
        Play(1, KeyCode.X);
        Assert.Equal(3, Swords().Length);
        Assert.All(Swords(), s => Assert.Equal(Player.transform.position.x, s.transform.position.x, 3));
        Play(1);
        // A second X after releasing the key adds no swords, so three remain.
        Play(1, KeyCode.X);
        Assert.Equal(3, Swords().Length);
    }

    [Fact]
    public void RReloadsTheScene()
    {
        // Game.enemies is read after the reload, so it holds the rebuilt enemies, which start at
        // hp 10.
        Play(20, KeyCode.RightArrow, KeyCode.X);
        Game.enemies[0].TakeDamage(4f);
        Play(1, KeyCode.R);
        Play(1);
        Assert.Equal(0f, Player.transform.position.x, 3);
        Assert.Empty(Swords());
        Assert.All(Game.enemies, e => Assert.Equal(10f, e.hp));
    }

    [Fact]
    public void EnemyContactCostsThreeHpEachTimeItBegins()
    {
        // At x 6.8 the player is 1.2 units from the enemy at 8. Each contact costs 3 (30 to 27,
        // then 24) only when it begins again after backing off.
        MoveTo(Player, 6.8f, -1.9f);
        Play(10, KeyCode.RightArrow);
        Assert.Equal(27f, Player.hp);
        Play(10, KeyCode.LeftArrow);
        Play(20, KeyCode.RightArrow);
        Assert.Equal(24f, Player.hp);
    }

    [Fact]
    public void CameraFollowsThePlayerOnThePixelGrid()
    {
        Play(17, KeyCode.RightArrow);
        Vector3 at = Game.cameraController.transform.position;
        // Pixels per unit are the screen height over the view height. For example, 1080 over 10 is
        // 108, so x 1.2345 snaps to 133/108, about 1.2315.
        float pixels = Screen.height / (Game.cameraController.cam.orthographicSize * 2);
        Assert.Equal(MathF.Round(Player.transform.position.x * pixels) / pixels, at.x, 4);
        Assert.Equal(MathF.Round((Player.transform.position.y + Game.cameraController.offsetY) * pixels) / pixels, at.y, 4);
        Assert.Equal(-10f, at.z);
    }

    [Fact]
    public void AnEnemysDeathShakesTheCameraThenItFollowsAgain()
    {
        // Ten damage takes the enemy from 10 to 0. The shake is expected one frame later, and
        // after ten more frames the camera must be back within 0.1 of the player.
        Game.enemies[0].TakeDamage(10f);
        Play(1);
        Assert.True(Game.cameraController.camAnim.GetBool("Shake"));
        Play(10, KeyCode.RightArrow);
        Assert.Equal(Player.transform.position.x, Game.cameraController.transform.position.x, 1);
    }

    [Fact]
    public void EnemyAttacksChasesLosesSightAndPatrols()
    {
        Enemy near = Game.enemies[0], far = Game.enemies[1];
        MoveTo(Player, 6.8f, -1.9f);
        Play(2);
        // The player is 1.2 from the near enemy, inside its stopRange of 1.5.
        Assert.True(near.ani.GetBool("Attack"));
        MoveTo(Player, 11f, -1.9f);
        // x 11 is 4 from the far enemy, inside its aggroRange of 5.
        Play(3);
        Assert.True(far.ani.GetBool("Chase"));
        Assert.True(far.transform.position.x < 15f);
        // At x 30 the player is 15 or more from the far enemy, beyond its aggroRange.
        MoveTo(Player, 30f, -1.9f);
        Play(2);
        Assert.False(far.ani.GetBool("Chase"));
        bool facing = far.faceRight;
        Play(151);
        Assert.NotEqual(facing, far.faceRight);
        // A positive product means the bar's world x scale is unflipped whichever way the enemy
        // faces.
        Assert.True(far.transform.localScale.x * far.hpCanv.transform.localScale.x > 0f);
        MoveTo(Player, far.transform.position.x + (far.faceRight ? 3f : -3f), -1.9f);
        Play(80);
        Assert.True(far.ani.GetBool("Attack"));
        Assert.False(far.ani.GetBool("Chase"));
    }

    [Fact]
    public void DamageShowsTheBarDazesTheEnemyAndKillsItAtZero()
    {
        Enemy enemy = Game.enemies[0];
        // The player is 4 right of the enemy at 8, within aggroRange, which is why the enemy is
        // expected to face right.
        MoveTo(Player, 12f, -1.9f);
        enemy.TakeDamage(4f);
        Assert.True(enemy.hpCanv.activeSelf);
        Assert.Equal(6f, enemy.healthBar.slider.value);
        Assert.True(enemy.ani.GetBool("Hit"));
        // The dazeTime of 0.5 must still hold the chase off at frame 24 and release it by frame
        // 28.
        Play(24);
        Assert.True(enemy.faceRight);
        Assert.False(enemy.ani.GetBool("Chase"));
        Play(4);
        Assert.True(enemy.ani.GetBool("Chase"));
        enemy.TakeDamage(6f);
        Play(1);
        // The remaining 6 hp are taken, and after one frame the enemy compares equal to null.
        Assert.True(enemy == null);
    }

    [Fact]
    public void HPBarFillsSetsTurnsAndMoves()
    {
        HPBar bar = Game.enemies[0].healthBar;
        bar.SetMaxHealth(20f);
        Assert.Equal(20f, bar.slider.value);
        bar.SetHealth(5f);
        Assert.Equal(5f, bar.slider.value);
        bar.SetLocalScale(new Vector3(-1f, 1f, 1f));
        Assert.Equal(-bar.initLocal.x, bar.transform.localScale.x);
        bar.SetPosition(new Vector3(3f, 4f, 0f));
        Assert.Equal(4f, bar.hpbar.position.y, 4);
    }

    [Fact]
    public void SwordsHuntDownEveryEnemyThenFloat()
    {
        Play(1, KeyCode.X);
        Play(600);
        Assert.All(Game.enemies, e => Assert.True(e == null));
        Assert.True(Swords().All(s => s.burstPS.isPlaying));
        Vector3[] at = Swords().Select(s => s.transform.position).ToArray();
        Play(10);
        Assert.All(Swords(), (s, i) => Assert.True(Vector2.Distance(s.transform.position, at[i]) < 0.1f));
    }

    [Fact]
    public void SwordHitsOnceAPassAndLeavesEnemiesBeyondTwentyUnits()
    {
        Enemy enemy = Game.enemies[0];
        // One sword only. The second enemy is moved 60 units off, beyond the sword's aggroRange of
        // 20.
        Player.swordSpawns = 1;
        MoveTo(Game.enemies[1], 60f, -2.25f);
        Play(1, KeyCode.X);
        // Waits up to 300 frames for the first hit, which drops hp from 10 to 6 with shootDamage
        // 4. The ten frames after that check for no second hit in the same pass.
        for (int i = 0; i < 300 && enemy.hp == 10f; i++)
        {
            Play(1);
        }
        Play(10);
        Assert.Equal(6f, enemy.hp);
        Play(600);
        Assert.True(enemy == null);
        Assert.Equal(10f, Game.enemies[1].hp);
    }

    [Fact]
    public void RecalledSwordSpinsBesideThePlayerHittingUpToMaxSpinAttack()
    {
        FlyingSword sword = RecallThenBringEnemyAfter(0);
        Play(40);
        Assert.Equal(Player.transform.position.x + 4f, sword.transform.position.x, 2);
        Assert.True(sword.spinPS.isPlaying);
        Play(40);
        // maxSpinAttack 3 × spinDamage 1 leaves 7 hp.
        Assert.Equal(10f - sword.maxSpinAttack * sword.spinDamage, Game.enemies[0].hp);
        // With the enemy brought in 45 frames after the recall, the test expects only two spin
        // hits, leaving 8 hp.
        sword = RecallThenBringEnemyAfter(45);
        Play(40);
        Assert.Equal(10f - 2 * sword.spinDamage, Game.enemies[0].hp);
    }

    // In a new scene, one sword is recalled while the enemies are far; after that many frames the first comes beside the player.
    private static FlyingSword RecallThenBringEnemyAfter(int frames)
    {
        Game.Load();
        Play(1);
        Player.swordSpawns = 1;
        // Both enemies are placed beyond the sword's aggroRange of 20 from the player at x 0.
        MoveTo(Game.enemies[0], 40f, -2.25f);
        MoveTo(Game.enemies[1], 60f, -2.25f);
        Play(1, KeyCode.X);
        Play(30);
        Play(1, KeyCode.C);
        Play(frames);
        MoveTo(Game.enemies[0], 4f, -2.25f);
        // Single also asserts that exactly one sword exists.
        return Swords().Single();
    }
}
