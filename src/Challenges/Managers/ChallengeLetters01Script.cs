/*
 * Runs a falling-balloon typing game in which each balloon carries a random capital letter and is
 * cleared by typing that letter before it touches the "Ground" object. Init must run first,
 * because it looks up the ground, the exclamation marker and the score label under "TheCanvas".
 * StartGame starts a spawn loop that shortens the interval and raises the shared fall speed.
 * Update spawns a balloon when none is left and passes key presses to TheLetterPressed. Hits and
 * landings both go through DestroyBalloonCoroutine, which marks the balloon with BalloonProcessed,
 * colours it, updates the score or hearts and removes it after a quarter second.
 */
using System.Collections;
using System.Collections.Generic;
using Challenges.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Challenges.Managers
{
    public class ChallengeLetters01Script : MonoBehaviour
    {
        public GameObject balloonPrefab;
        public Transform balloonsHolder;
        private float _spawnInterval = 5f;
        private float _balloonSpeed = 40f;

        private TextMeshProUGUI _scoreText;
        /// <summary>
        /// Checked first in Update, the spawn loop, MoveBalloon and TheLetterPressed, so one
        /// assignment in GameOver stops all of them.
        /// </summary>
        private bool _isGameRunning = false;
        private GameObject _groundObject;
        private GameObject _exclamationObject;
        /// <summary>
        /// Handle to the running exclamation coroutine, kept so that a later wrong press can stop
        /// it.
        /// </summary>
        private Coroutine _exclamation;

        private int Score { get; set; }

        void Start()
        {
            Debug.Log("ChallengeLetters01Script Start");
        }

        void Update()
        {
            if (!_isGameRunning) return;

            if (balloonsHolder.childCount == 0)
            {
                SpawnBalloon();
            }

            // anyKeyDown is also true for keys that type no character; those leave
            // Input.inputString empty and are dropped in TheLetterPressed.
            if (Input.anyKeyDown)
            {
                TheLetterPressed();
            }
        }

        public void Init()
        {
            GameObject theCanvas = GameObject.Find("TheCanvas");
            if (theCanvas != null)
            {
                _groundObject = theCanvas.transform.Find("Ground").gameObject;
                _exclamationObject = theCanvas.transform.Find("Exclamation").gameObject;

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
            balloon.transform.localPosition = new Vector3(Random.Range(-400, 400), 300, 0);
            balloon.transform.localScale = Vector3.one * Random.Range(0.5f, 1f);
            balloon.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(-30, 30));

            // Adds a Rigidbody2D when the prefab has none, with gravity scale 1 and continuous
            // detection, so the balloon takes part in the physics contacts that IsTouching reads.
            Rigidbody2D rb = balloon.GetComponent<Rigidbody2D>();
            if (rb == null)
            {
                rb = balloon.AddComponent<Rigidbody2D>();
            }
            rb.gravityScale = 1f;
            rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

            CircleCollider2D col = balloon.GetComponent<CircleCollider2D>();
            if (col == null)
            {
                col = balloon.AddComponent<CircleCollider2D>();
            }
            // The radius is in the balloon's local units, so it shrinks with the random 0.5 to 1
            // scale.
            col.radius = 75f;

            // Codes 65 to 90, since 91 is excluded, which cast to char give 'A' to 'Z'.
            int randomLetter = Random.Range(65, 91);
            TextMeshProUGUI balloonText = balloon.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            balloonText.text = ((char)randomLetter).ToString();
            balloonText.color = ChallengeUtility.Colors[Random.Range(0, ChallengeUtility.Colors.Count)];
            StartCoroutine(MoveBalloon(balloon));
        }

        IEnumerator MoveBalloon(GameObject balloon)
        {
            Collider2D balloonCollider = balloon.GetComponent<Collider2D>();
            // The loop ends when the game stops, when the collider is gone, or when the balloon
            // touches the ground collider.
            while (_isGameRunning && balloonCollider != null && !IsTouchingGround(balloonCollider))
            {
                balloon.transform.position += Vector3.down * (Time.deltaTime * _balloonSpeed);
                yield return null;
            }
            // After the game stops, a balloon is left in place and no heart is lost.
            if (!_isGameRunning) yield break;
            // A landing goes through the same removal path, but marks the balloon red and costs a
            // heart.
            DestroyBalloon(balloon, false);
        }

        bool IsTouchingGround(Collider2D balloonCollider)
        {
            Collider2D groundCollider = _groundObject.GetComponent<Collider2D>();
            return balloonCollider.IsTouching(groundCollider);
        }

        void TheLetterPressed()
        {
            if (!_isGameRunning) return;

            // inputString holds the characters typed this frame; upper-casing lets 'a' match a
            // balloon showing 'A'.
            string inputString = Input.inputString.ToUpper();
            if (string.IsNullOrEmpty(inputString)) return;
            
            // get the first letter only
            var letter = inputString[0].ToString();

            // A correct letter hides any exclamation at once, even one that is still counting its
            // second.
            if (DestroyBalloonByLetter(letter))
            {
                _exclamationObject.SetActive(false);
            }
            else
            {
                // A new wrong press restarts the exclamation's full second.
                if (_exclamation != null) StopCoroutine(_exclamation);
                _exclamation = StartCoroutine(ShowExclamation());
            }
        }

        bool DestroyBalloonByLetter(string letter)
        {
            // Children are visited in hierarchy order, which is spawn order for instantiated
            // balloons, so with two 'B' balloons one press clears the older.
            foreach (Transform balloon in balloonsHolder)
            {
                // A balloon already hit or landed waits out its removal delay and is passed over.
                var processed = balloon.GetComponent<BalloonProcessed>();
                if ((processed == null || !processed.IsProcessed) && balloon.Find("Text").GetComponent<TextMeshProUGUI>().text == letter)
                {
                    DestroyBalloon(balloon.gameObject, true);
                    return true;
                }
            }
            return false;
        }

        void DestroyBalloon(GameObject balloon, bool increaseScore)
        {
            StartCoroutine(DestroyBalloonCoroutine(balloon, increaseScore));
        }

        IEnumerator DestroyBalloonCoroutine(GameObject balloon, bool increaseScore)
        {
            // Unity's null check also catches a balloon that was already destroyed.
            if (balloon == null) yield break;

            var balloonProcessed = balloon.GetComponent<BalloonProcessed>();
            if (balloonProcessed == null)
            {
                balloonProcessed = balloon.AddComponent<BalloonProcessed>();
            }

            // A typed balloon keeps falling during its delay and may land; that second call
            // returns here, so the balloon scores or costs a heart only once.
            if (balloonProcessed.IsProcessed) yield break;
            balloonProcessed.IsProcessed = true;

            if (increaseScore)
            {
                AudioManager.Instance.PlaySound("GreatSFX");
                balloon.GetComponent<Image>().color = Color.green;
                _scoreText.text = $"Score : {++Score}";
            }
            else
            {
                balloon.GetComponent<Image>().color = Color.red;
                gameObject.GetComponent<ChallengeInit>().SendMessage("DecreaseHearts");
            }

            // The green or red tint stays visible for a quarter second before the balloon is
            // removed.
            yield return new WaitForSeconds(0.25f);
            Destroy(balloon);
        }


        IEnumerator ShowExclamation()
        {
            if (_exclamationObject == null)
            {
                Debug.LogError("Exclamation GameObject not found");
                yield break;
            }

            _exclamationObject.SetActive(true);
            Debug.Log("Exclamation GameObject set to active");

            float elapsedTime = 0f;
            // Frame time is summed until about one second has passed; stopping this coroutine
            // early leaves the marker as it is.
            while (elapsedTime < 1f)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            _exclamationObject.SetActive(false);
            Debug.Log("Exclamation GameObject set to inactive");
        }

        public int GameOver()
        {
            _isGameRunning = false;
            return Score;
        }

        
        /// <summary>
        /// Marker added on demand to a balloon when its removal starts, and never cleared while
        /// that balloon exists.
        /// </summary>
        public class  BalloonProcessed : MonoBehaviour
        {
            public bool IsProcessed { get; set; } = false;
        }
    }
}
