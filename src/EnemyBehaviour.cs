/*
 * Moves an enemy straight at the player at speed units per second once it follows. Following
 * latches: once ForceFollow or a distance within range (4 by default) sets it, it stays on, even
 * if the player escapes or ForceFollow is cleared. Stop freezes the enemy without resetting it,
 * and Restart resumes the chase. The player is found in Start, so one must exist by then.
 */
using UnityEngine;

namespace Ixtevel.Yellow
{
    /// <summary>
    /// Walks toward the player: at once when ForceFollow, otherwise once the player comes within range.
    /// </summary>
    public class EnemyBehaviour : MonoBehaviour
    {
        [SerializeField]
        private float speed = 2f;

        [SerializeField]
        private float range = 4f;

        public bool ForceFollow { get; set; }

        private PlayerBehaviour player;
        private bool isFollowing = false;
        private bool isStopped = false;

        public void Stop()
        {
            isStopped = true;
        }

        public void Restart()
        {
            isStopped = false;
        }

        private void Start()
        {
            player = FindObjectOfType<PlayerBehaviour>();
        }

        private void Update()
        {
            if (isStopped)
            {
                return;
            }

            isFollowing |= ForceFollow || Vector3.Distance(player.transform.position, transform.position) <= range;
            if (isFollowing)
            {
                transform.position = Vector3.MoveTowards(transform.position, player.transform.position, speed * Time.deltaTime);
            }
        }
    }
}
