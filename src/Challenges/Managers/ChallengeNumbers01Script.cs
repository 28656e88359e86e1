/*
 * Runs a fruit-catching game in which fruits with a random digit fall toward "Ground", and
 * pressing a digit key slides the "Monkey", with its child "Basket", toward the first fruit
 * showing that digit. Init loads the fruit sprites and finds the monkey, basket, ground and score
 * under "TheCanvas", and must run before StartGame starts the spawn loop. Update spawns a fruit
 * when none is left, moves the monkey while a target is set, and only reads keys while no target
 * is set. A fruit touching the basket scores and one touching the ground costs a heart; both go
 * through DestroyFruitCoroutine, whose FruitProcessed mark counts each fruit once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Challenges.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Challenges.Managers
{
    public class ChallengeNumbers01Script : MonoBehaviour
    {
        public GameObject balloonPrefab;
        public Transform balloonsHolder;
        private float _spawnInterval = 5f;
        /// <summary>
        /// Fall speed in world units per second; it rises by 2 per spawn step and is read live by
        /// every falling fruit.
        /// </summary>
        private float _fruitSpeed = 40f;
        private TextMeshProUGUI _scoreText;
        private bool _isGameRunning = false;
        private GameObject _monkeyObject;
        private GameObject _basketObject;

        private GameObject _groundObject;

        /// <summary>
        /// Set by HandleKeyPress and cleared by MoveMonkeyToTarget once the monkey is within 0.1 of
        /// it; while it is set, key presses are not read.
        /// </summary>
        private Vector3? _targetPosition;
        private int Score { get; set; }

        /// <summary>
        /// Loaded once in Init; if it is empty, fruits keep the prefab's sprite.
        /// </summary>
        private Sprite[] _images;

        void Start()
        {
            Debug.Log("ChallengeLetters01Script Start");
        }

        void Update()
        {
            if (!_isGameRunning) return;

            if (balloonsHolder.childCount == 0)
            {
                SpawnFruit();
            }

            // The return skips key handling, so a digit pressed while the monkey is still moving
            // is ignored.
            if (_targetPosition.HasValue)
            {
                MoveMonkeyToTarget();
                return;
            }

            if (Input.anyKeyDown)
            {
                HandleKeyPress();
            }
        }

        public void Init()
        {
            GameObject theCanvas = GameObject.Find("TheCanvas");
            if (theCanvas != null)
            {
                // LoadAll returns every sprite under that Resources path, or an empty array when
                // there are none.
                _images = Resources.LoadAll<Sprite>("Challenges/images/Fruits");
                _monkeyObject = theCanvas.transform.Find("Monkey").gameObject;
                _basketObject = _monkeyObject.transform.Find("Basket").gameObject;
                _groundObject = theCanvas.transform.Find("Ground").gameObject;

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
            StartCoroutine(SpawnFruits());
        }

        IEnumerator SpawnFruits()
        {
            while (_isGameRunning)
            {
                SpawnFruit();
                yield return new WaitForSeconds(_spawnInterval);
                // Interval goes 5, 4.9, 4.8 and so on, down to a floor of 1 second after 40
                // spawns.
                _spawnInterval = Mathf.Max(1f, _spawnInterval - 0.1f);
                _fruitSpeed += 2f;
            }
        }

        void SpawnFruit()
        {
            GameObject fruit = Instantiate(balloonPrefab, balloonsHolder);
            fruit.transform.localPosition = new Vector3(Random.Range(-400, 400), 300, 0);
            fruit.transform.localScale = Vector3.one * Random.Range(0.5f, 1f);
            fruit.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(-30, 30));

            Rigidbody2D rb = fruit.GetComponent<Rigidbody2D>();
            if (rb == null)
            {
                rb = fruit.AddComponent<Rigidbody2D>();
            }
            rb.gravityScale = 1f;
            rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

            CircleCollider2D col = fruit.GetComponent<CircleCollider2D>();
            if (col == null)
            {
                col = fruit.AddComponent<CircleCollider2D>();
            }
            col.radius = 75f;

            // Integer Random.Range excludes 10, so each fruit shows a digit from 0 to 9.
            int randomNumber = Random.Range(0, 10);
            TextMeshProUGUI fruitText = fruit.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            fruitText.text = randomNumber.ToString();
            fruitText.color = ChallengeUtility.Colors[Random.Range(0, ChallengeUtility.Colors.Count)];

            // assign random image from _images
            if (_images.Length > 0)
            {
                // Integer Random.Range excludes Length, so every loaded sprite can be picked and
                // the index stays in range.
                Sprite randomImage = _images[Random.Range(0, _images.Length)];
                fruit.GetComponent<Image>().sprite = randomImage;
            }

            StartCoroutine(MoveFruit(fruit));
        }

        IEnumerator MoveFruit(GameObject fruit)
        {
            Collider2D fruitCollider = fruit.GetComponent<Collider2D>();
            while (_isGameRunning && fruitCollider != null && !IsTouchingGround(fruitCollider))
            {
                fruit.transform.position += Vector3.down * (Time.deltaTime * _fruitSpeed);
                // The basket check runs every frame, so a caught fruit calls DestroyFruit again on
                // later frames; each of those calls returns at the IsProcessed check.
                if (IsTouchingBasket(fruitCollider))
                {
                    DestroyFruit(fruit, true);
                }

                yield return null;
            }

            // A caught fruit that reaches the ground during its quarter-second delay comes back
            // here, but the processed mark stops it from also costing a heart.
            if (!_isGameRunning) yield break;
            DestroyFruit(fruit, false);
        }

        /// <summary>
        /// The ground collider is fetched again on every call, once per fruit per frame.
        /// </summary>
        bool IsTouchingGround(Collider2D fruitCollider)
        {
            Collider2D groundCollider = _groundObject.GetComponent<Collider2D>();
            return fruitCollider.IsTouching(groundCollider);
        }

        bool IsTouchingBasket(Collider2D fruitCollider)
        {
            Collider2D basketCollider = _basketObject.GetComponent<Collider2D>();
            return fruitCollider.IsTouching(basketCollider);
        }

        /// <summary>
        /// Returns the world x of a fruit showing the pressed digit, or null when the game is
        /// stopped, no digit key went down this frame, or no fruit shows that digit. The top-row
        /// and keypad keys map to the same digit. FirstOrDefault yields a default pair whose key is
        /// KeyCode.None when nothing matches, and the final check uses that.
        /// </summary>
        float? TheNumberPressed()
        {
            if (!_isGameRunning) return null;
            // Check which key is pressed


            KeyValuePair<KeyCode, int> pressedMapping = new Dictionary<KeyCode, int>
                {
                    { KeyCode.Alpha0, 0 },
                    { KeyCode.Keypad0, 0 },
                    { KeyCode.Alpha1, 1 },
                    { KeyCode.Keypad1, 1 },
                    { KeyCode.Alpha2, 2 },
                    { KeyCode.Keypad2, 2 },
                    { KeyCode.Alpha3, 3 },
                    { KeyCode.Keypad3, 3 },
                    { KeyCode.Alpha4, 4 },
                    { KeyCode.Keypad4, 4 },
                    { KeyCode.Alpha5, 5 },
                    { KeyCode.Keypad5, 5 },
                    { KeyCode.Alpha6, 6 },
                    { KeyCode.Keypad6, 6 },
                    { KeyCode.Alpha7, 7 },
                    { KeyCode.Keypad7, 7 },
                    { KeyCode.Alpha8, 8 },
                    { KeyCode.Keypad8, 8 },
                    { KeyCode.Alpha9, 9 },
                    { KeyCode.Keypad9, 9 }
                }.FirstOrDefault(mapping => Input.GetKeyDown(mapping.Key));

            // Get fruit position from key code
            return pressedMapping.Key != KeyCode.None ? GetFruitPosition(pressedMapping.Value)
                : null;
        }

        float? GetFruitPosition(int number)
        {
            foreach (Transform fruit in balloonsHolder)
            {
                // Label text is compared with the digit as a string, and the first child in
                // hierarchy order wins, so with two fruits showing 4 the older one is chosen.
                if (fruit.Find("Text").GetComponent<TextMeshProUGUI>().text == number.ToString())
                {
                    return fruit.position.x;
                }
            }

            return null;
        }


        void DestroyFruit(GameObject fruit, bool increaseScore)
        {
            StartCoroutine(DestroyFruitCoroutine(fruit, increaseScore));
        }

        IEnumerator DestroyFruitCoroutine(GameObject fruit, bool increaseScore)
        {
            if (fruit == null) yield break;

            var fruitProcessed = fruit.GetComponent<FruitProcessed>();
            if (fruitProcessed == null)
            {
                fruitProcessed = fruit.AddComponent<FruitProcessed>();
            }

            // The first call for a fruit sets the mark; any later call for the same fruit, from
            // basket or ground, returns here.
            if (fruitProcessed.IsProcessed) yield break;
            fruitProcessed.IsProcessed = true;

            if (increaseScore)
            {
                AudioManager.Instance.PlaySound("GreatSFX");
                fruit.GetComponent<Image>().color = Color.green;
                _scoreText.text = $"Score : {++Score}";
            }
            else
            {
                fruit.GetComponent<Image>().color = Color.red;
                gameObject.GetComponent<ChallengeInit>().SendMessage("DecreaseHearts");
            }

            // The green or red tint stays visible for a quarter second before the fruit is
            // removed.
            yield return new WaitForSeconds(0.25f);
            Destroy(fruit);
        }

        IEnumerator ShowExclamation()
        {
            Debug.Log("ShowExclamation");
            // The marker is looked up under the monkey on each call rather than being kept in a
            // field.
            GameObject exclamation = _monkeyObject.transform.Find("Exclamation").gameObject;

            if (exclamation == null)
            {
                Debug.LogError("Exclamation GameObject not found");
                yield break;
            }

            exclamation.SetActive(true);
            Debug.Log("Exclamation GameObject set to active");

            float elapsedTime = 0f;
            // The wait also ends early once a target is set, so a valid press hides the marker at
            // once.
            while (elapsedTime < 1f && !_targetPosition.HasValue)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            exclamation.SetActive(false);
            Debug.Log("Exclamation GameObject set to inactive");
        }

        public int GameOver()
        {
            _isGameRunning = false;
            return Score;
        }

        void MoveMonkeyToTarget()
        {
            if (!_targetPosition.HasValue) return;

            // Each frame the monkey covers a fraction deltaTime*5 of the remaining gap, about 8%
            // at 60 fps, so it eases in and the 0.1 threshold ends the move.
            _monkeyObject.transform.position = Vector3.Lerp(_monkeyObject.transform.position, _targetPosition.Value,
                Time.deltaTime * 5f);

            if (Vector3.Distance(_monkeyObject.transform.position, _targetPosition.Value) < 0.1f)
            {
                _targetPosition = null;
            }
        }

        void HandleKeyPress()
        {
            float? fruitPosition = TheNumberPressed();
            if (fruitPosition.HasValue)
            {
                // The target is 70 units left of the fruit's world x, at the monkey's current
                // height and depth.
                _targetPosition = new Vector3(fruitPosition.Value - 70, _monkeyObject.transform.position.y,
                    _monkeyObject.transform.position.z);
                _monkeyObject.transform.Find("Exclamation").gameObject.SetActive(false);
            }
            else
            {
                // A digit with no matching fruit, or any key that is not a digit, shows the
                // monkey's exclamation marker for about a second.
                StartCoroutine(ShowExclamation());
            }
        }

        /// <summary>
        /// Marker added on demand to a fruit when its removal starts, and never cleared while that
        /// fruit exists.
        /// </summary>
        public class FruitProcessed : MonoBehaviour
        {
            public bool IsProcessed { get; set; } = false;
        }
    }
}
