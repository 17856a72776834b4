/*
 * Runs the first-play tutorial as a fixed sequence of phases. PhaseCoroutine plays each phase's
 * intro and then waits until currentPhase moves past it; Update advances the drag phase, and each
 * later phase coroutine advances itself at its end. The phases teach dragging a set distance,
 * collecting followers placed at marker children, and escaping enemies that start stopped and are
 * then released, until the player dies; a closing title card follows. Finishing records completion
 * in preferences and, when present, the database, then loads the main scene.
 */
using System;
using System.Linq;
using DG.Tweening;
using Firebase.Analytics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Ixtevel.Yellow
{
    public class TutorialSceneManager : MonoBehaviour
    {
        /// <summary>
        /// Phaze0 is dragging, Phaze1 collecting, Phaze2 escaping, Phaze3 the closing card and
        /// Phaze4 done; the phase only ever moves forward.
        /// </summary>
        private enum Phase
        {
            Phaze0,
            Phaze1,
            Phaze2,
            Phaze3,
            Phaze4
        }

        [SerializeField]
        private PlayerBehaviour player = null;

        [SerializeField]
        private CanvasGroup messageArea = null;

        [SerializeField]
        private Text messageText = null;

        [SerializeField]
        private SpriteRenderer fingerSprite = null;

        [SerializeField]
        private Transform fingerStart = null;

        [SerializeField]
        private Transform fingerEnd = null;

        [SerializeField]
        private EnemyBehaviour enemyPrefab = null;

        [SerializeField]
        private FollowerBehaviour followerPrefab = null;

        [SerializeField]
        private TargetLight targetLightPrefab = null;

        [SerializeField]
        private Collider2D areaTrigger = null;

        /// <summary>
        /// Each child SpriteRenderer marks one follower spawn point; their count is also the
        /// collect target shown by OnFollowStart.
        /// </summary>
        [SerializeField]
        private Transform followerPositionsParent = null;

        /// <summary>
        /// Each child SpriteRenderer marks one enemy spawn point for Phase2, which needs at least
        /// as many animator controllers as children.
        /// </summary>
        [SerializeField]
        private Transform EnemyPositionsParent = null;

        [SerializeField]
        private Text followerCountText = null;

        [SerializeField]
        private Text statusText = null;

        [SerializeField]
        private Text titleText = null;

        [SerializeField]
        private Cover cover = null;

        /// <summary>
        /// Distance the player must drag in Phase0, in world units, before Update advances to
        /// Phaze1.
        /// </summary>
        private float phase0Distance = 20f;
        private float totalDistance = 0f;
        private Vector3 lastPlayerPosition;

        private Phase currentPhase;
        private int followerCount = 0;

        private void Awake()
        {
            FirebaseAnalytics.SetCurrentScreen("Tutorial", "TutorialSceneManager");

            if (PreferenceWrapper.HasFinishedTutorial())
            {
                FirebaseAnalytics.LogEvent("tutorial_re_begin");
            }
            else
            {
                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventTutorialBegin);
            }
        }

        private void Start()
        {
            lastPlayerPosition = player.transform.position;

            StartCoroutine(PhaseCoroutine());
            // Phaze0 is the enum default, and Phase0 yields before any phase check, so setting it
            // after StartCoroutine still applies in time.
            currentPhase = Phase.Phaze0;

            FindObjectOfType<BgmManager>().PlayMain();
        }

        private void Update()
        {
            if (currentPhase == Phase.Phaze0)
            {
                // Distance is counted only during Phaze0, as path length summed frame by frame.
                totalDistance += Vector3.Distance(lastPlayerPosition, player.transform.position);
                lastPlayerPosition = player.transform.position;

                float diff = Mathf.Max(phase0Distance - totalDistance, 0f);
                // Shows the remaining distance clamped at 0; e.g. after 12.34 travelled it shows
                // 残り7.7m.
                statusText.text = $"残り{diff:0.0}m";

                // The comparison is strictly greater, so exactly 20 does not yet advance the
                // phase.
                if (currentPhase == Phase.Phaze0 && totalDistance > phase0Distance)
                {
                    currentPhase = Phase.Phaze1;
                }
            }

            // The Android back button returns to the title for players who finished the tutorial
            // before; otherwise it quits, since the title would send them back here.
            if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
            {
                if (PreferenceWrapper.HasFinishedTutorial())
                {
                    SceneManager.LoadScene("title");
                }
                else
                {
                    Application.Quit();
                }
            }
        }

        /// <summary>
        /// Each phase method runs its intro, then WaitWhile holds until Update or the phase itself
        /// advances currentPhase, with a 0.5 s pause between phases.
        /// </summary>
        private IEnumerator PhaseCoroutine()
        {
            yield return Phase0();
            yield return new WaitWhile(() => currentPhase == Phase.Phaze0);
            yield return new WaitForSeconds(0.5f);
            yield return Phase1();
            yield return new WaitWhile(() => currentPhase == Phase.Phaze1);
            yield return new WaitForSeconds(0.5f);
            yield return Phase2();
            yield return new WaitWhile(() => currentPhase == Phase.Phaze2);
            yield return new WaitForSeconds(0.5f);
            yield return Phase3();
            yield return new WaitWhile(() => currentPhase == Phase.Phaze3);
            yield return new WaitForSeconds(0.5f);

            // Checked before FinishTutorial, so a replay logs a separate event from a first
            // completion.
            if (PreferenceWrapper.HasFinishedTutorial())
            {
                FirebaseAnalytics.LogEvent("tutorial_re_complete");
            }
            else
            {
                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventTutorialComplete);
            }
            PreferenceWrapper.FinishTutorial();

            var databaseHandler = FindObjectOfType<DatabaseHandler>();
            if (databaseHandler != null)
            {
                databaseHandler.UpdateUserFinishTutorial();
            }

            SceneManager.LoadScene("main");
        }

        private IEnumerator Phase0()
        {
            messageText.text = "ドラッグで動くよ！\n画面のどこでもいいからドラッグ！";

            fingerSprite.DOFade(1.0f, 0.5f);
            yield return messageArea.DOFade(1.0f, 0.5f).WaitForCompletion();

            // Replays the 2 s finger swipe until Update leaves Phaze0; the loop exits only after
            // the current swipe completes.
            while (currentPhase == Phase.Phaze0)
            {
                fingerSprite.transform.localPosition = fingerStart.transform.localPosition;
                yield return
                    fingerSprite.transform.DOLocalMove(fingerEnd.localPosition, 2f).WaitForCompletion();
            }

            statusText.DOColor(Color.clear, 0.5f);
            fingerSprite.DOFade(0.0f, 0.5f);
            yield return messageArea.DOFade(0f, 0.5f).WaitForCompletion();
            statusText.text = string.Empty;
            totalDistance = 0f;
        }

        private IEnumerator Phase1() 
        {
            statusText.DOColor(Color.white, 0.5f);
            followerCountText.color = Color.clear;
            messageText.text = "小さなスライムを集めよう！";

            // Captured before spawning, so the wait below counts only followers gained in this
            // phase; e.g. 0 before and 4 markers means waiting for 4.
            var currentFollowerCount = player.FollowingCount;

            yield return messageArea.DOFade(1.0f, 0.5f).WaitForCompletion();

            var positions = followerPositionsParent.GetComponentsInChildren<SpriteRenderer>().Select(it => it.transform.position).ToArray();
            foreach (var position in positions)
            {
                CreateFollower(position);
            }

            yield return new WaitForSeconds(3f);

            yield return messageArea.DOFade(0f, 0.5f).WaitForCompletion();
            yield return followerCountText.DOColor(Color.white, 0.5f);

            yield return new WaitWhile(() => player.FollowingCount < currentFollowerCount + positions.Length);

            statusText.DOColor(Color.clear, 0.5f);
            yield return followerCountText.DOColor(Color.clear, 0.5f);
            statusText.text = string.Empty;
            currentPhase = Phase.Phaze2;
        }

        private IEnumerator Phase2()
        {
            messageText.text = "敵が現れた！にげろ！\n逃げながらスライムを集めよう！";

            yield return messageArea.DOFade(1.0f, 0.5f).WaitForCompletion();

            // Followers are spawned again at the same markers for the escape phase.
            var positions = followerPositionsParent.GetComponentsInChildren<SpriteRenderer>().Select(it => it.transform.position).ToArray();
            foreach (var position in positions)
            {
                CreateFollower(position);
            }

            var animators = Resources.LoadAll<RuntimeAnimatorController>("AnimatorController");
            int index = 0;
            var enemyPositions = EnemyPositionsParent.GetComponentsInChildren<SpriteRenderer>().Select(it => it.transform.position).ToArray();
            foreach (var position in enemyPositions)
            {
                // Controllers are taken in load order, one per enemy marker; the enemies arrive
                // stopped (see CreateEnemy).
                StartCoroutine(CreateEnemy(animators[index++], position, false));
            }

            // Restart below reaches only enemies already instantiated, so this delay plus the fade
            // must outlast each enemy's light-and-0.5 s spawn sequence.
            yield return new WaitForSeconds(2.5f);

            yield return messageArea.DOFade(0f, 0.5f).WaitForCompletion();

            foreach (var enemy in FindObjectsOfType<EnemyBehaviour>())
            {
                enemy.Restart();
            }

            // The phase ends only when the player dies, so the tutorial expects a loss here.
            yield return new WaitUntil(() => player.IsDead);
            currentPhase = Phase.Phaze3;
        }

        private IEnumerator Phase3()
        {
            yield return new WaitForSeconds(2.5f);

            yield return cover.ShowAnimate(1.0f).WaitForCompletion();

            messageText.text = "敵から逃げながら\nスライムを集めよう！";

            yield return messageArea.DOFade(1.0f, 0.5f).WaitForCompletion();

            yield return new WaitForSeconds(2.5f);

            yield return messageArea.DOFade(0f, 0.5f).WaitForCompletion();

            yield return new WaitForSeconds(0.5f);

            yield return titleText.DOFade(1f, 0.5f).WaitForCompletion();

            // The BGM fades while the title card shows; setting Phaze4 then lets PhaseCoroutine
            // finish.
            FindObjectOfType<BgmManager>().FadeOutCurrent();

            yield return new WaitForSeconds(2.5f);
            currentPhase = Phase.Phaze4;
        }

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

            // Unlike in the main scene, enemies are created stopped and start moving only when
            // Phase2 calls Restart.
            enemy.Stop();

            yield return targetLight.Hide(0.25f);
            Destroy(targetLight.gameObject);
        }

        /// <summary>
        /// スライムを生成する
        /// </summary>
        private FollowerBehaviour CreateFollower(Vector2 position)
        {
            FollowerBehaviour follower = Instantiate(followerPrefab, position, Quaternion.identity);
            // Wired to OnFollowStart so the counter shown to the player updates on each follow.
            follower.OnFollowStart = OnFollowStart;

            var spriteRenderer = follower.GetComponent<SpriteRenderer>();
            spriteRenderer.color = Color.clear;
            spriteRenderer.DOColor(Color.white, 1.0f);

            return follower;
        }

        private void OnFollowStart()
        {
            followerCount++;
            followerCountText.text = followerCount.ToString();
            // Remaining is the marker count minus followers so far; e.g. 5 markers and 3 followed
            // shows 残り2.
            var diff = followerPositionsParent
                .GetComponentsInChildren<SpriteRenderer>().Count() - followerCount;
            statusText.text =  $"残り{diff}";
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
    }
}
