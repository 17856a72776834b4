/*
 * Initialises the ads SDK, keeps itself alive across scene loads, and paces interstitials with a
 * random score added on each call.
 */
using GoogleMobileAds.Api;
using UnityEngine;

namespace Ixtevel.Yellow
{
    /// <summary>
    /// Admob制御
    /// </summary>
    public class AdHandler : MonoBehaviour
    {
        // 広告表示確率が低下する値
        private float value;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            MobileAds.Initialize("YOUR_ADMOB_APP_ID");
        }

        public bool TryAndCheckShowAd()
        {
            // Each call adds 0.1 to 0.2; e.g. 0.95 + 0.15 = 1.1, so it returns true and keeps 0.1
            // as carry.
            value += 0.1f * UnityEngine.Random.value + 0.1f;
            if (value > 1)
            {
                value--;
                return true;
            }

            return false;
        }
    }
}
