/*
 * Plays the decision clip as a one-shot on its AudioSource, so quick repeats overlap instead of
 * cutting each other off; it survives scene loads.
 */
using UnityEngine;

namespace Ixtevel.Yellow
{
    /// <summary>
    /// Sound effects, kept across scenes.
    /// </summary>
    public class SeManager : MonoBehaviour
    {
        [SerializeField]
        private AudioSource audioSource = null;

        [SerializeField]
        private AudioClip decision = null;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void PlayDecision()
        {
            audioSource.PlayOneShot(decision);
        }
    }
}
