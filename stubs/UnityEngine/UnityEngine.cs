// Stand-in for the Unity engine: the members the game calls, and Engine, the host's side: scenes by name
// and a fixed-step frame loop in Unity's order. No physics, no drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
    {
        var distance = Distance(current, target);
        return distance <= maxDistanceDelta ? target : current + (target - current) * (maxDistanceDelta / distance);
    }
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
    /// <summary>
    /// Prints only x and y with one decimal; Unity's Vector3.ToString prints all three components.
    /// </summary>
    public override string ToString() => $"({x:0.0}, {y:0.0})";
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
}

public struct Quaternion
{
    public static Quaternion identity => default;
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color clear => new Color(0f, 0f, 0f, 0f);
    public static Color white => new Color(1f, 1f, 1f);
    public static Color Lerp(Color x, Color y, float t) =>
        new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
}

public struct Bounds
{
    public Vector3 min, max;
}

public static class Mathf
{
    public static float Max(float a, float b) => Math.Max(a, b);
    /// <summary>
    /// Math.Clamp throws ArgumentException when min is greater than max; Unity's Mathf.Clamp does
    /// not throw.
    /// </summary>
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public static class Random
{
    private static readonly System.Random random = new System.Random();
    public static float value => (float)random.NextDouble();
    public static float Range(float min, float max) => min + (max - min) * value;
}

public static class Time
{
    /// <summary>
    /// Every frame lasts exactly 1/60 s here; in Unity deltaTime is the measured length of the last
    /// frame.
    /// </summary>
    public static float deltaTime => 1f / 60f;
    public static float time => Engine.frame / 60f;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public class SerializeFieldAttribute : Attribute { }

/// <summary>
/// No == overload here, so a destroyed object stays non-null, whereas Unity makes a destroyed
/// Object compare equal to null.
/// </summary>
public class Object
{
    public string name;

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Component
    {
        var source = original.gameObject;
        var clone = new GameObject(source.name);
        clone.transform.position = position;
        // Copies only this object's components, not its children, each as a shallow clone, so
        // references into the prefab still point at the originals; Unity also clones children and
        // remaps such references. The rotation is ignored.
        foreach (var component in source.components.Skip(1))
        {
            var copy = (Component)component.MemberwiseClone();
            copy.gameObject = clone;
            clone.components.Add(copy);
        }
        foreach (var behaviour in clone.components.OfType<MonoBehaviour>()) Engine.Wake(behaviour);
        return (T)clone.components[source.components.IndexOf(original)];
    }

    /// <summary>
    /// Takes effect at once and leaves children live; Unity defers destruction to the end of the
    /// frame and destroys children too. A component throws InvalidCastException here, where Unity
    /// removes just that component.
    /// </summary>
    public static void Destroy(Object obj)
    {
        var gameObject = (GameObject)obj;
        if (!Engine.live.Remove(gameObject)) return;
        gameObject.destroyed = true;
        foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>()) Engine.Send(behaviour, "OnDestroy");
    }

    public static T FindObjectOfType<T>() => FindObjectsOfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() => Engine.live.SelectMany(it => it.components).OfType<T>().ToArray();
    /// <summary>
    /// A component throws InvalidCastException here; Unity accepts one and keeps its GameObject.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool kept, destroyed;
    public readonly Transform transform;

    /// <summary>A prefab is made outside the scene: nothing finds or wakes it, Instantiate copies it.</summary>
    public GameObject(string name, bool prefab = false)
    {
        this.name = name;
        if (!prefab) Engine.live.Add(this);
        transform = AddComponent<Transform>();
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        if (component is MonoBehaviour behaviour && Engine.live.Contains(this)) Engine.Wake(behaviour);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponentsInChildren<T>() => transform.Tree().SelectMany(it => it.gameObject.components).OfType<T>().ToArray();
}

public class Transform : Component, IEnumerable
{
    public Vector3 position;
    private readonly List<Transform> children = new List<Transform>();
    public Transform parent { get; private set; }

    public Vector3 localPosition
    {
        get => parent == null ? position : position - parent.position;
        set => position = parent == null ? value : parent.position + value;
    }

    /// <summary>
    /// Never removes this transform from an old parent's children and throws on null, whereas Unity
    /// moves it and takes null to unparent.
    /// </summary>
    public void SetParent(Transform newParent)
    {
        parent = newParent;
        newParent.children.Add(this);
    }

    internal IEnumerable<Transform> Tree() => children.SelectMany(it => it.Tree()).Prepend(this);
    public IEnumerator GetEnumerator() => children.GetEnumerator();
}

public class MonoBehaviour : Component
{
    internal bool started;
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);
}

/// <summary>A running coroutine: a stack of nested enumerators. Yielded, it waits for its end.</summary>
public class Coroutine : CustomYieldInstruction
{
    internal MonoBehaviour owner;
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    public override bool keepWaiting => stack.Count > 0;
}

public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public bool MoveNext() => keepWaiting;
    public object Current => null;
    public void Reset() { }
}

public class WaitForSeconds : CustomYieldInstruction
{
    private readonly float end;
    public WaitForSeconds(float seconds) => end = Time.time + seconds;
    public override bool keepWaiting => Time.time < end;
}

public class WaitUntil : CustomYieldInstruction
{
    private readonly Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    public override bool keepWaiting => !predicate();
}

public class WaitWhile : WaitUntil
{
    public WaitWhile(Func<bool> predicate) : base(() => !predicate()) { }
}

public class RuntimeAnimatorController : Object { }

public class AudioClip : Object { }

public class SpriteRenderer : Component
{
    public Color color = Color.white;
}

public class Animator : Component
{
    public RuntimeAnimatorController runtimeAnimatorController;
    public string state;
    public void Play(string stateName) => state = stateName;
}

/// <summary>
/// Has a size, which in Unity belongs to BoxCollider2D rather than Collider2D; the bounds here are
/// centred on the object's position.
/// </summary>
public class Collider2D : Component
{
    public Vector2 size;
    public Bounds bounds => new Bounds { min = transform.position - (Vector3)size * 0.5f, max = transform.position + (Vector3)size * 0.5f };
}

public class CanvasGroup : Component
{
    public float alpha = 1f;
}

public class AudioSource : Component
{
    public AudioClip clip;
    public bool loop;
    public float volume = 1f;
    public void Play() => Console.WriteLine($"sound: play {clip.name}{(loop ? " (loop)" : "")}");
    public void Stop() => Console.WriteLine($"sound: stop {clip?.name}");
    public void PlayOneShot(AudioClip oneShot) => Console.WriteLine($"sound: {oneShot.name}");
}

/// <summary>The stand-in draws nothing: its screen is the world's plane.</summary>
public class Camera : Component
{
    public static Camera main { get; } = new Camera();
    public Vector3 ScreenToWorldPoint(Vector3 position) => position;
}

public enum KeyCode { Escape }

/// <summary>Fed by the host: the pointer, whether it is held, and the key pressed this frame.</summary>
public static class Input
{
    public static Vector3 mousePosition;
    public static bool mouseHeld;
    public static KeyCode? keyDown;
    /// <summary>
    /// Ignores which button is asked, all reading the one held flag, unlike Unity, which tracks
    /// each button.
    /// </summary>
    public static bool GetMouseButton(int button) => mouseHeld;
    public static bool GetKeyDown(KeyCode key) => keyDown == key;
}

public enum RuntimePlatform { LinuxPlayer, Android }

public static class Application
{
    public static RuntimePlatform platform;
    public static void Quit()
    {
        Console.WriteLine("quit");
        Engine.HasQuit = true;
    }
}

public static class SystemInfo
{
    public static string deviceUniqueIdentifier => Environment.MachineName;
}

/// <summary>Kept in a file, "key=value" a line, so it lasts from one launch to the next.</summary>
public static class PlayerPrefs
{
    private static string file = "playerprefs.txt";
    private static Dictionary<string, int> values;

    public static string path
    {
        get => file;
        set { file = value; values = null; }
    }

    /// <summary>
    /// Only ints, and only what Save wrote lasts to the next launch; Unity's PlayerPrefs also hold
    /// floats and strings and are written when the application quits.
    /// </summary>
    private static Dictionary<string, int> Values => values ??= File.Exists(file)
        ? File.ReadAllLines(file).Select(it => it.Split('=')).ToDictionary(it => it[0], it => int.Parse(it[1]))
        : new Dictionary<string, int>();

    public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var value) ? value : defaultValue;
    public static void SetInt(string key, int value) => Values[key] = value;
    public static void Save() => File.WriteAllLines(file, Values.Select(it => $"{it.Key}={it.Value}"));
}

/// <summary>The assets the host puts under a path.</summary>
public static class Resources
{
    public static readonly Dictionary<string, Object[]> assets = new Dictionary<string, Object[]>();
    public static T[] LoadAll<T>(string path) => assets.TryGetValue(path, out var found) ? found.OfType<T>().ToArray() : new T[0];
}

/// <summary>The host's side of the engine: scenes by name and the frame loop.</summary>
public static class Engine
{
    internal static readonly List<GameObject> live = new List<GameObject>();
    internal static int frame;
    private static readonly List<Coroutine> routines = new List<Coroutine>();
    private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
    private static List<MonoBehaviour> waking;
    private static string nextScene;

    public static string Scene { get; private set; }
    public static bool HasQuit { get; internal set; }

    public static void Reset()
    {
        live.Clear();
        routines.Clear();
        scenes.Clear();
        DG.Tweening.DOTween.tweens.Clear();
        Input.mouseHeld = false;
        Input.keyDown = null;
        frame = 0;
        HasQuit = false;
        Scene = nextScene = null;
    }

    public static void Register(string name, Action build) => scenes[name] = build;

    /// <summary>Makes objects: none wakes until all are made and wired.</summary>
    public static void Build(Action build)
    {
        waking = new List<MonoBehaviour>();
        build();
        var woken = waking;
        waking = null;
        foreach (var behaviour in woken.Where(it => !it.gameObject.destroyed)) Send(behaviour, "Awake");
    }

    internal static void Load(string name) => nextScene = name;

    internal static void Wake(MonoBehaviour behaviour)
    {
        if (waking != null) waking.Add(behaviour);
        else Send(behaviour, "Awake");
    }

    internal static object Send(MonoBehaviour behaviour, string message) =>
        behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);

    internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine)
    {
        var coroutine = new Coroutine { owner = owner };
        coroutine.stack.Push(routine);
        Step(coroutine);
        if (coroutine.stack.Count > 0) routines.Add(coroutine);
        return coroutine;
    }

    // Runs a coroutine to its next wait; a yielded enumerator (a nested routine, a wait, a tween,
    // another coroutine) runs on top until it ends.
    private static void Step(Coroutine coroutine)
    {
        while (coroutine.stack.Count > 0)
        {
            var top = coroutine.stack.Peek();
            if (!top.MoveNext()) coroutine.stack.Pop();
            else if (top.Current is IEnumerator nested) coroutine.stack.Push(nested);
            else return;
        }
    }

    /// <summary>One fixed step of 1/60 s.</summary>
    public static void Frame()
    {
        frame++;
        var behaviours = live.SelectMany(it => it.components).OfType<MonoBehaviour>().ToArray();
        var running = routines.ToArray();
        foreach (var behaviour in behaviours.Where(it => !it.started))
        {
            behaviour.started = true;
            if (!behaviour.gameObject.destroyed && Send(behaviour, "Start") is IEnumerator start) behaviour.StartCoroutine(start);
        }
        foreach (var behaviour in behaviours.Where(it => it.started && !it.gameObject.destroyed)) Send(behaviour, "Update");
        foreach (var coroutine in running)
        {
            if (coroutine.owner.gameObject.destroyed) coroutine.stack.Clear();
            else Step(coroutine);
        }
        routines.RemoveAll(it => it.stack.Count == 0);
        DG.Tweening.DOTween.Step();
        Input.keyDown = null;

        if (nextScene == null) return;
        foreach (var gameObject in live.Where(it => !it.kept).ToArray()) Object.Destroy(gameObject);
        Scene = nextScene;
        nextScene = null;
        Console.WriteLine($"scene: {Scene}");
        Build(scenes[Scene]);
    }
}
