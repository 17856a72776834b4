/*
 * Runs one round of the main game. Awake decides whether an interstitial follows the round, fills
 * shuffled stacks of enemy spawn points and animator controllers, spawns 15 followers and the
 * opening enemies, and fades the cover in. While the player lives, Update sums play time and
 * distance, and each follow spawns a replacement follower plus the next enemy. On death the score
 * is logged and saved and the result buttons are wired. Leaving then reloads this scene, after an
 * ad when one is due, or returns to the title.
 */
using System;
using System.Linq;
using Firebase.Analytics;
using GoogleMobileAds.Api;
using DG.Tweening;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Ixtevel.Yellow
{
    public class MainSceneManager : MonoBehaviour
    {
        /// <summary>
        /// Minimum gap between a new follower and any enemy that is not force-following, checked in
        /// CreateFollower.
        /// </summary>
        const float EnemyAndFollowerDistance = 1.0f;
        const float EnemyAndEnemyDistance = 2.0f;
        /// <summary>
        /// Minimum gap between a new follower and every existing one, so followers sit further from
        /// each other than from enemies.
        /// </summary>
        const float FollowerAndFollowerDistance = 3.0f;

        [SerializeField]
        private EnemyBehaviour enemyPrefab = null;

        [SerializeField]
        private TargetLight targetLightPrefab = null;

        [SerializeField]
        private FollowerBehaviour followerPrefab = null;

        [SerializeField]
        private Collider2D areaTrigger = null;

        [SerializeField]
        private PlayerBehaviour player = null;

        [SerializeField]
        private ResultView resultView = null;

        [SerializeField]
        private Text followerCountText = null;

        [SerializeField]
        private bool generateAllEnemy = false;

        /// <summary>
        /// Spawn points and controllers are popped together, one of each per enemy, so both stacks
        /// shrink at the same rate.
        /// </summary>
        private Stack<Vector3> positionCandidates;

        private Stack<RuntimeAnimatorController> animators;

        private InterstitialAd interstitial;

        /// <summary>
        /// Play time in seconds and total path length, both summed each frame in Update until the
        /// player dies, then saved and shown on the result view.
        /// </summary>
        private float duration = 0f;
        private float distance = 0f;
        private int followerCount = 0;
        private Vector3 lastPlayerPosition;
        private bool isFinishedAd = false;
        /// <summary>
        /// Decided once in Awake; PrepareAd, ShowAdCoroutine and OnDestroy all check it.
        /// </summary>
        private bool needAd = false;

        public void Awake()
        {
            var adHandler = FindObjectOfType<AdHandler>();
            // Without an AdHandler in any loaded scene, no ad is requested for this round.
            if (adHandler == null)
            {
                needAd = false;
            }
            else
            {
                needAd = adHandler.TryAndCheckShowAd();
            }

            if (needAd)
            {
                PrepareAd();
            }

            FirebaseAnalytics.SetCurrentScreen("Main", "MainSceneManager");

            positionCandidates = new Stack<Vector3>(FindObjectOfType<EnemyPositions>().LoadEnemyPositionsRandomOrder());
            // Ordering by fresh GUIDs shuffles the controllers, so each round pairs spawn points
            // with a random look.
            animators = new Stack<RuntimeAnimatorController>(Resources.LoadAll<RuntimeAnimatorController>("AnimatorController").OrderBy(it => Guid.NewGuid()));

            if (positionCandidates.Count() != animators.Count())
            {
                Debug.Log("Positions and Animators count is not same.k");
            }

            // create follower
            for (var i = 0; i < 15; i++)
            {
                CreateFollower();
            }

            // create enemy
            if (generateAllEnemy)
            {
                // 指定数全てを生成
                while (true)
                {
                    if (animators.Any())
                    {
                        StartCoroutine(CreateEnemy(animators.Pop(), positionCandidates.Pop(), false));
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                // One force-following enemy plus 15 ordinary ones pops 16 entries from each stack,
                // so both must hold at least 16.
                StartCoroutine(CreateEnemy(animators.Pop(), positionCandidates.Pop(), true));
                for (var i = 0; i < 15; i++)
                {
                    StartCoroutine(CreateEnemy(animators.Pop(), positionCandidates.Pop(), false));
                }
            }

            lastPlayerPosition = player.transform.position;
            followerCountText.text = followerCount.ToString();

            FindObjectOfType<Cover>().SetHiden();
            FindObjectOfType<Cover>().ShowAnimate(1.0f);
            FindObjectOfType<BgmManager>().PlayMain();
            player.SetDeadCallback(OnDeadPlayer);
        }

        /// <summary>
        /// Called through the player's dead callback. The score is the follower count, and saving
        /// is skipped when no DatabaseHandler exists.
        /// </summary>
        private void OnDeadPlayer()
        {
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventPostScore, FirebaseAnalytics.ParameterScore, followerCount);
            var databaseHandler = FindObjectOfType<DatabaseHandler>();
            if (databaseHandler != null)
            {
                databaseHandler.SaveScore(followerCount, distance, duration);
            }

            resultView.NextButton.onClick.AddListener(() =>
            {
                FindObjectOfType<SeManager>().PlayDecision();
                FindObjectOfType<BgmManager>().FadeOutCurrent();
                FindObjectOfType<Cover>().HideAnimate(0.75f);

                // With an ad pending, ShowAdCoroutine waits for the ad and then reloads main
                // itself.
                if (needAd)
                {
                    StartCoroutine(ShowAdCoroutine());
                }
                else
                {
                    StartCoroutine(LoadSceneCoroutine("main"));
                }
            });

            resultView.TitleButton.onClick.AddListener(() =>
            {
                FindObjectOfType<SeManager>().PlayDecision();
                FindObjectOfType<BgmManager>().FadeOutCurrent();
                FindObjectOfType<Cover>().HideAnimate(0.75f);
                StartCoroutine(LoadSceneCoroutine("title"));
            });

            resultView.Show(distance, duration, followerCount);
        }

        private IEnumerator LoadSceneCoroutine(string sceneName)
        {
            // The 0.75 s matches the value both result buttons pass to Cover.HideAnimate before
            // starting this coroutine.
            yield return new WaitForSeconds(0.75f);
            SceneManager.LoadScene(sceneName);
        }

        void Update()
        {
            if (player.IsDead)
            {
                // ゲームオーバー
                return;
            }

            // 時間計測
            duration += Time.deltaTime;

            // 移動距離計測
            distance += Vector3.Distance(lastPlayerPosition, player.transform.position);
            // Moving the anchor every frame makes distance the summed path length, not
            // straight-line displacement; e.g. walking 3 units out and 3 back adds 6.
            lastPlayerPosition = player.transform.position;
        }

        /// <summary>
        /// Each follow spawns one replacement follower, bumps the score, and adds one more enemy
        /// while animators remain, so the field grows with the score.
        /// </summary>
        private void OnFollowingStart()
        {
            CreateFollower();
            followerCount++;
            followerCountText.text = followerCount.ToString();

            // 次のEnemy生成
            if (animators.Any())
            {
                // Only animators is checked, so this relies on positionCandidates holding at least
                // as many entries.
                StartCoroutine(CreateEnemy(animators.Pop(), positionCandidates.Pop(), false));
            }
        }

        /// <summary>
        /// ゲームエリア内ランダム座標を生成
        /// </summary>
        private Vector2 CreateRandomPositionInBounds(Bounds bounds)
        {
            return new Vector2(
                UnityEngine.Random.Range(bounds.min.x, bounds.max.x),
                UnityEngine.Random.Range(bounds.min.y, bounds.max.y)
            );
        }

        /// <summary>
        /// Shows a target light at the spawn point, waits, then places the enemy with its
        /// controller in the Walk state and removes the light. Callers use StartCoroutine, so
        /// spawns overlap rather than queue.
        /// </summary>
        private IEnumerator CreateEnemy(RuntimeAnimatorController runtimeAnimator, Vector3 position, bool forceFollow)
        {
            //位置を予告する
            TargetLight targetLight = Instantiate(targetLightPrefab, position, Quaternion.identity);
            yield return targetLight.Show(0.25f);
            yield return new WaitForSeconds(0.5f);

            EnemyBehaviour enemy = Instantiate(enemyPrefab, position, Quaternion.identity);
            enemy.ForceFollow = forceFollow;

            var animator = enemy.GetComponent<Animator>();
            animator.runtimeAnimatorController = runtimeAnimator;
            animator.Play("Walk");

            yield return targetLight.Hide(0.25f);
            Destroy(targetLight.gameObject);
        }

        /// <summary>
        /// スライムを生成する
        /// </summary>
        private FollowerBehaviour CreateFollower()
        {
            Vector2 position;

            var playerPosition = player.transform.position;
            // Takes the follower and enemy positions once; the sampling loop below tests
            // candidates only against these.
            var followers = FindObjectsOfType<FollowerBehaviour>().Select(it => it.transform.position).ToArray();
            var enemies = FindObjectsOfType<EnemyBehaviour>().Where(it => it.ForceFollow == false).Select(it => it.transform.position).ToArray();

            // Draws random points until one lies more than 3 units from every follower and more
            // than 1 from every non-forced enemy.
            while (true)
            {
                position = CreateRandomPositionInBounds(areaTrigger.bounds);

                // スライムとの位置重複チェック
                if (followers.Any(it => Vector3.Distance(it, position) <= FollowerAndFollowerDistance))
                {
                    continue;
                }

                // Enemyとの位置重複チェック
                if (enemies.Any(it => Vector3.Distance(it, position) <= EnemyAndFollowerDistance))
                {
                    continue;
                }

                break;
            }

            FollowerBehaviour follower = Instantiate(followerPrefab, position, Quaternion.identity);
            follower.OnFollowStart = OnFollowingStart;

            var spriteRenderer = follower.GetComponent<SpriteRenderer>();
            spriteRenderer.color = Color.clear;
            spriteRenderer.DOColor(Color.white, 1.0f);

            return follower;
        }

        /// <summary>
        /// Loads the interstitial at scene start, so it has the whole round to load before
        /// ShowAdCoroutine checks it.
        /// </summary>
        private void PrepareAd()
        {
            if (!needAd)
            {
                return;
            }

            interstitial = new InterstitialAd("YOUR_ADMOB_INTERSTITIAL_UNIT_ID");
            AdRequest request = new AdRequest.Builder().Build();
            interstitial.LoadAd(request);
            interstitial.OnAdClosed += HandleOnAdClosed;
        }

        private IEnumerator ShowAdCoroutine()
        {
            if (!needAd)
            {
                yield break;
            }

            yield return new WaitForSeconds(0.5f);

            // If loading has not finished, the ad is skipped and the scene reloads directly.
            if (interstitial.IsLoaded())
            {
                interstitial.Show();
                // Waits until HandleOnAdClosed fires, so the reload does not start while the ad is
                // on screen.
                yield return new WaitUntil(() => isFinishedAd);
            }

            yield return StartCoroutine(LoadSceneCoroutine("main"));
        }

        private void OnDestroy()
        {
            if (needAd && interstitial != null)
            {
                interstitial.OnAdClosed -= HandleOnAdClosed;
                interstitial.Destroy();
            }
        }

        private void HandleOnAdClosed(object sender, EventArgs args)
        {
            isFinishedAd = true;
        }
    }
}
