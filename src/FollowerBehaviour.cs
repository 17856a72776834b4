/*
 * Makes a slime join the player once within reachDistance (1 unit by default): the join happens
 * once, adds one to the player's FollowingCount and fires OnFollowStart. From then on it moves
 * toward the player at speed (5 units a second) whenever more than followDistance away, including
 * on the join frame itself. The player is found in Start, so one must exist then.
 */
using System;
using UnityEngine;

namespace Ixtevel.Yellow
{
    /// <summary>
    /// A little slime: once the player comes within reach it follows the player for good.
    /// </summary>
    public class FollowerBehaviour : MonoBehaviour
    {
        [SerializeField]
        private float reachDistance = 1f;

        [SerializeField]
        private float followDistance = 0.8f;

        [SerializeField]
        private float speed = 5f;

        public Action OnFollowStart;

        private PlayerBehaviour player;
        private bool isFollowing = false;

        private void Start()
        {
            player = FindObjectOfType<PlayerBehaviour>();
        }

        private void Update()
        {
            var distance = Vector3.Distance(player.transform.position, transform.position);
            if (!isFollowing)
            {
                if (distance > reachDistance)
                {
                    return;
                }

                isFollowing = true;
                player.FollowingCount++;
                OnFollowStart?.Invoke();
            }

            // Trails the player, keeping a small gap.
            if (distance > followDistance)
            {
                transform.position = Vector3.MoveTowards(transform.position, player.transform.position, speed * Time.deltaTime);
            }
        }
    }
}
