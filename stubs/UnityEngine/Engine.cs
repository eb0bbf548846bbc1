// Stand-in for Unity's player loop, time, input and application (Unity does not run here).
// Engine is the host's side: it loads a registered level, holds keys and steps frames of 0.02 s.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine;

public static class Engine
{
    internal static readonly List<GameObject> scene = new List<GameObject>(), destroying = new List<GameObject>();
    internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
    internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
    public static readonly Dictionary<int, Action> levels = new Dictionary<int, Action>();
    internal static int pendingLevel = -1;
    public static bool quit;

    // takes a prefab out of the scene: only its clones run
    public static void Prefab(GameObject go)
    {
        foreach (var t in Tree(go.transform)) scene.Remove(t.gameObject);
    }

    public static void Load(int level)
    {
        foreach (var go in scene.ToList()) Remove(go);
        invokes.Clear();
        coroutines.Clear();
        levels[level]();
    }

    static void Remove(GameObject go)
    {
        go.Disable();
        go.destroyed = true;
        scene.Remove(go);
    }

    public static void Step(params KeyCode[] keys)
    {
        Input.previous = Input.held;
        Input.held = new HashSet<KeyCode>(keys);
        var behaviours = Active<MonoBehaviour>().ToList();
        foreach (var m in behaviours.Where(m => !m.started && Live(m)))
        {
            m.started = true;
            m.start?.Invoke();
        }
        Run(behaviours, m => m.fixedUpdate);
        Physics.Step();
        Run(behaviours, m => m.update);
        foreach (var i in invokes.Where(i => i.time <= Time.time).ToList())
            if (invokes.Remove(i) && !i.owner.gameObject.destroyed) i.owner.Send(i.method);
        // A pending WWW blocks the whole step until its request ends, so the coroutine always
        // resumes on the next step. Unity keeps stepping frames and resumes it only once the
        // download is done.
        foreach (var c in coroutines.ToList())
        {
            (c.routine.Current as WWW)?.Wait();
            if (!Live(c.owner) || !c.routine.MoveNext()) coroutines.Remove(c);
        }
        Run(behaviours, m => m.lateUpdate);
        foreach (var go in destroying.ToList())
        {
            go.transform.parent = null;
            foreach (var t in Tree(go.transform).ToList()) Remove(t.gameObject);
        }
        destroying.Clear();
        Time.frameCount++;
        if (pendingLevel >= 0) Load(pendingLevel);
        pendingLevel = -1;
    }

    internal static IEnumerable<T> Active<T>() => scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>());
    internal static IEnumerable<Transform> Tree(Transform t) => t.children.SelectMany(Tree).Prepend(t);
    static bool Live(MonoBehaviour m) => !m.gameObject.destroyed && m.gameObject.activeInHierarchy;

    static void Run(List<MonoBehaviour> behaviours, Func<MonoBehaviour, Action> message)
    {
        foreach (var m in behaviours) if (m.started && Live(m)) message(m)?.Invoke();
    }
}

public static class Time
{
    internal static int frameCount;
    public static float time => frameCount * deltaTime;
    public static float deltaTime => 0.02f;
}

public enum KeyCode { None, W, A, S, D, Q, E, H, Space, Escape, UpArrow, DownArrow, LeftArrow, RightArrow }

public static class Input
{
    internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = held;
    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);

    /// <summary>
    /// Axes jump straight to -1, 0 or 1 here, and any name other than "Vertical" reads the
    /// horizontal keys. Unity smooths its default axes and throws on an axis name it doesn't know.
    /// </summary>
    public static float GetAxis(string axisName) => axisName == "Vertical"
        ? Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow)
        : Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
    static float Axis(KeyCode key, KeyCode arrow) => GetKey(key) || GetKey(arrow) ? 1 : 0;
}

public static class Application
{
    public static void Quit() => Engine.quit = true;
    public static void LoadLevel(int index) => Engine.pendingLevel = index;
}

public static class Debug
{
    public static void Log(object message) => Console.Error.WriteLine(message);
}

public class WWWForm
{
    internal readonly Dictionary<string, string> fields = new Dictionary<string, string>();
    public void AddField(string fieldName, string value) => fields[fieldName] = value;
}

// a real HTTP POST of the url-encoded form
public class WWW
{
    static readonly HttpClient client = new HttpClient();
    readonly Task request;
    public string text { get; private set; }
    public string error { get; private set; }
    public WWW(string url, WWWForm form) => request = Post(url, form);
    internal void Wait() => request.Wait();

    async Task Post(string url, WWWForm form)
    {
        try
        {
            var response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
            text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
        }
        catch (Exception e)
        {
            error = e.Message;
        }
    }
}

/// <summary>
/// LayerMask holds no value here, unlike Unity's, which carries a layer bitmask.
/// </summary>
public struct LayerMask { }

public class HideInInspector : Attribute { }
