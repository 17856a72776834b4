/*
 * Shows the settings panel by fading its CanvasGroup's alpha to 1 over half a second.
 */
using DG.Tweening;
using UnityEngine;

namespace Ixtevel.Yellow
{
    /// <summary>
    /// Settings panel.
    /// </summary>
    public class SettingView : MonoBehaviour
    {
        public void Show()
        {
            GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
        }
    }
}
