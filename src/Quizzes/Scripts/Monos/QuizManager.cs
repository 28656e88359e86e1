/*
 * Runs one quiz session. Start fetches the quiz whose id is stored in PlayerPrefs, then
 * HandleFetchedData builds one progress dot per question, loads the images and shows the first
 * question. Picks arrive through the shared QuizEvents asset into UpdateAnswers. AcceptAnswer is
 * called from a button, from the image pre-check or when the timer expires; it scores the picks,
 * colors a dot and raises the resolution screen. After one second the next question is shown, or
 * the same one if it must be answered right. _currentQuestionIndex, _pickedAnswers and
 * _finishedQuestions hold the state these methods share.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Quizzes.Scripts.ScriptableObjects;
using Quizzes.Scripts.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Quizzes.Scripts.Monos
{
    public class QuizManager : MonoBehaviour
    {
        [SerializeField] private QuizEvents quizEvents;
        [SerializeField] private Transform questionsPath;
        [SerializeField] private GameObject questionsPathPrefab;
        [SerializeField] Color timerHalfWayOutColor = Color.yellow;
        [SerializeField] Color timerAlmostOutColor = Color.red;
        [SerializeField] Color timerDefaultColor = Color.black;
        [SerializeField] Color timerCircleDefaultColor = new Color(0f, 211f / 255f, 1f);

        [SerializeField] TextMeshProUGUI questionNumText;
        [SerializeField] TextMeshProUGUI timerText;
        [SerializeField] Animator timerAnimator;
        [SerializeField] Image timerCircle;

        /// <summary>
        /// HandleFetchedData replaces this only when the fetched data has at least one question.
        /// </summary>
        private Data _data = new Data();

        private int _currentQuestionIndex;
        private int _timerStateParaHash;

        /// <summary>
        /// Repeated questions are not recorded until they are answered correctly, so they delay
        /// this.
        /// </summary>
        private bool IsFinished => _finishedQuestions.Count >= _data.questions.Length;

        private readonly List<AnswerData> _pickedAnswers = new();
        /// <summary>
        /// Holds the indices of questions answered for good, in answer order. Its count also
        /// selects the next progress dot, and in ordered mode the next question.
        /// </summary>
        private readonly List<int> _finishedQuestions = new();
        private readonly List<GameObject> _pathQuestions = new();

        private IEnumerator _ieWaitTillNextQuestion;
        private IEnumerator _ieStartTimer;
        private bool _isRandom;

        private void OnEnable()
        {
            quizEvents.UpdateAnswerUI += UpdateAnswers;
        }

        private void OnDisable()
        {
            quizEvents.UpdateAnswerUI -= UpdateAnswers;
        }

        private void Start()
        {
            LoadingScript.Loading("Préparation du quiz...", this);
            LoadData();
        }

        private void UpdateAnswers(AnswerData pickedAnswer)
        {
            bool hasImage = _data.questions[_currentQuestionIndex].answers.Any(answer => !string.IsNullOrEmpty(answer.image));
            bool isPicked = _pickedAnswers.Contains(pickedAnswer);

            // A single-answer question acts like radio buttons: clicking the picked answer clears
            // the selection, and clicking another resets the rest and keeps only the new one. A
            // multi-answer question toggles the clicked answer.
            if (_data.questions[_currentQuestionIndex].GetCorrectAnswers().Count == 1)
            {
                if (isPicked)
                {
                    foreach (var answer in _pickedAnswers)
                        answer.Reset();
                    _pickedAnswers.Clear();
                }
                else
                {
                    foreach (var answer in _pickedAnswers.Where(answer => answer != pickedAnswer))
                        answer.Reset();
                    _pickedAnswers.Clear();
                    _pickedAnswers.Add(pickedAnswer);
                }
            }
            else
            {
                if (isPicked)
                    _pickedAnswers.Remove(pickedAnswer);
                else
                    _pickedAnswers.Add(pickedAnswer);
            }

            // When any answer shows an image, there is no confirm step: a new pick is checked at
            // once. Unpicking never triggers the check.
            if (hasImage && !isPicked)
                BeforeAcceptAnswer(pickedAnswer);
        }

        private void EraseAnswers()
        {
            _pickedAnswers.Clear();
        }

        private void Display(bool repeatQuestion = false)
        {
            LoadingScript.Loading("Préparation de la question...", this);
            Question question = _data.questions[_currentQuestionIndex];
            // A repeat keeps the same question and its picks and only restarts the timer.
            // Otherwise the picks are cleared, a new question is chosen and sent to the UI, and
            // its number is shown with two digits, e.g. the third question reads 03.
            if (!repeatQuestion)
            {
                EraseAnswers();
                question = GetRandomQuestion();
                quizEvents.UpdateQuestionUI?.Invoke(question);
                // Update question num label for the current question
                questionNumText.text = (_finishedQuestions.Count + 1).ToString("00");
            }

            if (question.timer > 0)
                UpdateTimer(true);

            LoadingScript.StopLoading();
        }

        #region Answer Pre-Check

        /// <summary>
        /// A wrong pick is accepted at once and scored as incorrect. A right pick waits until the
        /// picks match the correct set exactly. Example: the correct set is {1,3}; picking 1 leaves
        /// 3 missed, so nothing happens; picking 3 then accepts.
        /// </summary>
        private void BeforeAcceptAnswer(AnswerData pickedAnswer)
        {
            if (_pickedAnswers.Count <= 0)
                return;

            var correctAnswers = _data.questions[_currentQuestionIndex].GetCorrectAnswers();
            var pickedAnswers = _pickedAnswers.Select(answer => answer.AnswerIndex).ToList();
            if (correctAnswers.Contains(pickedAnswer.AnswerIndex))
            {
                List<int> missedAnswers = correctAnswers.Except(pickedAnswers).ToList();
                List<int> wrongAnswers = pickedAnswers.Except(correctAnswers).ToList();
                if (!missedAnswers.Any() && !wrongAnswers.Any())
                    AcceptAnswer();
            }
            else
            {
                AcceptAnswer();
            }
        }

        #endregion

        public void AcceptAnswer()
        {
            UpdateTimer(false);
            bool isCorrect = CheckAnswers();

            // A shouldBeCorrect question answered wrong is repeated. It gets no dot color and no
            // score, is not marked finished, and its moreInfo text is shown instead.
            bool isRepeat = _data.questions[_currentQuestionIndex].shouldBeCorrect && !isCorrect;
            string infoMessage;
            if (isRepeat)
            {
                infoMessage = _data.questions[_currentQuestionIndex].moreInfo;
            }
            else
            {
                // Dots are colored in answer order, not by question index, so in shuffled mode the
                // third dot belongs to the third question answered.
                _pathQuestions[_finishedQuestions.Count].GetComponent<Image>().color = isCorrect ? Color.green : Color.red;
                _finishedQuestions.Add(_currentQuestionIndex);
                int add = _data.questions[_currentQuestionIndex].addScore;
                UpdateScore(isCorrect ? add : 0);
                // Points and the "+N" message go only to correct answers.
                infoMessage = isCorrect && add > 0 ? "+" + add : "";
            }

            // Finished overrides Correct and Incorrect once the last question has been recorded,
            // and then no next question is scheduled.
            var type = IsFinished
                ? QuizUIManager.ResolutionScreenType.Finished
                : isCorrect
                    ? QuizUIManager.ResolutionScreenType.Correct
                    : QuizUIManager.ResolutionScreenType.Incorrect;
            quizEvents.DisplayResolutionScreen?.Invoke(type, infoMessage);

            if (type == QuizUIManager.ResolutionScreenType.Finished)
                return;

            // Stopping the pending wait keeps two Display calls from stacking.
            if (_ieWaitTillNextQuestion != null)
                StopCoroutine(_ieWaitTillNextQuestion);

            _ieWaitTillNextQuestion = WaitTillNextQuestion(isRepeat);
            StartCoroutine(_ieWaitTillNextQuestion);
        }

        #region Animate Smooth Timer

        private void UpdateTimer(bool state)
        {
            // The TimerState animator parameter is 2 while the timer runs and 1 when it stops. The
            // coroutine is kept so that a later call can stop it.
            timerAnimator.SetInteger(_timerStateParaHash, state ? 2 : 1);
            if (state)
            {
                _ieStartTimer = StartTimer();
                StartCoroutine(_ieStartTimer);
            }
            else
            {
                if (_ieStartTimer != null)
                    StopCoroutine(_ieStartTimer);
            }
        }

        private IEnumerator StartTimer()
        {
            int totalTime = _data.questions[_currentQuestionIndex].timer;
            int timeLeft = totalTime;

            timerText.color = timerDefaultColor;
            timerCircle.color = timerCircleDefaultColor;
            timerText.text = totalTime.ToString();

            while (timeLeft > 0)
            {
                timerCircle.fillAmount = (float)timeLeft / totalTime;

                // The thresholds use integer division. For a 20-second timer the color turns to
                // half-way below 10 and to almost-out below 5, and the countdown sound plays each
                // second in both ranges.
                if (timeLeft < totalTime / 4)
                {
                    timerText.color = timerAlmostOutColor;
                    timerCircle.color = timerAlmostOutColor;
                    AudioManager.Instance.PlaySound("CountdownSFX");
                }
                else if (timeLeft < totalTime / 2)
                {
                    timerText.color = timerHalfWayOutColor;
                    timerCircle.color = timerHalfWayOutColor;
                    AudioManager.Instance.PlaySound("CountdownSFX");
                }

                yield return new WaitForSeconds(1.0f);

                timerText.text = (--timeLeft).ToString();
            }

            // When time runs out, whatever is picked is accepted. With nothing picked this counts
            // as incorrect.
            AcceptAnswer();
        }

        #endregion

        #region Check State Of Answers - Basic Or Sequence

        private IEnumerator WaitTillNextQuestion(bool repeatQuestion)
        {
            // This leaves one second for the resolution screen before the next Display.
            yield return new WaitForSeconds(QuizUtility.ResolutionScreenDelay);
            Display(repeatQuestion);
        }

        private bool CheckAnswers()
        {
            return CompareAnswers();
        }

        /// <summary>
        /// Requires an exact set match: no correct index is missed and no extra index is picked. An
        /// empty pick list is always incorrect.
        /// </summary>
        private bool CompareAnswers()
        {
            if (_pickedAnswers.Count <= 0)
                return false;

            var correctAnswers = _data.questions[_currentQuestionIndex].GetCorrectAnswers();
            var pickedAnswers = _pickedAnswers.Select(answer => answer.AnswerIndex).ToList();
            var missedAnswers = correctAnswers.Except(pickedAnswers);
            var wrongAnswers = pickedAnswers.Except(correctAnswers);
            return !missedAnswers.Any() && !wrongAnswers.Any();
        }

        #endregion

        #region Loading Data

        private async void LoadData()
        {
            var quizId = PlayerPrefs.GetInt("lormelin_pxjr_prof_global_loadQuiz");
            // Data.Fetch reports through a callback, and the TaskCompletionSource makes that
            // awaitable. The callback completes it even when loading fails, so UpdateQuizUI still
            // fires in that case.
            var tcs = new TaskCompletionSource<bool>();

            Data.Fetch(this, quizId, data =>
            {
                _isRandom = PlayerPrefs.GetInt("lormelin_pxjr_prof_quiz_isRandom") == 1;
                HandleFetchedData(data);
                tcs.SetResult(true);
            });

            await tcs.Task;
            quizEvents.UpdateQuizUI?.Invoke();
        }

        private async void HandleFetchedData(Data data)
        {
            // Null or question-less data stops here with an error message, and no question is
            // shown.
            if (data == null || data.questions.Length == 0)
            {
                LoadingScript.LoadingError("Erreur de chargement des questions", false);
                return;
            }

            _data = data;
            CreateQuestionsPath(_data.questions.Length);
            _timerStateParaHash = Animator.StringToHash("TimerState");
            quizEvents.currentFinalScore = 0;
            // Reseeds Unity's random generator from a value drawn from its own current state.
            Random.InitState(Random.Range(int.MinValue, int.MaxValue));
            LoadingScript.Loading("Chargement des images...", this);

            // Every question image under Quizzes/Images/ is awaited before the first question is
            // displayed.
            await GameUtility.LoadImagesAsync("Quizzes/Images/", _data.questions.Select(question => question.questionImage).ToArray());
            Display();
        }

        #endregion

        #region Process Questions

        private Question GetRandomQuestion()
        {
            if (_data == null || _data.questions.Length == 0)
            {
                Debug.LogError("Questions data is not loaded or empty.");
                return null;
            }

            var randomIndex = GetRandomQuestionIndex();
            _currentQuestionIndex = randomIndex;
            return _data.questions[randomIndex];
        }

        private int GetRandomQuestionIndex()
        {
            // Once every question is finished, this returns 0 without searching.
            if (_finishedQuestions.Count >= _data.questions.Length)
                return 0;

            // In ordered mode the next index equals the finished count. Each finished question
            // adds exactly one entry and repeats add none, so questions follow array order.
            if (!_isRandom)
                return _finishedQuestions.Count;

            int random;
            // Draws until an unfinished index comes up. The guard above means at least one such
            // index remains.
            while (true)
            {
                random = Random.Range(0, _data.questions.Length);
                if (!_finishedQuestions.Contains(random))
                    break;
            }

            return random;
        }

        /// <summary>
        /// Creates one dot under questionsPath per question, in order; AcceptAnswer colors them to
        /// show progress.
        /// </summary>
        private void CreateQuestionsPath(int num)
        {
            for (int i = 0; i < num; i++)
            {
                var pathQuestion = Instantiate(questionsPathPrefab, questionsPath);
                _pathQuestions.Add(pathQuestion);
            }
        }

        private void UpdateScore(int add)
        {
            quizEvents.currentFinalScore += add;
        }

        #endregion

        public void GoBack()
        {
            // A stored quiz id above zero goes one scene back through GameManager. Otherwise the
            // main menu scene is loaded by name.
            if (PlayerPrefs.GetInt("lormelin_pxjr_prof_global_loadQuiz") > 0)
            {
                GameManager.Instance.PreviousScene(1);
                return;
            }

            SceneManager.LoadScene("MainMenuScene");
        }

        public void GoToList()
        {
            GameManager.Instance.PreviousScene(2);
        }
    }
}
