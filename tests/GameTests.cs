/*
 * Drives freshly loaded scenes through the same input lines and screen text the headless player
 * uses, then checks ship motion, motherships, beats, water, camera and the highscore flow. Scene
 * and Engine are static and shared, so the constructor reloads the scene before every test and
 * parallel runs are switched off.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using SynchronizerData;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays level 0 as the start builds it, through the start's own input lines.
public class GameTests
{
    public GameTests() => Load(null);

    static void Load(string url)
    {
        Scene.highscoreUrl = url;
        Scene.Load();
    }

    static Transform Ship => Scene.ship.transform;
    static Rigidbody Body => Scene.ship.GetComponent<Rigidbody>();
    static HoverMotor Motor => Scene.ship.GetComponent<HoverMotor>();
    /// <summary>
    /// Reads the i-th decimal number in the HUD. With the text
    /// "TRAVELED:\t0.00km\nREMAINING:\t106.00s", Hud(0) is 0.00 traveled and Hud(1) is 106.00
    /// remaining.
    /// </summary>
    static float Hud(int i) => float.Parse(Regex.Matches(Scene.ui.text.text, @"\d+\.\d+")[i].Value);
    /// <summary>
    /// Keeps only screen lines that begin with a number and a dot, which are the rows of the
    /// highscore table.
    /// </summary>
    static string[] Cells() => Play.Screen().Split('\n').Where(l => Regex.IsMatch(l, @"^\d+\. ")).ToArray();

    static void NoMotherships()
    {
        Play.Line("wait");
        // Runs one frame first, then deactivates every level's obstacle container so no mothership
        // can end the run.
        foreach (var level in Scene.levels) level.obstacleContainer.SetActive(false);
    }

    static void Crash()
    {
        Play.Line("wait");
        // Moves level 0's first mothership onto the ship, then gives contact two frames to
        // register.
        Scene.levels[0].obstacles[0].transform.position = Ship.position;
        Play.Line("wait 2");
    }

    [Fact]
    public void ShipHoversThrustsTurnsRollsAndBoosts()
    {
        NoMotherships();
        Play.Line("W 100");
        Vector3 p = Ship.position;
        float traveled = Hud(0), remaining = Hud(1), speed = Body.velocity.magnitude;
        // After 100 frames of thrust the ship hovers between 3 and 3.5 high and has moved more
        // than 50 forward, with no sideways drift in its own frame.
        Assert.True(p.y > 3 && p.y < 3.5f && p.z > 50);
        Assert.Equal(0, Ship.InverseTransformDirection(Body.velocity).x, 2);
        Assert.All(Motor.splashes, s => Assert.Equal(0, s.transform.position.y, 3));
        Play.Line("W D 50");
        Assert.True(Ship.position.x > p.x + 5);
        Play.Line("Space W 50");
        // Holding Space both raises speed and widens the boost trail to 0.5.
        Assert.True(Body.velocity.magnitude > speed && Motor.boostTrailRenderer.startWidth == 0.5f);
        Play.Line("E 20");
        Assert.InRange(Motor.shipModel.transform.localRotation.eulerAngles.z, 45, 90);
        Assert.True(Hud(0) > traveled && Hud(1) < remaining);
    }

    [Fact]
    public void UpsideDownShipFlipsBack()
    {
        Ship.rotation = Quaternion.Euler(0, 0, 180);
        Play.Line("wait 50");
        Assert.True(Ship.up.y < 0);
        Play.Line("wait 250");
        Assert.True(Ship.up.y > 0.9f);
    }

    [Fact]
    public void TouchingAMothershipEndsTheRunAndTheControls()
    {
        Crash();
        Assert.Matches(@"^GAME OVER\nSCORE: \d+\.\d\dkm\nPRESS 'H' TO RESTART$", Scene.ui.gameover.text);
        float yaw = Ship.eulerAngles.y;
        Play.Line("W D Space 50");
        // Once the run has ended, steering and boosting are ignored: the yaw stays the same and
        // the trail stays at zero width.
        Assert.Equal(yaw, Ship.eulerAngles.y, 1);
        Assert.Equal(0, Motor.boostTrailRenderer.startWidth);
        Assert.StartsWith("DON'T PANIC", Scene.ui.text.text);
        Assert.True(Scene.ui.panel.activeSelf);
    }

    [Fact]
    public void AfterTheSongTheRunEndsWithThanks()
    {
        NoMotherships();
        Play.Line("W 5290");
        // After 5290 frames the song has not ended yet; the next 20 frames bring the thanks
        // message at full alpha and the name panel.
        Assert.False(Scene.ui.panel.activeSelf);
        Play.Line("W 20");
        Assert.StartsWith("THANKS FOR PLAYING\nSCORE: ", Scene.ui.gameover.text);
        Assert.True(Scene.ui.gameover.alpha == 1 && Scene.ui.panel.activeSelf);
    }

    [Fact]
    public void LevelManagersSpawnByPhaseAndDespawnOutsideTheSphere()
    {
        Play.Line("W 5");
        var first = Scene.levels[0];
        Transform camera = Camera.main.transform;
        Assert.True(first.obstacles.Count == 150 && Scene.levels[1].obstacles.Count == 0);
        Assert.Equal(Ship.position, first.spawn.transform.position);
        // An obstacle is active only if it lies within 65 degrees of the camera's forward or
        // closer than 300 units.
        Assert.All(first.obstacles, o => Assert.Equal(o.activeSelf, Vector3.Angle(o.transform.position - camera.position, camera.forward) <= 65 || (o.transform.position - camera.position).magnitude < 300));
        Play.Line("wait 300");
        Assert.Equal(250, first.obstacles.Count);
        var gone = first.obstacles[0];
        gone.transform.position = Ship.position + Vector3.right * 1100;
        Play.Line("wait");
        // An obstacle moved 1100 units away is dropped and replaced, so the count stays at 250.
        Assert.True(!first.obstacles.Contains(gone) && first.obstacles.Count == 250);
        Play.Line("wait 1175");
        Assert.Equal(100, Scene.levels[1].obstacles.Count);
    }

    [Fact]
    public void MothershipsFadeInDriveAndShakeOnTheBeatAfterTheFirstDrop()
    {
        Play.Line("wait 2");
        var mothership = Scene.levels[0].obstacles.First(o => o.activeSelf).GetComponent<Mothership>();
        Material material = mothership.r.material;
        // A freshly spawned mothership's red and blue match near 1, and its slice amount starts
        // near 1 and falls near 0 by 240 frames.
        Assert.True(material.color.r == material.color.b && material.color.r >= 0.9f && material.color.r <= 1.1f);
        Assert.InRange(material.GetFloat("_SliceAmount"), 0.95f, 1);
        Play.Line("wait 240");
        Assert.InRange(material.GetFloat("_SliceAmount"), 0, 0.05f);
        Assert.True(mothership.transform.InverseTransformDirection(mothership.GetComponent<Rigidbody>().velocity).z > 10);
        Play.Line("wait 600");
        // Until this point no child model is shaken and every scale is still 30; within the next
        // 100 frames at least one shakes.
        Assert.All(Scene.levels[0].obstacles, o => Assert.Equal(30, o.transform.GetChild(0).localScale.x));
        Play.Line("wait 100");
        Assert.Contains(Scene.levels[0].obstacles, o => o.transform.GetChild(0).localScale.x != 30);
    }

    [Fact]
    public void ObserverMarksOnBeatsAndOffBeats()
    {
        var observer = Scene.ship.GetComponent<BeatObserver>();
        int on = 0, off = 0;
        for (int i = 0; i < 200; i++)
        {
            Play.Line("wait");
            on += (observer.beatMask & BeatType.OnBeat) != 0 ? 1 : 0;
            off += (observer.beatMask & BeatType.OffBeat) != 0 ? 1 : 0;
        }
        Assert.True(on == 8 && off == 8); // 4 s at 128 bpm
    }

    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Besides finding a free port, this reloads the scene pointed at that port, where nothing
        // listens until a test starts the server.
        Load($"http://127.0.0.1:{port}/handcleaner");
        return port;
    }

    [Fact]
    public void PostedNamesShowTheServersTableBestFirst()
    {
        var server = HighscoreServer.Start(FreePort());
        Play.Line("W 50");
        Crash();
        Play.Line("post");
        // Posting before a name is typed adds no row to the table.
        Assert.Empty(Cells());
        Play.Line("type ALICE");
        Play.Line("post");
        Play.Line("post");
        // Two posts of the same name leave a single row, because the server keeps one best score
        // per name.
        Assert.Matches(@"^1\. ALICE 0\.\d\dkm$", Cells().Single());
        Play.Line("H");
        Play.Line("W 100");
        Crash();
        Play.Line("type BOB");
        Play.Line("post");
        // The longer second run puts BOB above ALICE; the score column is cut off before
        // comparing.
        Assert.Equal(new[] { "1. BOB", "2. ALICE" }, Cells().Select(c => c.Substring(0, c.LastIndexOf(' '))));
        server.Stop();
    }

    [Fact]
    public void AFailedPostIsRetriedEveryTwoSeconds()
    {
        int port = FreePort();
        var log = new StringWriter();
        // Redirects standard error so the failed download attempts can be counted.
        Console.SetError(log);
        Crash();
        Play.Line("type CAROL");
        Play.Line("post");
        Play.Line("wait 250");
        Assert.Equal(3, Regex.Matches(log.ToString(), "Error downloading").Count);
        var server = HighscoreServer.Start(port);
        Play.Line("wait 60");
        // Once the server is up, a later retry gets through without another post.
        Assert.StartsWith("1. CAROL ", Cells().Single());
        server.Stop();
    }

    [Fact]
    public void HReloadsUnlessTheNameFieldHasFocusAndEscapeQuits()
    {
        Play.Line("W 50");
        var ship = Ship;
        Play.Line("type DAVE");
        Play.Line("H");
        Assert.Same(ship, Ship);
        // Typing set the focus, and only posting clears it, so the focus is dropped by hand here
        // to let H reload.
        Scene.ui.inputfield.isFocused = false;
        Play.Line("wait");
        Play.Line("H");
        Play.Line("wait");
        // After the reload the ship is a new object back near the start, with 150 obstacles and a
        // reset HUD.
        Assert.True(ship != Ship && Ship.position.z < 1 && Scene.levels[0].obstacles.Count == 150);
        Assert.Equal("TRAVELED:\t0.00km\nREMAINING:\t106.00s", Scene.ui.text.text);
        Play.Line("Escape");
        Assert.True(Engine.quit);
        // Line stops stepping while the quit flag is set, so it is cleared to keep later tests
        // running.
        Engine.quit = false;
    }

    [Fact]
    public void WaterWavesAndShiftsUnderTheShipCarryingItsWaves()
    {
        var water = Scene.water;
        Play.Line("wait");
        float[] offsets = (float[])water.timeOffsets.Clone(), heights = water.vertices.Select(v => v.y).ToArray();
        Play.Line("wait");
        Assert.NotEqual(heights, water.vertices.Select(v => v.y));
        Play.Line("W 30");
        // Rows are 21 vertices wide: after the shift, row z of the offsets holds what row z+1 held
        // before, so the waves move with the water.
        Assert.Equal(-180, water.transform.position.z, 3);
        for (int z = 0; z < 20; z++)
            for (int x = 0; x <= 20; x++) Assert.Equal(offsets[x + (z + 1) * 21], water.timeOffsets[x + z * 21]);
    }

    [Fact]
    public void CameraFollowsTheShipInBothModesAndWidensAtSpeed()
    {
        NoMotherships();
        Play.Line("W D 100");
        Transform camera = Camera.main.transform;
        Vector3 offset = Ship.InverseTransformDirection(camera.position - Ship.position);
        // At normal speed the camera sits behind and above the ship with a field of view of 60,
        // widening above 65 after a long boost.
        Assert.True(offset.z < -2 && offset.y > 2 && Camera.main.fieldOfView == 60);
        Assert.InRange(camera.InverseTransformDirection(Ship.position - camera.position).x, -1.5f, 1.5f);
        Play.Line("Space W 300");
        Assert.True(Camera.main.fieldOfView > 65);
        Scene.Load();
        Camera.main.GetComponent<SmoothFollow2>().orthographic = true;
        offset = Ship.position - Camera.main.transform.position;
        Play.Line("W A 100");
        // In orthographic mode the camera keeps its world offset from the ship to within 3 units
        // while the ship turns.
        Assert.True((Ship.position - Camera.main.transform.position - offset).magnitude < 3);
    }

    [Fact]
    public void SimpleMoveTurnsAndMovesItself()
    {
        Play.Line("wait 10");
        // After 10 frames the spinner has turned 10 degrees and sits 1 unit from the origin.
        Assert.Equal(10, Scene.spinner.transform.eulerAngles.y, 2);
        Assert.Equal(1, Scene.spinner.transform.position.magnitude, 2);
    }
}
