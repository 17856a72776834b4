/*
 * Plays the game end to end under xUnit and checks what it did. Each test boots through
 * Program.Boot, sends newline-joined text commands such as tap, drag, wait and back to
 * Program.Run, then reads scene state from Engine, components of found objects, the PlayerPrefs
 * file and log lines written to the console. The constructor sends console output to one writer
 * and points PlayerPrefs at a fresh temp file, so each test's log and preferences start empty.
 * Parallel runs are turned off, which matters because Console.SetOut and Engine's static state are
 * process-wide.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Ixtevel.Yellow;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the game through the start's boot and typed commands, and reads what it did.
public class GameTests : IDisposable
{
    /// <summary>
    /// The writer collects every line the test logs, so Do and Index always see the whole log so
    /// far, not only the latest commands' output.
    /// </summary>
    private readonly StringWriter output = new StringWriter();
    /// <summary>
    /// GetTempFileName creates an empty file, so a launch with finishedTutorial false sees no
    /// finished tutorial; Dispose deletes the file.
    /// </summary>
    private readonly string prefs = Path.GetTempFileName();

    public GameTests()
    {
        Console.SetOut(output);
        PlayerPrefs.path = prefs;
    }

    public void Dispose() => File.Delete(prefs);

    private void Launch(bool finishedTutorial = true)
    {
        // Marks the tutorial finished before boot. Passing false leaves the preferences as they
        // stand, so a later Launch() in the same test still counts as a later launch.
        if (finishedTutorial) PreferenceWrapper.FinishTutorial();
        Program.Boot();
    }

    private string Do(params string[] commands)
    {
        // With no commands, the reader is empty and the call only returns the current log, which
        // the ad test's loop relies on.
        Program.Run(new StringReader(string.Join("\n", commands)));
        return output.ToString();
    }

    private void WaitUntil(Func<bool> done, float seconds = 30f)
    {
        // Counts 60 polls per second, so the default 30 seconds allows at most 1800 single "wait
        // 0" steps. The assert after the loop fails if the condition never held.
        for (var frame = 0; frame < seconds * 60 && !done(); frame++) Do("wait 0");
        Assert.True(done());
    }

    private void StartRound()
    {
        Launch();
        Do("tap start", "wait 3");
        Assert.Equal("main", Engine.Scene);
    }

    private static PlayerBehaviour Player => Object.FindObjectOfType<PlayerBehaviour>();

    /// <summary>
    /// Single throws on zero or on several matches, so each name looked up must belong to exactly
    /// one object with that component type.
    /// </summary>
    private static T Named<T>(string name) where T : Component => Object.FindObjectsOfType<T>().Single(it => it.gameObject.name == name);

    private void DragTo(Vector3 target)
    {
        // The drag command takes an offset rather than a target. A player at (2, 1, 0) dragged to
        // (5, 1, 0) sends "drag 3 0 0".
        var delta = target - Player.transform.position;
        // Invariant formatting keeps '.' as the decimal separator whatever the machine's culture.
        Do(FormattableString.Invariant($"drag {delta.x} {delta.y} 0"));
    }

    // Where the line stands in the output after the given place; it must stand there.
    private int Index(string line, int from = 0)
    {
        // Nesting calls passes one match's index as the next call's start, so a chain proves the
        // lines appeared in that order.
        var index = output.ToString().IndexOf(line, from, StringComparison.Ordinal);
        Assert.True(index >= 0, $"no \"{line}\" after {from}");
        return index;
    }

    [Fact]
    public void TitleSendsAFirstLaunchToTheTutorialAndLaterWalksThePlayerThroughTheEnemyPositions()
    {
        Launch(finishedTutorial: false);
        Do("wait 0");
        Assert.Equal("tutorial", Engine.Scene);

        Launch();
        var sprite = Named<SpriteRenderer>("player").transform;
        var markers = Object.FindObjectOfType<EnemyPositions>().transform.Cast<Transform>().Select(it => it.position).ToArray();
        // Gives the index of the marker within 0.001 of the sprite, or -1 while it is between
        // markers.
        Func<int> reached = () => Array.FindIndex(markers, it => Vector3.Distance(it, sprite.position) < 0.001f);
        WaitUntil(() => reached() >= 0);
        var first = reached();
        // Requires a second, different marker, so the sprite must have moved from one position to
        // another.
        WaitUntil(() => reached() >= 0 && reached() != first, 40f);
        Assert.Equal("title", Engine.Scene);
        Index("analytics: screen Title");
    }

    [Fact]
    public void TitleButtonsOpenTheSettingsAndStartTheRoundBehindTheCover()
    {
        Launch();
        Do("tap setting", "wait 1");
        Assert.Equal(1f, Named<CanvasGroup>("settings").alpha);
        Do("tap start", "wait 2.4");
        // At 2.4 seconds the cover is fully opaque while the title scene is still loaded; 0.2
        // seconds later the round has started.
        Assert.Equal(("title", 1f), (Engine.Scene, Named<CanvasGroup>("cover").alpha));
        Do("wait 0.2");
        Assert.Equal("main", Engine.Scene);
    }

    [Fact]
    public void TutorialStepsEndPastTwentyMetresThenWithTheSlimesThenWhenCaughtAndLeadToTheRound()
    {
        Launch(finishedTutorial: false);
        Do("wait 1", "drag 20 0 0", "wait 4");
        // Twenty metres brings the remaining distance to zero, but the slimes appear only after
        // the next drag.
        Assert.Equal("残り0.0m", Named<Text>("status").text);
        Assert.Empty(Object.FindObjectsOfType<FollowerBehaviour>());

        Do("drag -0.1 0 0");
        WaitUntil(() => Object.FindObjectsOfType<FollowerBehaviour>().Length == 3);
        // Dragging onto each slime catches it, which brings the count to 3 and the remaining
        // number to 0.
        foreach (var slime in Object.FindObjectsOfType<FollowerBehaviour>()) DragTo(slime.transform.position);
        Assert.Equal(("3", "残り0"), (Named<Text>("followerCount").text, Named<Text>("status").text));

        WaitUntil(() => Object.FindObjectsOfType<EnemyBehaviour>().Length == 2);
        var enemy = Object.FindObjectsOfType<EnemyBehaviour>()[0].transform;
        var marker = enemy.position;
        // Moves the player three units above the enemy. The check that follows shows that enemy
        // does not leave its position within a second.
        DragTo(marker + new Vector3(0f, 3f));
        Do("wait 1");
        Assert.Equal(marker, enemy.position);
        WaitUntil(() => Player.IsDead);
        WaitUntil(() => Named<Text>("title").color.a == 1f);
        WaitUntil(() => Engine.Scene == "main");

        Assert.Contains("FinishedTutorial=1", File.ReadAllText(prefs));
        // The innermost call runs first: tutorial_begin, then tutorial_complete after it, then the
        // database write after that.
        Index("database: users/" + SystemInfo.deviceUniqueIdentifier + "/finishTutorial = True", Index("analytics: tutorial_complete", Index("analytics: tutorial_begin")));
    }

    [Fact]
    public void BackKeyInTheTutorialQuitsOnAFirstLaunchAndGoesToTheTitleLater()
    {
        Launch(finishedTutorial: false);
        Do("wait 0", "back");
        Assert.True(Engine.HasQuit);

        Launch();
        Do("tap tutorial", "wait 3", "back", "wait 0");
        Assert.Equal(("title", false), (Engine.Scene, Engine.HasQuit));
    }

    [Fact]
    public void RoundSpacesTheSlimesAndGatheringOneSpawnsASlimeAndAnEnemy()
    {
        StartRound();
        Do("wait 0.5");
        var slimes = Object.FindObjectsOfType<FollowerBehaviour>();
        var enemies = Object.FindObjectsOfType<EnemyBehaviour>();
        Assert.Equal(15, slimes.Length);
        // Every pair of slimes must be more than 3 units apart.
        Assert.All(slimes, it => Assert.All(slimes.Where(other => other != it), other => Assert.True(Vector3.Distance(it.transform.position, other.transform.position) > 3f)));
        Assert.Equal(16, enemies.Length);
        Assert.Single(enemies, it => it.ForceFollow);
        // Each of the 16 enemies has its own animator controller.
        Assert.Equal(16, enemies.Select(it => it.GetComponent<Animator>().runtimeAnimatorController).Distinct().Count());
        Assert.All(enemies, it => Assert.Equal("Walk", it.GetComponent<Animator>().state));

        // The slime farthest from every enemy, so that no enemy is near when the player gets there.
        DragTo(slimes.OrderByDescending(it => enemies.Min(enemy => Vector3.Distance(enemy.transform.position, it.transform.position))).First().transform.position);
        var added = Object.FindObjectsOfType<FollowerBehaviour>().Except(slimes).Single();
        Assert.Equal("1", Named<Text>("followerCount").text);
        Assert.All(Object.FindObjectsOfType<FollowerBehaviour>().Where(it => it != added), it => Assert.True(Vector3.Distance(it.transform.position, added.transform.position) > 3f));
        // The enemy with ForceFollow is left out, since it may follow the player.
        Assert.All(enemies.Where(it => !it.ForceFollow), it => Assert.True(Vector3.Distance(it.transform.position, added.transform.position) > 1f));
        Do("wait 1");
        Assert.Equal(17, Object.FindObjectsOfType<EnemyBehaviour>().Length);
    }

    [Fact]
    public void CaughtStopsTimeAndDistanceSavesTheScoreAndShowsTheResult()
    {
        StartRound();
        Do("drag 1 0 0.5");
        WaitUntil(() => Player.IsDead);
        var manager = Object.FindObjectOfType<MainSceneManager>();
        // Reads the manager's private fields by reflection, to compare them with the values shown
        // on screen.
        Func<string, object> field = name => typeof(MainSceneManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
        var (duration, distance, followers) = ((float)field("duration"), (float)field("distance"), (int)field("followerCount"));
        Do("wait 2");
        // Two seconds after being caught, duration and distance are unchanged.
        Assert.Equal((duration, distance), ((float)field("duration"), (float)field("distance")));

        Assert.Equal(("1.0m", $"{duration:0.0}秒", $"{followers}"), (Named<Text>("distance").text, Named<Text>("duration").text, Named<Text>("followers").text));
        Assert.Equal(1f, Named<CanvasGroup>("result").alpha);
        // The "}}}" ends the interpolation and then writes one literal '}'. The score line must
        // appear after the post_score event.
        Index($"followerCount: {followers}, distance: {distance}, duration: {duration}}}", Index($"analytics: post_score score={followers}"));
    }

    [Fact]
    public void ResultButtonsStartANewRoundOrGoBackToTheTitle()
    {
        StartRound();
        WaitUntil(() => Player.IsDead);
        Do("tap next", "wait 1");
        Assert.Equal(("main", false), (Engine.Scene, Player.IsDead));
        WaitUntil(() => Player.IsDead);
        Do("tap title", "wait 1");
        Assert.Equal("title", Engine.Scene);
    }

    [Fact]
    public void AnAdShowsWithinTenRoundsAndTheNextRoundLoadsAfterIt()
    {
        StartRound();
        // Ends at the first logged interstitial. The assert makes more than ten rounds without one
        // fail.
        for (var round = 1; !Do().Contains("ads: interstitial"); round++)
        {
            Assert.True(round <= 10);
            WaitUntil(() => Player.IsDead);
            Do("tap next", "wait 1.5");
        }
        Index("scene: main", Index("ads: interstitial"));
    }

    [Fact]
    public void AdHandlerSaysYesNeverFewerThanFiveNorMoreThanElevenCallsApart()
    {
        Launch();
        var handler = Object.FindObjectOfType<AdHandler>();
        // Keeps the indices of the 2000 calls that returned true.
        var yeses = Enumerable.Range(0, 2000).Where(_ => handler.TryAndCheckShowAd()).ToArray();
        // Each gap between consecutive true results must lie between 5 and 11.
        Assert.All(yeses.Zip(yeses.Skip(1), (a, b) => b - a), it => Assert.InRange(it, 5, 11));
    }

    [Fact]
    public void SoundPlaysTheDecisionFadesOutOnLeavingAndPlaysTheThemeInTheNextScene()
    {
        Launch();
        Do("tap tutorial", "wait 3");
        // Read from the inside out: decision, then stop, then the tutorial scene load, then the
        // looping main theme.
        Index("sound: play main (loop)", Index("scene: tutorial", Index("sound: stop", Index("sound: decision"))));
    }
}
