using DG.Tweening;
using UnityEngine;

namespace Ixtevel.Yellow
{
    /// <summary>
    /// Warning light where an enemy is about to appear.
    /// </summary>
    public class TargetLight : MonoBehaviour
    {
        public Tween Show(float duration)
        {
            return GetComponent<SpriteRenderer>().DOFade(1f, duration);
        }

        public Tween Hide(float duration)
        {
            return GetComponent<SpriteRenderer>().DOFade(0f, duration);
        }
    }
}
