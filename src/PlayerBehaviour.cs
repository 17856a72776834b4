using System;
using System.Linq;
using UnityEngine;

namespace Ixtevel.Yellow
{
    /// <summary>
    /// The player's character: moves with the drag while the pointer is held, counts the followers
    /// gathered, and dies when an enemy reaches it.
    /// </summary>
    public class PlayerBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Collider2D area = null;

        [SerializeField]
        private float hitDistance = 0.5f;

        private Action deadCallback;
        private Vector3? lastPointer;

        public bool IsDead { get; private set; }

        public int FollowingCount { get; set; }

        public void SetDeadCallback(Action callback)
        {
            deadCallback = callback;
        }

        private void Update()
        {
            if (IsDead)
            {
                return;
            }

            // Moves by the pointer's travel since the last frame, so a drag anywhere on the screen works.
            if (Input.GetMouseButton(0))
            {
                var pointer = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                if (lastPointer.HasValue)
                {
                    var bounds = area.bounds;
                    var position = transform.position + (pointer - lastPointer.Value);
                    transform.position = new Vector3(
                        Mathf.Clamp(position.x, bounds.min.x, bounds.max.x),
                        Mathf.Clamp(position.y, bounds.min.y, bounds.max.y),
                        position.z);
                }
                lastPointer = pointer;
            }
            else
            {
                lastPointer = null;
            }

            if (FindObjectsOfType<EnemyBehaviour>().Any(it => Vector3.Distance(it.transform.position, transform.position) <= hitDistance))
            {
                IsDead = true;
                deadCallback?.Invoke();
            }
        }
    }
}
