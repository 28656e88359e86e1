/*
 * Runs a falling-balloon mini-game in which each balloon shows a random capital letter and is
 * popped by moving the mouse pointer over it. Init must run first, because it finds the score
 * label under "TheCanvas" and resets the score. StartGame then sets the running flag and starts a
 * spawn loop that speeds up over time, and Update also spawns a balloon whenever the holder is
 * empty. Each balloon gets its own MoveBalloon coroutine that reads the shared speed every frame.
 * GameOver clears the flag, which ends every loop on its next step, and returns the score.
 */
using System.Collections;
using System.Collections.Generic;
using Challenges.Scripts;
using TMPro;
using UnityEngine;

namespace Challenges.Managers
{
    public class ChallengeHover01Script : MonoBehaviour
    {
        public GameObject balloonPrefab;
        public Transform balloonsHolder;
        /// <summary>
        /// Seconds between timed spawns; after each wait it drops by 0.1 down to a floor of 1, so
        /// 5, 4.9, 4.8 and so on, reaching 1 after 40 spawns.
        /// </summary>
        private float _spawnInterval = 5f;
        /// <summary>
        /// Fall speed in local units per second; it rises by 2 per spawn step and is read live, so
        /// balloons already falling speed up too.
        /// </summary>
        private float _balloonSpeed = 40f;
        private TextMeshProUGUI _scoreText;
        private bool _isGameRunning = false;
        private int Score { get; set; }

        void Start()
        {
            Debug.Log("ChallengeHover01Script Start");
        }

        void Update()
        {
            // Keeps at least one balloon on screen between timed spawns, for example right after
            // the only balloon is popped.
            if (balloonsHolder.childCount == 0 && _isGameRunning)
            {
                SpawnBalloon();
            }
        }

        public void Init()
        {
            GameObject theCanvas = GameObject.Find("TheCanvas");
            if (theCanvas != null)
            {
                Transform scoreTransform = theCanvas.transform.Find("Score");
                if (scoreTransform != null)
                {
                    _scoreText = scoreTransform.GetComponent<TextMeshProUGUI>();
                    Score = 0;
                    _scoreText.text = "Score : " + Score.ToString();
                }
                else
                {
                    Debug.LogError("Score object not found in Canvas");
                }
            }
            else
            {
                Debug.LogError("Canvas not found");
            }
        }

        public void StartGame()
        {
            _isGameRunning = true;
            StartCoroutine(SpawnBalloons());
        }

        IEnumerator SpawnBalloons()
        {
            while (_isGameRunning)
            {
                SpawnBalloon();
                yield return new WaitForSeconds(_spawnInterval);
                _spawnInterval = Mathf.Max(1f, _spawnInterval - 0.1f);
                _balloonSpeed += 2f;
            }
        }


        void SpawnBalloon()
        {
            GameObject balloon = Instantiate(balloonPrefab, balloonsHolder);
            // Integer Random.Range excludes its upper bound, so x runs from -400 to 399; the
            // balloon starts at y 300 and falls until y reaches -300.
            balloon.transform.localPosition = new Vector3(Random.Range(-400, 400), 300, 0);
            balloon.transform.localScale = Vector3.one * Random.Range(0.5f, 1f);
            balloon.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(-30, 30));

            // Codes 65 to 90, since 91 is excluded, which cast to char give 'A' to 'Z'.
            int randomLetter = Random.Range(65, 91);
            TextMeshProUGUI balloonText = balloon.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            balloonText.text = ((char)randomLetter).ToString();
            balloonText.color = ChallengeUtility.Colors[Random.Range(0, ChallengeUtility.Colors.Count)];
            StartCoroutine(MoveBalloon(balloon));
        }

        IEnumerator MoveBalloon(GameObject balloon)
        {
            while (_isGameRunning && balloon.transform.localPosition.y > -300)
            {
                balloon.transform.localPosition += Vector3.down * (_balloonSpeed * Time.deltaTime);

                // The hover test runs every frame while the balloon falls, so the pointer only
                // needs to cross it once.
                if (IsMouseOverBalloons(balloon.GetComponent<Collider2D>()))
                {
                    AudioManager.Instance.PlaySound("GreatSFX");
                    Destroy(balloon);
                    // Pre-increment, so the label shows the score after this pop.
                    _scoreText.text = "Score : " + (++Score).ToString();
                    yield break;
                }
                yield return null;
            }
            // If the game stopped mid-fall, the balloon is left in place and no heart is lost.
            if (!_isGameRunning) yield break;
            Destroy(balloon);
            // A balloon that reached y -300 without being hovered costs one heart, through a
            // message to the ChallengeInit component on this object.
            gameObject.GetComponent<ChallengeInit>().SendMessage("DecreaseHearts");
        }

        bool IsMouseOverBalloons(Collider2D theCollider)
        {
            if (!_isGameRunning) return false;
            return RectTransformUtility.RectangleContainsScreenPoint(theCollider.GetComponent<RectTransform>(), Input.mousePosition);
        }

        public int GameOver()
        {
            // Clearing the flag ends SpawnBalloons and every MoveBalloon loop, and makes
            // IsMouseOverBalloons return false.
            _isGameRunning = false;
            return Score;
        }
    }
}
