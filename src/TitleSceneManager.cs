/*
 * Drives the title screen. The start and tutorial buttons play a sound, fade the BGM and close the
 * cover before loading their scene, and the settings button opens its view. Players who have not
 * finished the tutorial are sent straight to it from Start. Otherwise the title character walks
 * through shuffled enemy spawn points in an endless loop as background motion.
 */
using System.Linq;
using Firebase.Analytics;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Ixtevel.Yellow
{
    public class TitleSceneManager : MonoBehaviour
    {
        [SerializeField]
        private Button startButton = null;

        [SerializeField]
        private Button tutorialButton = null;

        [SerializeField]
        private Button settingButton = null;

        [SerializeField]
        private SettingView settingView = null;

        [SerializeField]
        private SpriteRenderer player = null;

        [SerializeField]
        private float velocity = 1f;

        private void Awake()
        {
            startButton.onClick.AddListener(() => {
                StartCoroutine(LoadStartScene("main"));
            });

            tutorialButton.onClick.AddListener(() => {
                StartCoroutine(LoadStartScene("tutorial"));
            });

            settingButton.onClick.AddListener(() => {
                settingView.Show();
            });

            FirebaseAnalytics.SetCurrentScreen("Title", "TitleSceneManager");
        }

        private IEnumerator Start()
        {
            if (!PreferenceWrapper.HasFinishedTutorial())
            {
                SceneManager.LoadScene("tutorial");
                yield break;
            }

            FindObjectOfType<Cover>().ShowAnimate(1.0f);

            while (true)
            {
                // A fresh shuffled order is loaded each time the previous one is used up, so every
                // lap takes a new route.
                var positions = new Stack<Vector3>(FindObjectOfType<EnemyPositions>().LoadEnemyPositionsRandomOrder());

                while (positions.Any())
                {
                    var targetPosition = positions.Pop();
                    var currentPosition = player.transform.position;

                    // Dividing distance by velocity keeps the speed constant; e.g. 3 units at
                    // velocity 1.5 gives a 2 s linear move.
                    var duration = (Vector3.Distance(targetPosition, currentPosition) / velocity);

                    yield return player.transform
                        .DOMove(targetPosition, duration: duration, snapping: false).SetEase(Ease.Linear).WaitForCompletion();
                }
            }
        }

        private IEnumerator LoadStartScene(string sceneName)
        {
            FindObjectOfType<SeManager>().PlayDecision();
            FindObjectOfType<BgmManager>().FadeOutCurrent();

            // Delays loading so the sound, BGM fade and cover animation have time to play first.
            yield return new WaitForSeconds(0.5f);
            yield return FindObjectOfType<Cover>().HideAnimate(1);
            yield return new WaitForSeconds(1);

            SceneManager.LoadScene(sceneName);
        }
    }
}
