/*
 * Keeps whether the tutorial is done as 1 under one PlayerPrefs key; an absent key reads as 0, so
 * not done, and FinishTutorial writes to disk at once.
 */
using UnityEngine;

namespace Ixtevel.Yellow
{
    /// <summary>
    /// The saved preferences.
    /// </summary>
    public static class PreferenceWrapper
    {
        private const string FinishedTutorialKey = "FinishedTutorial";

        public static bool HasFinishedTutorial()
        {
            return PlayerPrefs.GetInt(FinishedTutorialKey, 0) == 1;
        }

        public static void FinishTutorial()
        {
            PlayerPrefs.SetInt(FinishedTutorialKey, 1);
            PlayerPrefs.Save();
        }
    }
}
