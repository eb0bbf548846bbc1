/*
 * Builds level 0 in code and registers that builder with Engine. Build makes the ship with its
 * motor, splashes and beat observer, a camera that follows it, and a sea volume. It then adds two
 * level controllers, each with its own mothership template, a HUD canvas with a name panel and a
 * score cell template, and a spinner. Each template goes to Engine.Prefab only once it is fully
 * assembled, so its whole tree leaves the running scene. The static fields hold the parts made by
 * the latest build.
 */
using System.Linq;
using SynchronizerData;
using UnityEngine;
using UnityEngine.UI;

// Level 0, built from the game's components and wired as the scene wires them.
public static class Scene
{
    /// <summary>
    /// Build reads this field. When it is null, the UI keeps the highscoreUrl it already has, so
    /// set it before Load.
    /// </summary>
    public static string highscoreUrl;
    public static GameObject ship;
    public static UI ui;
    public static LevelController[] levels;
    public static ProtoWater water;
    public static SimpleMove spinner;

    /// <summary>
    /// Engine.Load first removes every scene object and clears pending invokes and coroutines, then
    /// runs Build. A later Application.LoadLevel(0) reruns Build the same way at the end of a step.
    /// </summary>
    public static void Load()
    {
        Engine.levels[0] = Build;
        Engine.Load(0);
    }

    /// <summary>
    /// The parent is set before the local position. SetParent keeps the world position, so the
    /// offset must be applied after parenting to count relative to the parent.
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>
    /// Makes four children at (-x,-z), (-x,+z), (+x,-z) and (+x,+z). For the ship, x = 1 and z = 2
    /// put them at the corners of its 2 by 4 collider footprint.
    /// </summary>
    static Transform[] HoverPoints(GameObject parent, float x, float z) =>
        new[] { -1, 1 }.SelectMany(i => new[] { -1, 1 }.Select(k => Child(parent, "HoverPoint", new Vector3(i * x, 0, k * z)).transform)).ToArray();

    static Text Label(GameObject parent, string name) => Child(parent, name).AddComponent<Text>();

    static void Build()
    {
        var sync = new GameObject("BeatSynchronizer").AddComponent<BeatSynchronizer>();
        sync.bpm = 128;

        ship = new GameObject("Ship");
        ship.transform.position = new Vector3(0, 3.37f, 0);
        var body = ship.AddComponent<Rigidbody>();
        body.drag = 0.5f;
        body.angularDrag = 3;
        ship.AddComponent<BoxCollider>().size = new Vector3(2, 1, 4);
        var model = Child(ship, "Model");
        var splashes = new[] { Child(ship, "Splash", new Vector3(-1, -1, -1)), Child(ship, "Splash", new Vector3(1, -1, -1)) };
        var motor = ship.AddComponent<HoverMotor>();
        motor.shipModel = model;
        motor.hoverPoints = HoverPoints(ship, 1, 2);
        motor.splashes = splashes;
        motor.splashParticles = splashes.Select(s => s.AddComponent<ParticleSystem>()).ToArray();
        motor.boostTrailRenderer = Child(ship, "Trail", new Vector3(0, 0, -2)).AddComponent<TrailRenderer>();
        ship.AddComponent<BeatObserver>().synchronizer = sync;
        ship.AddComponent<Player>();

        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        var follow = camera.gameObject.AddComponent<SmoothFollow2>();
        follow.target = ship.transform;

        var sea = new GameObject("Water");
        sea.transform.position = new Vector3(-200, 0, -200);
        sea.AddComponent<MeshFilter>();
        var waterCollider = sea.AddComponent<BoxCollider>();
        // A trigger is skipped by the physics overlap sweep, so it never sends OnCollisionEnter,
        // but Physics.Raycast still hits it.
        waterCollider.isTrigger = true;
        // The object sits at (-200, 0, -200), so this local center puts the box's world center at
        // (0, -0.5, 0). A size of 400 then spans -200 to 200 on x and z, and -1 to 0 on y.
        waterCollider.center = new Vector3(200, -0.5f, 200);
        waterCollider.size = new Vector3(400, 1, 400);
        water = sea.AddComponent<ProtoWater>();
        water.size = 400;
        water.numQuads = 20;
        water.centerOn = ship.transform;

        levels = new LevelController[2];
        for (int i = 0; i < 2; i++)
        {
            var prefab = new GameObject("Mothership");
            var prefabBody = prefab.AddComponent<Rigidbody>();
            prefabBody.drag = 1;
            prefabBody.angularDrag = 3;
            prefab.AddComponent<BoxCollider>().size = new Vector3(30, 8, 60);
            var hull = Child(prefab, "Hull");
            hull.transform.localScale = new Vector3(30, 30, 30);
            var hover = prefab.AddComponent<HoverMotorMotherShip>();
            hover.hoverPoints = HoverPoints(prefab, 10, 20);
            prefab.AddComponent<Mothership>().r = hull.AddComponent<MeshRenderer>();
            // Prefab is called after the hull and hover points exist, because it only pulls out
            // the children present at the call. Each pass of the loop makes its own template.
            Engine.Prefab(prefab);

            var level = new GameObject("LevelController" + i).AddComponent<LevelController>();
            level.levelManager = i;
            level.player = body;
            level.camera = camera;
            level.spawn = Sphere("Spawn", 800);
            level.despawn = Sphere("Despawn", 1000);
            level.obstacleContainer = new GameObject("Obstacles");
            level.bigBoxPrefab = prefab;
            levels[i] = level;
        }

        var canvas = new GameObject("Canvas");
        ui = canvas.AddComponent<UI>();
        ui.measureTarget = ship;
        ui.text = Label(canvas, "HUD");
        ui.gameover = Label(canvas, "GameOver");
        ui.panel = Child(canvas, "NamePanel");
        ui.inputfield = ui.panel.AddComponent<InputField>();
        ui.inputText = ui.inputfield.textComponent = Label(ui.panel, "Name");
        // The lambda drops the new value and calls NameChange without it.
        ui.inputfield.onValueChanged = name => ui.NameChange();
        ui.scorePanel = Child(canvas, "ScorePanel");
        ui.cellList = Child(ui.scorePanel, "Cells");
        ui.cellObject = new GameObject("ScoreCell");
        var cell = ui.cellObject.AddComponent<ScoreCell>();
        cell.name = Label(ui.cellObject, "Name");
        cell.score = Label(ui.cellObject, "Score");
        Engine.Prefab(ui.cellObject);
        if (highscoreUrl != null) ui.highscoreUrl = highscoreUrl;

        spinner = new GameObject("SimpleMove").AddComponent<SimpleMove>();
        spinner.rotation = Vector3.up;
        spinner.move = 0.1f;
    }

    static SphereCollider Sphere(string name, float radius)
    {
        var sphere = new GameObject(name).AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        sphere.radius = radius;
        sphere.gameObject.AddComponent<FollowTarget>();
        return sphere;
    }
}
