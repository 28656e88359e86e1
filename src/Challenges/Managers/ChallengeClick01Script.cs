/*
 * Runs a colour-matching game. Eight squares are spawned under balloonsHolder, and each gets a
 * random colour code. Clicking two different squares with the same code scores a point and
 * recolours both. Init must run first to bind the score label; StartGame then spawns the squares
 * and routes their clicks to SquareClicked. The current selection lives in _clickedSquareId and
 * _clickedSquareCode, where -1 means none, and the activate, deactivate and replace helpers keep
 * it in step with the square visuals. GameOver stops input and returns the score.
 */
using Challenges.Scripts;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Challenges.Managers
{
    public class ChallengeClick01Script : MonoBehaviour
    {
        public GameObject balloonPrefab;
        public Transform balloonsHolder;

        private TextMeshProUGUI _scoreText;
        private int _maxSquare = 8;
        private int Score { get; set; }
        /// <summary>
        /// A value of -1 in both selection fields means no square is selected; real ids and codes
        /// are 0 or more, so -1 never matches a click.
        /// </summary>
        private int _clickedSquareId = -1;
        private int _clickedSquareCode = -1;

        private bool _isGameRunning;

        private void Start()
        {
            Debug.Log("ChallengeClick01Script Start");
        }

        public void Init()
        {
            // find score object in canvas
            var canvasObject = GameObject.Find("TheCanvas");
            if (canvasObject != null)
            {
                var scoreObject = canvasObject.transform.Find("Score");
                if (scoreObject != null)
                {
                    _scoreText = scoreObject.GetComponent<TextMeshProUGUI>();
                    Score = 0;
                    _scoreText.text = "Score : " + Score;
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

            CreateSquares();
        }

        /// <summary>
        /// Later lookups use GetChild(id), so the child order under balloonsHolder must match each
        /// square's id; this holds only if the holder starts empty.
        /// </summary>
        private void CreateSquares()
        {
            for (var i = 0; i < _maxSquare; i++)
            {
                var square = Instantiate(balloonPrefab, balloonsHolder);
                // Integer Random.Range excludes its upper bound, so with _maxSquare 8 this yields
                // 0 to 6 and only the first seven Colors entries appear.
                var code = Random.Range(0, _maxSquare - 1);
                square.name = "Square" + i;
                square.GetComponent<SquareScript>().code = code;
                square.GetComponent<SquareScript>().id = i;
                square.transform.Find("Cap").GetComponent<Image>().color = ChallengeUtility.Colors[code];

                // add click event
                square.GetComponent<LeanButton>().OnClick.AddListener(() =>
                {
                    SquareClicked(square.GetComponent<SquareScript>());
                });
            }
        }

        private void SquareClicked(SquareScript squareScript)
        {
            if (!_isGameRunning) return;

            var thisId = squareScript.id;
            var thisCode = squareScript.code;

            Debug.Log("id: " + thisId + " - code: " + thisCode);

            // A matching code on the same id is a second click on the selected square and just
            // clears the selection; a matching code on another id is a pair.
            if (thisCode == _clickedSquareCode)
            {
                if (thisId == _clickedSquareId)
                {
                    DeactivateSquare(_clickedSquareId);
                }
                else
                {
                    AudioManager.Instance.PlaySound("GreatSFX");

                    // Both squares get new codes before DeactivateSquare, which resets
                    // _clickedSquareId to -1; in the reverse order the first square's id would
                    // already be lost.
                    ReplaceSquare(thisId);
                    ReplaceSquare(_clickedSquareId);
                    DeactivateSquare(_clickedSquareId);

                    _scoreText.text = "Score : " + ++Score;
                }
            }
            else
            {
                // Any click that does not match moves the selection here, including the first
                // click when nothing is selected.
                ActivateSquare(thisId, thisCode);
            }
        }

        private void ActivateSquare(int id, int code)
        {
            // Only one square is highlighted at a time: the previous highlight is cleared before
            // the new one is set.
            if (_clickedSquareId != -1)
            {
                DeactivateSquare(_clickedSquareId);
            }

            balloonsHolder.GetChild(id).transform.Find("Active").GetComponent<Image>().color =
                new Color(1f, 1f, 1f, 1f);

            _clickedSquareId = id;
            _clickedSquareCode = code;
        }

        private void DeactivateSquare(int id)
        {
            balloonsHolder.GetChild(id).transform.Find("Active").GetComponent<Image>().color =
                new Color(1f, 1f, 1f, 0f);

            _clickedSquareId = -1;
            _clickedSquareCode = -1;
        }

        private void ReplaceSquare(int id)
        {
            var square = balloonsHolder.GetChild(id);
            var code = Random.Range(0, _maxSquare - 1);
            square.transform.Find("Cap").GetComponent<Image>().color = ChallengeUtility.Colors[code];
            square.transform.Find("Active").GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
            square.GetComponent<SquareScript>().code = code;
        }

        /// <summary>
        /// Returns the final score for the caller to display; turning off each button's
        /// interactable stops clicks from reaching the squares at all.
        /// </summary>
        public int GameOver()
        {
            _isGameRunning = false;

            foreach (Transform square in balloonsHolder)
            {
                square.GetComponent<LeanButton>().interactable = false;
            }

            return Score;
        }
    }
}
