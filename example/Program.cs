// The start: the host's part of a Unity build. Makes the kept objects, builds the scenes in code, runs
// as Android, loads "title", and plays 1/60 s frames while it reads commands from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Ixtevel.Yellow;

public static class Program
{
    public static void Main()
    {
        Boot();
        Run(Console.In);
    }

    /// <summary>
    /// After Boot the title scene is built and its objects have run Awake, but their Start waits
    /// for the first frame a command plays.
    /// </summary>
    public static void Boot()
    {
        // Reset clears the objects, coroutines, scene table and tweens, so a second Boot starts a
        // fresh world; PlayerPrefs and the database's values are left as they are.
        Engine.Reset();
        Application.platform = RuntimePlatform.Android;
        // One controller per enemy marker, named enemy0 to enemy19, so the markers and the
        // controllers under this path match in count.
        Resources.assets["AnimatorController"] = Enumerable.Range(0, EnemyMarkers.Length)
            .Select(it => new RuntimeAnimatorController { name = $"enemy{it}" }).ToArray();
        // Every name given to LoadScene must be registered, since the scene switch in Engine.Frame
        // indexes this table and throws for an unknown name.
        Engine.Register("title", BuildTitle);
        Engine.Register("tutorial", BuildTutorial);
        Engine.Register("main", BuildMain);
        // The kept objects are made in one Build, so no Awake runs until Add has set every
        // serialized field.
        Engine.Build(() =>
        {
            Obj("AdHandler").AddComponent<AdHandler>();
            Obj("DatabaseHandler").AddComponent<DatabaseHandler>();
            var bgm = Obj("BgmManager");
            Add<BgmManager>(bgm, ("audioSource", bgm.AddComponent<AudioSource>()), ("main", new AudioClip { name = "main" }));
            var se = Obj("SeManager");
            Add<SeManager>(se, ("audioSource", se.AddComponent<AudioSource>()), ("decision", new AudioClip { name = "decision" }));
        });
        // LoadScene only records the name; the Frame below builds the title scene at its end,
        // after that frame's updates.
        SceneManager.LoadScene("title");
        Engine.Frame();
    }

    /// <summary>Reads the commands, one a line, until the input ends or the game quits.</summary>
    public static void Run(TextReader input)
    {
        string line;
        while (!Engine.HasQuit && (line = input.ReadLine()) != null)
        {
            // Only spaces separate words, and runs of them count as one; a blank line gives no
            // words and lands on case null.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.FirstOrDefault())
                {
                    case null:
                        break;
                    case "tap":
                        // Takes the first live Button named by the second word, whether or not its
                        // panel is shown; with no second word nothing matches.
                        var button = Object.FindObjectsOfType<Button>().FirstOrDefault(it => it.gameObject.name == words.ElementAtOrDefault(1));
                        if (button == null) Console.WriteLine($"no button: {line}");
                        else button.onClick.Invoke();
                        Play(0f);
                        break;
                    case "drag":
                        Drag(Number(words, 1), Number(words, 2), Number(words, 3));
                        break;
                    case "back":
                        // Frame clears keyDown after the updates and coroutines, so GetKeyDown
                        // sees Escape for this one frame only.
                        Input.keyDown = KeyCode.Escape;
                        Play(0f);
                        break;
                    case "wait":
                        Play(Number(words, 1));
                        break;
                    case "look":
                        Look();
                        break;
                    default:
                        Console.WriteLine($"unknown command: {line}");
                        break;
                }
            }
            catch (FormatException)
            {
                Console.WriteLine($"bad number: {line}");
            }
        }
    }

    /// <summary>
    /// The invariant culture makes the decimal point a dot on any machine; a missing word becomes
    /// an empty string, which fails to parse.
    /// </summary>
    private static float Number(string[] words, int index) =>
        float.Parse(words.ElementAtOrDefault(index) ?? "", CultureInfo.InvariantCulture);

    private static void Play(float seconds)
    {
        // Runs round(seconds × 60) frames, at least one: 2 s gives 120 frames, zero or a negative
        // time gives one; it stops early once the game quits.
        for (var i = Math.Max(1, (int)Math.Round(seconds * 60)); i > 0 && !Engine.HasQuit; i--) Engine.Frame();
    }

    // Presses, moves the pointer by equal steps, one a frame, then lets go.
    private static void Drag(float dx, float dy, float seconds)
    {
        // Example: "drag 6 0 1" gives 60 steps of 0.1 units, plus one press frame and one release
        // frame, 62 frames in all.
        var steps = Math.Max(1, (int)Math.Round(seconds * 60));
        Input.mouseHeld = true;
        // PlayerBehaviour only records the pointer on the first held frame, so the press frame
        // moves nothing and the steps carry the whole distance.
        Play(0f);
        for (var i = 0; i < steps; i++)
        {
            // mousePosition is never reset, so each drag continues from where the last ended;
            // ScreenToWorldPoint returns it unchanged, so dx and dy are world units.
            Input.mousePosition += new Vector3(dx / steps, dy / steps);
            Play(0f);
        }
        Input.mouseHeld = false;
        Play(0f);
    }

    private static void Look()
    {
        Console.WriteLine($"look: {Engine.Scene}");
        // A text is listed only when non-empty, not fully transparent, and no CanvasGroup on it or
        // an ancestor has alpha 0; line breaks are flattened to keep one output line per text.
        foreach (var text in Object.FindObjectsOfType<Text>().Where(it => it.text != "" && it.color.a > 0f && Shown(it.transform)))
        {
            Console.WriteLine($"text {text.gameObject.name}: {text.text.Replace("\n", " ")}");
        }
        var panels = Object.FindObjectsOfType<CanvasGroup>().Where(it => it.alpha > 0f).Select(it => it.gameObject.name);
        Console.WriteLine($"panels: {string.Join(", ", panels)}");
        var player = Object.FindObjectOfType<PlayerBehaviour>();
        // The title scene's player is a bare SpriteRenderer, so there the report ends after the
        // panels.
        if (player == null) return;
        var slimes = Object.FindObjectsOfType<FollowerBehaviour>().Select(it => it.transform.position).ToArray();
        var enemies = Object.FindObjectsOfType<EnemyBehaviour>().Select(it => $"{it.transform.position}{(it.ForceFollow ? "!" : "")}").ToArray();
        Console.WriteLine($"player: {player.transform.position}{(player.IsDead ? " caught" : "")}");
        Console.WriteLine($"slimes: {player.FollowingCount} following of {slimes.Length}: {string.Join(" ", slimes)}");
        Console.WriteLine($"enemies (! ForceFollow): {enemies.Length}: {string.Join(" ", enemies)}");
    }

    /// <summary>
    /// A missing CanvasGroup counts as alpha 1, and stepping past the root ends the walk as shown.
    /// </summary>
    private static bool Shown(Transform transform) =>
        transform == null || (transform.GetComponent<CanvasGroup>()?.alpha ?? 1f) > 0f && Shown(transform.parent);

    /// <summary>
    /// 20 points on a circle of radius 12 about the origin, 18° apart: index 0 is (12, 0), index 5
    /// is (0, 12).
    /// </summary>
    private static readonly Vector2[] EnemyMarkers = Enumerable.Range(0, 20)
        .Select(it => new Vector2(12f * MathF.Cos(it * MathF.PI / 10f), 12f * MathF.Sin(it * MathF.PI / 10f))).ToArray();

    private static void BuildTitle()
    {
        // Each name must match a field of TitleSceneManager exactly, since Add looks it up by
        // reflection; the settings panel starts at alpha 0 and the cover at 1.
        Add<TitleSceneManager>(Obj("TitleSceneManager"),
            ("startButton", Button("start")),
            ("tutorialButton", Button("tutorial")),
            ("settingButton", Button("setting")),
            ("settingView", Add<SettingView>(Panel("settings", 0f))),
            ("player", Obj("player").AddComponent<SpriteRenderer>()));
        Add<Cover>(Panel("cover", 1f));
        Markers("EnemyPositions", EnemyMarkers).AddComponent<EnemyPositions>();
    }

    private static void BuildTutorial()
    {
        var message = Panel("message", 0f);
        Add<TutorialSceneManager>(Obj("TutorialSceneManager"), Round(
            ("messageArea", message.GetComponent<CanvasGroup>()),
            ("messageText", Text("messageText", message.transform)),
            ("fingerSprite", Add<SpriteRenderer>(Obj("finger"), ("color", Color.clear))),
            ("fingerStart", Obj("fingerStart", 0f, -2f).transform),
            ("fingerEnd", Obj("fingerEnd", 3f, -2f).transform),
            ("followerPositionsParent", Markers("followerPositions", new Vector2(6f, 6f), new Vector2(-6f, 6f), new Vector2(0f, -8f)).transform),
            ("EnemyPositionsParent", Markers("enemyPositions", new Vector2(10f, -4f), new Vector2(-10f, -4f)).transform),
            ("statusText", Text("status")),
            ("titleText", Add<Text>(Obj("title"), ("text", "Title"), ("color", Color.clear))),
            ("cover", Add<Cover>(Panel("cover", 0f)))));
    }

    private static void BuildMain()
    {
        // The result texts are children of this panel, so Look shows them only once it fades in;
        // the buttons are not children, and tap reaches them at any alpha.
        var result = Panel("result", 0f);
        Add<MainSceneManager>(Obj("MainSceneManager"), Round(
            ("resultView", Add<ResultView>(result,
                ("nextButton", Button("next")),
                ("titleButton", Button("title")),
                ("distanceText", Text("distance", result.transform)),
                ("durationText", Text("duration", result.transform)),
                ("followerCountText", Text("followers", result.transform))))));
        Add<Cover>(Panel("cover", 1f));
        Markers("EnemyPositions", EnemyMarkers).AddComponent<EnemyPositions>();
    }

    /// <summary>The scene manager's fields that the tutorial and the round share, and the given ones.</summary>
    private static (string, object)[] Round(params (string, object)[] fields)
    {
        // A 40 × 40 box at the origin: its bounds run from (-20, -20) to (20, 20), the limits
        // PlayerBehaviour clamps the player to.
        var area = Add<Collider2D>(Obj("area"), ("size", new Vector2(40f, 40f)));
        // Prefabs are not live, so Look and tap never find them and they never wake; Instantiate
        // copies their components, the Animator included, and wakes the copies.
        var enemy = new GameObject("enemy", prefab: true);
        enemy.AddComponent<Animator>();
        var targetLight = new GameObject("targetLight", prefab: true);
        Add<SpriteRenderer>(targetLight, ("color", Color.clear));
        var follower = new GameObject("slime", prefab: true);
        follower.AddComponent<SpriteRenderer>();
        return new (string, object)[]
        {
            ("areaTrigger", area),
            ("player", Add<PlayerBehaviour>(Obj("player"), ("area", area))),
            ("enemyPrefab", enemy.AddComponent<EnemyBehaviour>()),
            ("targetLightPrefab", targetLight.AddComponent<TargetLight>()),
            ("followerPrefab", follower.AddComponent<FollowerBehaviour>()),
            ("followerCountText", Text("followerCount")),
        }.Concat(fields).ToArray();
    }

    private static GameObject Obj(string name, float x = 0f, float y = 0f, Transform parent = null)
    {
        var gameObject = new GameObject(name);
        // The position is a world position set after parenting, so a marker sits at the given
        // coordinates whatever its parent.
        if (parent != null) gameObject.transform.SetParent(parent);
        gameObject.transform.position = new Vector3(x, y);
        return gameObject;
    }

    private static GameObject Markers(string name, params Vector2[] positions)
    {
        var parent = Obj(name);
        foreach (var position in positions) Obj("marker", position.x, position.y, parent.transform).AddComponent<SpriteRenderer>();
        return parent;
    }

    private static GameObject Panel(string name, float alpha)
    {
        var panel = Obj(name);
        Add<CanvasGroup>(panel, ("alpha", alpha));
        return panel;
    }

    private static Button Button(string name) => Obj(name).AddComponent<Button>();

    private static Text Text(string name, Transform parent = null) => Obj(name, parent: parent).AddComponent<Text>();

    // Serialized fields, set as the editor would.
    private static T Add<T>(GameObject gameObject, params (string, object)[] fields) where T : Component, new()
    {
        var component = gameObject.AddComponent<T>();
        foreach (var (name, value) in fields)
        {
            // A name that matches no field makes GetField return null and SetValue throw; fields
            // are set after AddComponent, which inside Build defers Awake, so Awake sees them.
            typeof(T).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
        }
        return component;
    }
}
