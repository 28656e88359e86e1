/*
 * Drives a challenge scene whose game logic is added at runtime. Start goes back to the previous
 * scene when there is no challenge data or a PC-only challenge is opened on a phone. Otherwise it
 * adds the manager component named by ScriptName, sets its prefab and holder fields by reflection,
 * and sends it Init. The scene runs in heart mode, where DecreaseHearts removes hearts until none
 * remain, or in timer mode, where a countdown begins with the start button. Both paths end in
 * GameOver, which reads the score from the manager and opens the game over modal.
 */
using System.Collections;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Challenges.Scripts
{
    public class ChallengeInit : MonoBehaviour
    {
        public TextMeshProUGUI challengeName;
        public TextMeshProUGUI challengeDesc;
        public GameObject challengeDescModal;
        public GameObject startButton;

        [Space] public GameObject elementPrefab;
        public Transform elementsHolder;

        [Space] public bool isHeartChallenge;
        public GameObject heartPrefab;
        public GameObject heartsHolder;

        [Space] public GameObject gameOverModal;
        public TextMeshProUGUI gameOverScore1;
        public TextMeshProUGUI gameOverScore2;
        public TextMeshProUGUI gameOverScore3;
        public GameObject gameOverLoading;
        public GameObject gameOverButton;

        /// <summary>
        /// Pixels of timer bar width for each remaining second.
        /// </summary>
        private const int Converter = 3;

        /// <summary>
        /// In heart mode this is the live heart count; in timer mode it is read once to set the
        /// starting time.
        /// </summary>
        private int _hearts;
        /// <summary>
        /// Set by GameOver; blocks a second game over and any further heart loss.
        /// </summary>
        private bool _gameOver;
        /// <summary>
        /// The manager added in PrepareChallenge; stays null if ScriptName resolves to no type.
        /// </summary>
        private Component _theScript;
        private TextMeshProUGUI _timerText;
        private GameObject _timerProgress;
        private int _timer;

        private void Start()
        {
            if (GameManager.Instance.CurrentChallengeData == null
                || GameManager.Instance.CurrentChallengeData.OnlyPC && GameUtility.IsPhone())
            {
                Debug.Log(GameManager.Instance.CurrentChallengeData == null
                    ? "No challenge data found"
                    : "This challenge is only available on PC");
                GameManager.Instance.PreviousScene(1);
                return;
            }

            PrepareChallenge();
            PrepareHearts();
            ShowDescription();
        }

        private void PrepareChallenge()
        {
            challengeName.text = GameManager.Instance.CurrentChallengeData.ChallengeName;
            challengeDesc.text = GameManager.Instance.CurrentChallengeData.Desc;

            // The start button stays disabled and dimmed until ShowDescription has wired its
            // click.
            startButton.GetComponent<LeanButton>().interactable = false;
            startButton.transform.Find("Cap").GetComponent<Image>().color = new Color(0.03f, 0.58f, 0.96f, 0.75f);

            var type = System.Type.GetType("Challenges.Managers." + GameManager.Instance.CurrentChallengeData.ScriptName);

            if (type != null)
            {
                _theScript = gameObject.AddComponent(type);

                // Each field is set only if the manager declares a public field of that name, and
                // this happens before Init is sent, so Init and StartGame can use the values.
                var balloonPrefabField = type.GetField("balloonPrefab");
                if (balloonPrefabField != null)
                {
                    balloonPrefabField.SetValue(_theScript, elementPrefab);
                }

                var balloonsHolderField = type.GetField("balloonsHolder");
                if (balloonsHolderField != null)
                {
                    balloonsHolderField.SetValue(_theScript, elementsHolder);
                }

                // SendMessage reaches every component on this GameObject that has an Init method,
                // which includes the new manager.
                _theScript.SendMessage("Init");
            }
            else
            {
                Debug.LogError("Script type not found: " + GameManager.Instance.CurrentChallengeData.ScriptName);
            }
        }


        private void ShowDescription()
        {
            // show description with animation
            challengeDescModal.GetComponent<LeanWindow>().TurnOn();

            // hide description with animation
            startButton.GetComponent<LeanButton>().OnClick.AddListener(() =>
            {
                challengeDescModal.GetComponent<LeanWindow>().TurnOff();
                // StartGame is sent only when the start button is clicked, after the description
                // closes; in timer mode the countdown starts at the same moment.
                _theScript.SendMessage("StartGame");
                if (!isHeartChallenge)
                {
                    StartCoroutine(StartTimer());
                }
            });

            // enable start button
            startButton.GetComponent<LeanButton>().interactable = true;
            startButton.transform.Find("Cap").GetComponent<Image>().color = new Color(0.03f, 0.58f, 0.96f, 1f);
        }

        private void PrepareHearts()
        {
            // Both coroutines start, but each exits at once unless isHeartChallenge matches its
            // mode, so only one of them builds the display.
            StartCoroutine(CreateHeartsWithDelay());

            StartCoroutine(CreateTimer());
        }

        private IEnumerator CreateTimer()
        {
            if (isHeartChallenge) yield break;

            _hearts = GameManager.Instance.CurrentChallengeData.Hearts;

            var heart = Instantiate(heartPrefab, heartsHolder.transform);
            _timerText = heart.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            _timerProgress = heart.transform.Find("ProgressWrapper").Find("Progress").gameObject;

            var progressWrapper = heart.transform.Find("ProgressWrapper").GetComponent<RectTransform>();
            var progress = _timerProgress.GetComponent<RectTransform>();

            // Right-edge anchors and pivots keep the right end fixed, so the bar shortens from the
            // left as its width drops.
            progressWrapper.anchorMin = new Vector2(1, 0);
            progress.anchorMin = new Vector2(1, 0.5f);

            progressWrapper.anchorMax = new Vector2(1, 0);
            progress.anchorMax = new Vector2(1, 0.5f);

            progressWrapper.pivot = new Vector2(1, 0);
            progress.pivot = new Vector2(1, 0.5f);

            // Each heart buys 20 seconds: with Hearts 3 the timer is 60 and both bars start 180
            // wide.
            _timer = _hearts * 20;

            progressWrapper.sizeDelta = new Vector2(_timer * Converter, 10);
            progress.sizeDelta = new Vector2(_timer * Converter, 10);
        }

        private IEnumerator StartTimer()
        {
            if (isHeartChallenge) yield break;

            while (_timer > 0)
            {
                // The timer drops before it is shown, so 60 first displays 59 and finally 0. The
                // countdown sound plays on the last eleven ticks, from 10 down to 0, and the game
                // ends one second after 0 is shown.
                _timer--;

                if (_timer <= 10)
                {
                    AudioManager.Instance.PlaySound("CountdownSFX");
                }

                _timerText.text = _timer.ToString();

                _timerProgress.GetComponent<RectTransform>().sizeDelta = new Vector2(_timer * Converter, 10);
                yield return new WaitForSeconds(1f);
            }

            GameOver();
        }

        private IEnumerator CreateHeartsWithDelay()
        {
            if (!isHeartChallenge) yield break;

            _hearts = GameManager.Instance.CurrentChallengeData.Hearts;

            for (var i = 0; i < _hearts; i++)
            {
                var heart = Instantiate(heartPrefab, heartsHolder.transform);
                // Each heart sits 40 units to the left of the previous one.
                heart.GetComponent<RectTransform>().localPosition = new Vector3(i * -40, -25, 0);
                yield return new WaitForSeconds(0.1f);
            }
        }

        public void DecreaseHearts()
        {
            if (_gameOver) return;

            AudioManager.Instance.PlaySound("BadSFX");

            RemoveHeart();
        }

        private void RemoveHeart()
        {
            // In timer mode no hearts exist, so losing one does nothing beyond the sound played in
            // DecreaseHearts.
            if (!isHeartChallenge)
            {
                return;
            }

            if (_hearts > 0)
            {
                _hearts--;
                // Hearts are removed from the highest child index downward, so lower indices stay
                // valid while the previous heart is still playing its hide animation before it is
                // destroyed.
                heartsHolder.transform.GetChild(_hearts).gameObject.GetComponent<HeartScript>().DestroyHeart();
                // Reaching zero here, or entering with no hearts left, falls through to GameOver.
                if (_hearts > 0) return;
            }

            GameOver();
        }

        private void GameOver()
        {
            if (_gameOver) return;

            AudioManager.Instance.PlaySound("GameOverSFX");

            _gameOver = true;
            Debug.Log("Game Over");

            gameOverButton.GetComponent<LeanButton>().interactable = false;
            gameOverButton.transform.Find("Cap").GetComponent<Image>().color = new Color(0.03f, 0.58f, 0.96f, 0.75f);

            // The manager's GameOver is called by reflection rather than SendMessage, because
            // SendMessage discards return values and the score is needed here.
            var type = System.Type.GetType("Challenges.Managers." + GameManager.Instance.CurrentChallengeData.ScriptName);

            if (type != null && _theScript != null)
            {
                var score = (int)type.GetMethod("GameOver")!.Invoke(_theScript, null);
                GetPixFromScore(score);
                gameOverScore1.text = $"Ton score est : {score}";
            }
            else
            {
                Debug.LogError("Script type or _theScript is null");
                // Without a manager, the modal still opens and shows a zero score.
                gameOverScore1.text = "Score: 0";
            }

            // show game over modal with animation
            gameOverModal.GetComponent<LeanWindow>().TurnOn();
        }

        /// <summary>
        /// Hides the loading indicator and turns the game over button back on after GameOver
        /// disabled it.
        /// </summary>
        private void GetPixFromScore(int newScore)
        {
            gameOverLoading.SetActive(false);

            gameOverButton.GetComponent<LeanButton>().interactable = true;
            gameOverButton.transform.Find("Cap").GetComponent<Image>().color = new Color(0.03f, 0.58f, 0.96f, 1f);
        }
    }
}
