// The host program: does Unity's part for the game's scripts. It builds the scene "Main" as the Unity scene
// holds it and plays it with keys from its command line, one step `KEYS:FRAMES` an argument.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Parses each command-line argument into a step of held keys and a frame count, then requests the
/// scene and runs every step's frames through PlayerLoop.RunFrame, printing one state line after
/// each step. Load only sets layer names, the random seed and the scene registration, and BuildMain
/// does the building once the scene loads. BuildMain wires every component and tuning value by hand
/// and stores the player, the camera controller and the enemies in static fields. Describe and the
/// tests read those fields, and each rebuild of the scene reassigns them.
/// </summary>
public static class Game
{
    /// <summary>
    /// These three are reassigned by every BuildMain run, so after a reload they point at the new
    /// scene's objects and not the old ones.
    /// </summary>
    public static PlayerController player;
    public static CameraController cameraController;
    /// <summary>
    /// Two enemies in fixed order, at x 8 then x 15. Describe checks each entry against null to
    /// report a destroyed one.
    /// </summary>
    public static Enemy[] enemies;

    public static int Main(string[] args)
    {
        var steps = new List<(KeyCode[] keys, int frames)>();
        foreach (string arg in args)
        {
            // An argument needs exactly one colon, so "RightArrow" or "A:B:3" fails the check
            // below.
            string[] parts = arg.Split(':');
            var keys = new List<KeyCode>();
            int frames = 0;
            // The count must be a positive integer. "RightArrow+Z:30" gives keys RightArrow and Z
            // held for 30 frames, and "-:10" gives ten frames with no key.
            bool read = parts.Length == 2 && int.TryParse(parts[1], out frames) && frames > 0;
            foreach (string name in read && parts[0] != "-" ? parts[0].Split('+') : new string[0])
            {
                // The &= keeps read false once any name fails. IsDefined also rejects numeric
                // strings such as "999", which Enum.TryParse accepts as undefined values.
                read &= Enum.TryParse(name, out KeyCode key) && Enum.IsDefined(key);
                keys.Add(key);
            }
            if (!read)
            {
                // Exit code 2 is returned before Load, so a bad argument anywhere runs no frame at
                // all.
                Console.WriteLine("usage: Example KEYS:FRAMES ...  (KEYS: '-' or KeyCode names joined by '+': " + string.Join(", ", Enum.GetNames<KeyCode>()) + ")");
                return 2;
            }
            steps.Add((keys.ToArray(), frames));
        }
        // Load only requests the scene, so the first RunFrame of the first step is the one that
        // builds it.
        Load();
        int frame = 0;
        foreach ((KeyCode[] keys, int frames) in steps)
        {
            // frame is never reset, so the printed number is the total of frames run across all
            // steps so far.
            for (int i = 0; i < frames; i++, frame++)
            {
                PlayerLoop.RunFrame(keys);
            }
            Console.WriteLine("frame " + frame + ": " + Describe());
        }
        return 0;
    }

    // Registers the scene and asks for it: it is built at the start of the next frame.
    public static void Load()
    {
        UnityEngine.Random.InitState(1);
        // The names must be set before BuildMain, because Make and the sword's layer mask look
        // them up by name.
        LayerMask.layers[0] = "Default";
        LayerMask.layers[8] = "Player";
        LayerMask.layers[9] = "Enemy";
        SceneManager.Register("Main", BuildMain);
        SceneManager.LoadScene("Main");
    }

    private static void BuildMain()
    {
        // The ground spans x from -30 to 70, and its top edge is at y -3 (centre -4 plus half of
        // height 2).
        Block("Ground", "Ground", 20f, -4f, 100f, 2f);
        // The platform spans x from -6.5 to -5.5 with its top at -2. TouchingAPlatformStopsRunning
        // expects the player to halt right of x -6.
        Block("Platform", "Platform", -6f, -2.5f, 1f, 1f);

        // This sword is a template that is never placed as a live sword. The player reaches it
        // through player.sword, and the tests count no FlyingSword before X is pressed.
        GameObject sword = new GameObject("Flying Sword") { isPrefab = true };
        FlyingSword flyingSword = sword.AddComponent<FlyingSword>();
        flyingSword.rb = sword.AddComponent<Rigidbody2D>();
        flyingSword.rb.gravityScale = 0f;
        sword.AddComponent<SpriteRenderer>();
        flyingSword.tr = sword.AddComponent<TrailRenderer>();
        flyingSword.burstPS = sword.AddComponent<ParticleSystem>();
        flyingSword.spinPS = sword.AddComponent<ParticleSystem>();
        // Layer 9 is named "Enemy" in Load, so the mask is 1 << 9 = 512.
        flyingSword.enemyLayer = 1 << LayerMask.NameToLayer("Enemy");
        flyingSword.shootDamage = 4f;
        flyingSword.spinDamage = 1f;
        flyingSword.swordSpeed = 20f;
        flyingSword.floatSpeed = 2f;
        flyingSword.amplitude = 0.005f;
        flyingSword.aggroRange = 20f;
        flyingSword.shootAttackRange = 1f;
        flyingSword.spinAttackRange = 2f;
        flyingSword.maxSpinAttack = 3f;
        flyingSword.turnSpeed = 2f;
        flyingSword.spinTime = 1f;
        // The route gets four points at its origin, except Point 1, which sits 2 units above it.
        flyingSword.route = Child(sword, "Route", 0f, 0f).transform;
        for (int i = 0; i < 4; i++)
        {
            Child(flyingSword.route.gameObject, "Point " + i, 0f, i == 1 ? 2f : 0f);
        }

        GameObject playerObject = Make("Player", "Player", "Player", 0f, -1.9f);
        // With scale 7, the box's bottom edge is at -1.9 + 7 × (-0.0322 − 0.2461/2), about -2.99,
        // just above the ground's top at -3.
        playerObject.transform.localScale = new Vector3(7f, 7f, 1f);
        player = playerObject.AddComponent<PlayerController>();
        playerObject.AddComponent<Grounded>();
        player.rb = playerObject.AddComponent<Rigidbody2D>();
        player.bc = playerObject.AddComponent<BoxCollider2D>();
        player.bc.size = new Vector2(0.129f, 0.2461f);
        player.bc.offset = new Vector2(-0.01029f, -0.0322f);
        playerObject.AddComponent<SpriteRenderer>();
        player.ani = playerObject.AddComponent<Animator>();
        player.sword = sword.transform;
        player.speed = 5f;
        player.crouchSpeed = 2f;
        player.jumpSpeed = 8f;
        player.swordJumpSpeed = 4f;
        player.fallSpeed = 10f;
        player.hp = 30f;
        player.swordSpawns = 3;

        GameObject cameraObject = Make("Main Camera", "MainCamera", "Default", 0f, 0f);
        // z -10 places the camera in front of the z-0 scene. CameraFollowsThePlayerOnThePixelGrid
        // expects z to stay -10.
        cameraObject.transform.localPosition = new Vector3(0f, 0f, -10f);
        cameraController = cameraObject.AddComponent<CameraController>();
        cameraController.cam = cameraObject.AddComponent<Camera>();
        cameraController.camAnim = cameraObject.AddComponent<Animator>();
        cameraController.offsetY = 2f;

        enemies = new[] { MakeEnemy(8f), MakeEnemy(15f) };
    }

    /// <summary>
    /// At y -2.25, the 1.5-tall box's bottom is at -3.0, level with the ground's top.
    /// </summary>
    private static Enemy MakeEnemy(float x)
    {
        GameObject enemyObject = Make("Enemy", "Enemy", "Enemy", x, -2.25f);
        Enemy enemy = enemyObject.AddComponent<Enemy>();
        enemy.rb = enemyObject.AddComponent<Rigidbody2D>();
        enemyObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1.5f);
        enemy.ani = enemyObject.AddComponent<Animator>();
        enemy.castPoint = Child(enemyObject, "Cast Point", 0.6f, 0.25f).transform;
        enemy.hpCanv = Child(enemyObject, "HP Canvas", 0f, 1.2f);
        enemy.healthBar = enemy.hpCanv.AddComponent<HPBar>();
        enemy.healthBar.hpbar = enemy.hpCanv.transform;
        enemy.healthBar.slider = enemy.hpCanv.AddComponent<Slider>();
        // initLocal is the bar's base scale. The tests expect SetLocalScale(-1, 1, 1) to give a
        // local x of -initLocal.x.
        enemy.healthBar.initLocal = new Vector3(0.01f, 0.01f, 1f);
        enemy.hpCanv.transform.localScale = enemy.healthBar.initLocal;
        enemy.speed = 2f;
        enemy.aggroRange = 5f;
        enemy.stopRange = 1.5f;
        enemy.hp = 10f;
        enemy.dazeTime = 0.5f;
        return enemy;
    }

    /// <summary>
    /// The layer is looked up by name, so Load must have set the names first, or the lookup misses.
    /// </summary>
    private static GameObject Make(string name, string tag, string layer, float x, float y)
    {
        GameObject obj = new GameObject(name) { tag = tag, layer = LayerMask.NameToLayer(layer) };
        obj.transform.position = new Vector3(x, y, 0f);
        return obj;
    }

    /// <summary>
    /// A box collider on the Default layer with no Rigidbody2D, used as static level geometry.
    /// </summary>
    private static void Block(string name, string tag, float x, float y, float width, float height) =>
        Make(name, tag, "Default", x, y).AddComponent<BoxCollider2D>().size = new Vector2(width, height);

    private static GameObject Child(GameObject parent, string name, float x, float y)
    {
        GameObject child = new GameObject(name);
        // The parent is set before localPosition, so x and y are offsets from the parent.
        child.transform.SetParent(parent.transform);
        child.transform.localPosition = new Vector3(x, y, 0f);
        return child;
    }

    private static string Describe()
    {
        string text = "player " + At(player.transform.position) + " hp " + player.hp + " grounded " + player.isGrounded + " crouch " + player.crouch
            + " faceRight " + player.faceRight + " alpha " + Number(player.GetComponent<SpriteRenderer>().color.a)
            + Anim(player.ani);
        foreach (Enemy enemy in enemies)
        {
            text += enemy == null ? " | enemy destroyed" : " | enemy " + At(enemy.transform.position) + " hp " + enemy.hp
                + Anim(enemy.ani) + " bar " + Number(enemy.healthBar.slider.value) + (enemy.hpCanv.activeSelf ? " shown" : " hidden");
        }
        // The swords are found again on every call, so summoned and destroyed swords are counted
        // as they are now.
        FlyingSword[] swords = UnityEngine.Object.FindObjectsOfType<FlyingSword>();
        text += " | swords " + swords.Length + string.Concat(swords.Select(s => " " + At(s.transform.position) + " alpha " + Number(s.GetComponent<SpriteRenderer>().color.a)));
        return text + " | camera " + At(cameraController.transform.position) + " shake " + cameraController.camAnim.GetBool("Shake");
    }

    /// <summary>
    /// Lists the parameters whose stored value is nonzero, in the dictionary's order, so unset or
    /// zeroed ones are left out.
    /// </summary>
    private static string Anim(Animator ani) => " anim [" + string.Join(" ", ani.parameters.Where(p => p.Value != 0f).Select(p => p.Key)) + "]";
    private static string At(Vector3 v) => "(" + Number(v.x) + ", " + Number(v.y) + ")";
    /// <summary>
    /// Gives at most two decimals with trailing zeros dropped and a '.' separator whatever the
    /// culture: 1.2345 prints "1.23" and 2 prints "2".
    /// </summary>
    private static string Number(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);
}
