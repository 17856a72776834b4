using DG.Tweening;
using UnityEngine;

namespace Ixtevel.Yellow
{
    /// <summary>
    /// Curtain over the screen for scene changes: hidden means the screen is covered.
    /// </summary>
    public class Cover : MonoBehaviour
    {
        public void SetHiden()
        {
            GetComponent<CanvasGroup>().alpha = 1f;
        }

        public Tween ShowAnimate(float duration)
        {
            return GetComponent<CanvasGroup>().DOFade(0f, duration);
        }

        public Tween HideAnimate(float duration)
        {
            return GetComponent<CanvasGroup>().DOFade(1f, duration);
        }
    }
}
