/*
 * Fills the result texts and fades the panel's CanvasGroup in over 0.5 s; the buttons are only
 * exposed, for the caller to hook up.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Ixtevel.Yellow
{
    /// <summary>
    /// Result panel shown when the player is caught.
    /// </summary>
    public class ResultView : MonoBehaviour
    {
        [SerializeField]
        private Button nextButton = null;

        [SerializeField]
        private Button titleButton = null;

        [SerializeField]
        private Text distanceText = null;

        [SerializeField]
        private Text durationText = null;

        [SerializeField]
        private Text followerCountText = null;

        public Button NextButton => nextButton;

        public Button TitleButton => titleButton;

        public void Show(float distance, float duration, int followerCount)
        {
            // One decimal in the current culture: 12.36 shows as "12.4m", and the duration takes
            // 秒.
            distanceText.text = $"{distance:0.0}m";
            durationText.text = $"{duration:0.0}秒";
            followerCountText.text = followerCount.ToString();
            GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
        }
    }
}
