// Stand-in for Firebase Analytics: prints each screen and event.
using System;

namespace Firebase.Analytics;

public static class FirebaseAnalytics
{
    public const string EventPostScore = "post_score";
    public const string ParameterScore = "score";
    public const string EventTutorialBegin = "tutorial_begin";
    public const string EventTutorialComplete = "tutorial_complete";

    public static void SetCurrentScreen(string screenName, string screenClass) =>
        Console.WriteLine($"analytics: screen {screenName} ({screenClass})");

    /// <summary>
    /// Only prints; the real call sends the event to Firebase Analytics.
    /// </summary>
    public static void LogEvent(string name) => Console.WriteLine($"analytics: {name}");

    public static void LogEvent(string name, string parameterName, int parameterValue) =>
        Console.WriteLine($"analytics: {name} {parameterName}={parameterValue}");
}
