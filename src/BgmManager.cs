using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Ixtevel.Yellow
{
    /// <summary>
    /// Background music, kept across scenes. Its fields are serialized, so it works before its Awake.
    /// </summary>
    public class BgmManager : MonoBehaviour
    {
        [SerializeField]
        private AudioSource audioSource = null;

        [SerializeField]
        private AudioClip main = null;

        // Shorter than the shortest wait before a scene switch, so the next scene's music is not stopped.
        [SerializeField]
        private float fadeDuration = 0.5f;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void PlayMain()
        {
            audioSource.clip = main;
            audioSource.loop = true;
            audioSource.volume = 1f;
            audioSource.Play();
        }

        public void FadeOutCurrent()
        {
            StartCoroutine(FadeOut());
        }

        private IEnumerator FadeOut()
        {
            yield return audioSource.DOFade(0f, fadeDuration).WaitForCompletion();
            audioSource.Stop();
        }
    }
}
