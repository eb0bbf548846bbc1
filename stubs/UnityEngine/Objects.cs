// Stand-in for Unity's objects, components and transforms (Unity does not run here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    public string name { get; set; }

    // clones a game object with its children and components; references inside point at the clone's own parts
    public static Object Instantiate(Object original)
    {
        var map = new Dictionary<Object, Object>();
        // Only a GameObject can be cloned here, and the cast throws for anything else. Unity also
        // clones a component with its object and returns the copied component.
        var clone = Clone((GameObject)original, null, map);
        Object Mapped(Object o) => o != null && map.TryGetValue(o, out var m) ? m : o;
        foreach (var c in map.Values.OfType<Component>().ToList())
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.GetValue(c) is Object o) f.SetValue(c, Mapped(o));
                    else if (f.GetValue(c) is Object[] a)
                    {
                        var copy = (Object[])a.Clone();
                        for (int i = 0; i < copy.Length; i++) copy[i] = Mapped(copy[i]);
                        f.SetValue(c, copy);
                    }
                }
        foreach (var m in map.Values.OfType<MonoBehaviour>().ToList()) m.Bind();
        return clone;
    }

    static GameObject Clone(GameObject g, Transform parent, Dictionary<Object, Object> map)
    {
        var c = new GameObject(parent == null ? g.name + "(Clone)" : g.name) { active = g.active };
        c.transform.parent = parent;
        c.transform.localPosition = g.transform.localPosition;
        c.transform.localRotation = g.transform.localRotation;
        c.transform.localScale = g.transform.localScale;
        map[g] = c;
        map[g.transform] = c.transform;
        foreach (var k in g.components.Skip(1))
        {
            // MemberwiseClone copies shallowly, so lists and arrays other than Object arrays stay
            // shared with the original. Unity gives the clone its own copies of serialized fields.
            var copy = (Component)k.MemberwiseClone();
            copy.gameObject = c;
            c.components.Add(copy);
            map[k] = copy;
        }
        foreach (var child in g.transform.children) Clone(child.gameObject, c.transform, map);
        return c;
    }

    /// <summary>
    /// Only a game object can be destroyed here, because the cast throws for a component. Unity's
    /// Destroy also takes a single component.
    /// </summary>
    public static void Destroy(Object obj) => Engine.destroying.Add((GameObject)obj);
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool active = true, destroyed;
    public Transform transform { get; }

    public GameObject(string name)
    {
        this.name = name;
        components.Add(transform = new Transform { gameObject = this });
        Engine.scene.Add(this);
    }

    public GameObject gameObject => this;
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Turning an object back on sends nothing here, while Unity sends OnEnable.
    /// </summary>
    public void SetActive(bool value)
    {
        if (!value) foreach (var t in Engine.Tree(transform).ToList()) t.gameObject.Disable();
        active = value;
    }

    internal void Disable()
    {
        if (activeInHierarchy) foreach (var m in components.OfType<MonoBehaviour>().ToList()) m.onDisable?.Invoke();
    }

    public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        components.Add(c);
        (c as MonoBehaviour)?.Bind();
        return c;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
}

public enum Space { World }

public class Transform : Component
{
    Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public Transform parent { get => parentTransform; set => SetParent(value); }
    public void SetParent(Transform p)
    {
        Vector3 pos = position;
        Quaternion rot = rotation;
        parentTransform?.children.Remove(this);
        (parentTransform = p)?.children.Add(this);
        position = pos;
        rotation = rot;
    }

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.TransformPoint(localPosition);
        set => localPosition = parent == null ? value : Vector3.Scale(parent.InverseTransformDirection(value - parent.position), Inverse(parent.lossyScale));
    }
    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }
    public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
    static Vector3 Inverse(Vector3 s) => new Vector3(1 / s.x, 1 / s.y, 1 / s.z);
    public Vector3 eulerAngles => rotation.eulerAngles;
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 up => rotation * Vector3.up;

    public Vector3 TransformDirection(Vector3 v) => rotation * v;
    public Vector3 InverseTransformDirection(Vector3 v) => Quaternion.Inverse(rotation) * v;
    public Vector3 TransformPoint(Vector3 v) => position + rotation * Vector3.Scale(lossyScale, v);
    public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
    public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    public void Translate(Vector3 translation, Space relativeTo) => position += translation;
}

public class Coroutine { }

public class MonoBehaviour : Component
{
    internal bool started;
    internal Action start, fixedUpdate, update, lateUpdate, onDisable;

    // finds the messages by name and sends Awake, as when the component is added or cloned
    internal void Bind()
    {
        started = false;
        start = Message("Start");
        fixedUpdate = Message("FixedUpdate");
        update = Message("Update");
        lateUpdate = Message("LateUpdate");
        onDisable = Message("OnDisable");
        Message("Awake")?.Invoke();
    }

    /// <summary>
    /// Only non-public parameterless methods are found, so a public Start or Update never runs
    /// here. Unity calls message methods whatever their access.
    /// </summary>
    Action Message(string method) => (Action)GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.CreateDelegate(typeof(Action), this);
    internal void Send(string method, params object[] args) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(this, args);

    public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));
    public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext()) Engine.coroutines.Add((this, routine));
        return new Coroutine();
    }

    public static void print(object message) => Debug.Log(message);
}
