/*
 * Writes the player's data to Firebase Realtime Database under users/ and the device identifier:
 * each SaveScore pushes a new child under scores with the follower count, distance and duration,
 * so earlier scores are kept, and UpdateUserFinishTutorial sets finishTutorial to true. The
 * reference is made in Awake, so both calls must come after it; the object survives scene loads.
 */
using System.Collections.Generic;
using Firebase.Database;
using UnityEngine;

namespace Ixtevel.Yellow
{
    /// <summary>
    /// Firebase Realtime Database: the user's record, keyed by the device, kept across scenes.
    /// </summary>
    public class DatabaseHandler : MonoBehaviour
    {
        private DatabaseReference user;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            user = FirebaseDatabase.DefaultInstance.RootReference.Child("users").Child(SystemInfo.deviceUniqueIdentifier);
        }

        public void SaveScore(int followerCount, float distance, float duration)
        {
            user.Child("scores").Push().SetValueAsync(new Dictionary<string, object>
            {
                { "followerCount", followerCount },
                { "distance", distance },
                { "duration", duration },
            });
        }

        public void UpdateUserFinishTutorial()
        {
            user.Child("finishTutorial").SetValueAsync(true);
        }
    }
}
