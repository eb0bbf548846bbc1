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

    static GameObject Ship => Scene.ship;
    static Rigidbody Body => Ship.GetComponent<Rigidbody>();
    static HoverMotor Motor => Ship.GetComponent<HoverMotor>();
    static float Hud(int i) => float.Parse(Regex.Matches(Scene.ui.text.text, @"\d+\.\d+")[i].Value);
    static void NoMotherships()
    {
        Play.Line("wait");
        foreach (var level in Scene.levels) level.obstacleContainer.SetActive(false);
    }

    static string[] Cells() => Play.Screen().Split('\n').Where(l => Regex.IsMatch(l, @"^\d+\. ")).ToArray();

    [Fact]
    public void ShipHoversThrustsTurnsRollsAndBoosts()
    {
        NoMotherships();
        Play.Line("W 100");
        Vector3 p = Ship.transform.position;
        float traveled = Hud(0), remaining = Hud(1);
        Assert.InRange(p.y, 3f, 3.5f);
        Assert.True(p.z > 50);
        Assert.Equal(0, Ship.transform.InverseTransformDirection(Body.velocity).x, 2);
        Assert.All(Motor.splashes, s => Assert.Equal(0, s.transform.position.y, 3));
        Play.Line("W D 50");
        Assert.True(Ship.transform.position.x > p.x + 5);
        float speed = Body.velocity.magnitude;
        Play.Line("Space W 50");
        Assert.True(Body.velocity.magnitude > speed);
        Assert.Equal(0.5f, Motor.boostTrailRenderer.startWidth);
        Play.Line("E 20");
        Assert.InRange(Motor.shipModel.transform.localRotation.eulerAngles.z, 45, 90);
        Assert.True(Hud(0) > traveled && Hud(1) < remaining);
    }

    [Fact]
    public void UpsideDownShipFlipsBack()
    {
        Ship.transform.rotation = Quaternion.Euler(0, 0, 180);
        Play.Line("wait 50");
        Assert.True(Ship.transform.up.y < 0);
        Play.Line("wait 250");
        Assert.True(Ship.transform.up.y > 0.9f);
    }

    [Fact]
    public void TouchingAMothershipEndsTheRunAndTheControls()
    {
        Play.Line("wait");
        Scene.levels[0].obstacles[0].transform.position = Ship.transform.position + Vector3.forward * 20;
        Play.Line("wait 2");
        Assert.Matches(@"^GAME OVER\nSCORE: \d+\.\d\dkm\nPRESS 'H' TO RESTART$", Scene.ui.gameover.text);
        Quaternion rotation = Ship.transform.rotation;
        Play.Line("W D Q Space 50");
        Assert.Equal(rotation.eulerAngles.y, Ship.transform.rotation.eulerAngles.y, 1);
        Assert.Equal(0, Motor.boostTrailRenderer.startWidth);
        Assert.StartsWith("DON'T PANIC", Scene.ui.text.text);
        Assert.True(Scene.ui.panel.activeSelf);
    }

    [Fact]
    public void AfterTheSongTheRunEndsWithThanks()
    {
        NoMotherships();
        Play.Line("W 5290");
        Assert.StartsWith("TRAVELED:", Scene.ui.text.text);
        Assert.False(Scene.ui.panel.activeSelf);
        Play.Line("W 20");
        Assert.StartsWith("THANKS FOR PLAYING\nSCORE: ", Scene.ui.gameover.text);
        Assert.Equal(1, Scene.ui.gameover.alpha);
        Assert.True(Scene.ui.panel.activeSelf);
    }

    [Fact]
    public void LevelManagersSpawnByPhaseAndDespawnOutsideTheSphere()
    {
        Play.Line("W 5");
        var first = Scene.levels[0];
        Assert.Equal(150, first.obstacles.Count);
        Assert.Empty(Scene.levels[1].obstacles);
        Assert.Equal(Ship.transform.position, first.spawn.transform.position);
        Assert.All(first.obstacles, o => Assert.Equal(o.activeSelf, Vector3.Angle(o.transform.position - Camera.main.transform.position, Camera.main.transform.forward) <= 65 || (o.transform.position - Camera.main.transform.position).magnitude < 300));
        Assert.Contains(first.obstacles, o => !o.activeSelf);
        Play.Line("wait 300");
        Assert.Equal(250, first.obstacles.Count);
        var gone = first.obstacles[0];
        gone.transform.position = Ship.transform.position + Vector3.right * 1100;
        Play.Line("wait");
        Assert.DoesNotContain(gone, first.obstacles);
        Assert.Equal(250, first.obstacles.Count);
        Play.Line("wait 1175");
        Assert.Equal(100, Scene.levels[1].obstacles.Count);
    }

    [Fact]
    public void MothershipsFadeInDriveAndShakeOnTheBeatAfterTheFirstDrop()
    {
        Play.Line("wait 2");
        var mothership = Scene.levels[0].obstacles.First(o => o.activeSelf).GetComponent<Mothership>();
        Color tint = mothership.r.material.color;
        Assert.True(tint.r == tint.g && tint.g == tint.b && tint.r >= 0.9f && tint.r <= 1.1f);
        Assert.InRange(mothership.r.material.GetFloat("_SliceAmount"), 0.95f, 1);
        Play.Line("wait 240");
        Assert.InRange(mothership.r.material.GetFloat("_SliceAmount"), 0, 0.05f);
        Assert.True(mothership.transform.InverseTransformDirection(mothership.GetComponent<Rigidbody>().velocity).z > 10);
        Play.Line("wait 600");
        Assert.All(Scene.levels[0].obstacles, o => Assert.Equal(30, o.transform.GetChild(0).localScale.x));
        Play.Line("wait 100");
        Assert.True(Player.instance.shouldDo1);
        Assert.Contains(Scene.levels[0].obstacles, o => o.transform.GetChild(0).localScale.x != 30);
    }

    [Fact]
    public void ObserverMarksOnBeatsAndOffBeats()
    {
        var observer = Ship.GetComponent<BeatObserver>();
        int on = 0, off = 0;
        for (int i = 0; i < 200; i++)
        {
            Play.Line("wait");
            on += (observer.beatMask & BeatType.OnBeat) != 0 ? 1 : 0;
            off += (observer.beatMask & BeatType.OffBeat) != 0 ? 1 : 0;
        }
        Assert.Equal(8, on); // 4 s at 128 bpm
        Assert.Equal(8, off);
    }

    static (HttpListener, string) Server(bool start)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return (start ? HighscoreServer.Start(port) : null, port.ToString());
    }

    [Fact]
    public void PostedNamesShowTheServersTableBestFirst()
    {
        var (server, port) = Server(true);
        Load($"http://127.0.0.1:{port}/handcleaner");
        Play.Line("W 50");
        Play.Line("post");
        Assert.Empty(Cells());
        Play.Line("type ALICE");
        Play.Line("post");
        Assert.Matches(@"^1\. ALICE 0\.\d\dkm$", Cells().Single());
        Play.Line("W 100");
        Play.Line("type BOB");
        Play.Line("post");
        Assert.Equal(new[] { "1. BOB", "2. ALICE" }, Cells().Skip(1).Select(c => c.Split(' ')[0] + " " + c.Split(' ')[1]));
        server.Stop();
    }

    [Fact]
    public void AFailedPostIsRetriedEveryTwoSeconds()
    {
        var (_, port) = Server(false);
        Load($"http://127.0.0.1:{port}/handcleaner");
        var log = new StringWriter();
        Console.SetError(log);
        Play.Line("type CAROL");
        Play.Line("post");
        Play.Line("wait 250");
        Assert.Equal(3, Regex.Matches(log.ToString(), "Error downloading").Count);
        var server = HighscoreServer.Start(int.Parse(port));
        Play.Line("wait 60");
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
        Scene.ui.inputfield.isFocused = false;
        Play.Line("wait");
        Play.Line("H");
        Play.Line("wait");
        Assert.NotSame(ship, Ship);
        Assert.Equal(0, Ship.transform.position.z, 0);
        Assert.Equal("TRAVELED:\t0.00km\nREMAINING:\t106.00s", Scene.ui.text.text);
        Assert.Equal(150, Scene.levels[0].obstacles.Count);
        Play.Line("Escape");
        Assert.True(Engine.quit);
        Engine.quit = false;
    }

    [Fact]
    public void WaterShiftsUnderTheShipCarryingItsWaves()
    {
        var water = Scene.water;
        Play.Line("wait");
        float[] offsets = (float[])water.timeOffsets.Clone(), heights = water.vertices.Select(v => v.y).ToArray();
        Play.Line("W 30");
        Assert.Equal(-180, water.transform.position.z, 3);
        for (int z = 0; z < 20; z++)
            for (int x = 0; x <= 20; x++) Assert.Equal(offsets[x + (z + 1) * 21], water.timeOffsets[x + z * 21]);
        Assert.NotEqual(heights, water.vertices.Select(v => v.y));
    }

    [Fact]
    public void CameraFollowsTheShipInBothModesAndWidensAtSpeed()
    {
        NoMotherships();
        Play.Line("W D 100");
        Transform camera = Camera.main.transform;
        Vector3 offset = Ship.transform.InverseTransformDirection(camera.position - Ship.transform.position);
        Assert.True(offset.z < -5 && offset.y > 2);
        Assert.InRange(camera.InverseTransformDirection(Ship.transform.position - camera.position).x, -1.5f, 1.5f);
        Assert.Equal(60, Camera.main.fieldOfView);
        Play.Line("Space W 300");
        Assert.True(Camera.main.fieldOfView > 65);
        Scene.Load();
        Camera.main.GetComponent<SmoothFollow2>().orthographic = true;
        offset = Ship.transform.position - Camera.main.transform.position;
        Play.Line("W A 100");
        Assert.True((Ship.transform.position - Camera.main.transform.position - offset).magnitude < 3);
    }

    [Fact]
    public void SimpleMoveTurnsAndMovesItself()
    {
        Transform spinner = Scene.spinner.transform;
        Play.Line("wait 10");
        Assert.Equal(10, spinner.eulerAngles.y, 2);
        Assert.Equal(1, spinner.position.magnitude, 2);
    }
}
