/*
 * Drives the quiz screen from events raised by a shared QuizEvents object: it subscribes while
 * enabled, styles the title badge and panel colours when the quiz starts, builds a shuffled set of
 * answer buttons for each question, and shows a feedback overlay after each answer. A question
 * with any picture answer switches to a second layout, so the two layouts and their answer
 * containers are toggled together. Per-answer feedback hides itself after one second, while the
 * finished screen stays up and counts the score upward frame by frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Quizzes.Scripts.ScriptableObjects;
using Quizzes.Scripts.Utilities;
using TMPro;

namespace Quizzes.Scripts.Monos
{
	public class QuizUIManager : MonoBehaviour
	{
	
		/// <summary>
		/// Selects the overlay styling in UpdateResUI; Finished is also the only type that stays on
		/// screen instead of hiding after a second.
		/// </summary>
		public enum ResolutionScreenType
		{
			Correct,
			Incorrect,
			Finished
		}

		[Header("References")]
		[SerializeField]
		private QuizEvents quizEvents;

		[Header("UI Elements (prefabs)")]

		[SerializeField]
		private AnswerData answerPrefab;

		[SerializeField]
		private AnswerData answer2Prefab;

		[SerializeField]
		private UIElements uiElements;

		[Space]
		[SerializeField]
		private UIManagerParameters quizParameters;

		/// <summary>
		/// Animator parameter hash for ScreenState, cached in Start so each show or hide sets the
		/// integer without hashing the name again.
		/// </summary>
		private int _resStateHash;
		/// <summary>
		/// Handle to the running auto-hide coroutine, kept so a new answer can stop the previous
		/// timer before starting its own.
		/// </summary>
		private IEnumerator _ieDisplayTimedResolution;

		/// <summary>
		/// Holds answer objects from both layouts, so EraseAnswers can destroy whichever set the
		/// previous question created.
		/// </summary>
		private List<AnswerData> _currentAnswers = new List<AnswerData>();
		private string _quizType;

	
		#region Unity Methods

		/// <summary>
		/// Each handler added here is removed in OnDisable, so a disabled screen receives no quiz
		/// events.
		/// </summary>
		private void OnEnable()
		{
			quizEvents.UpdateQuizUI			 += UpdateQuizUI;
			quizEvents.UpdateQuestionUI		 += UpdateQuestionUI;
			quizEvents.DisplayResolutionScreen += DisplayResolutionScreen;
		}

		private void OnDisable()
		{
			quizEvents.UpdateQuizUI			 -= UpdateQuizUI;
			quizEvents.UpdateQuestionUI		 -= UpdateQuestionUI;
			quizEvents.DisplayResolutionScreen -= DisplayResolutionScreen;
		}

	
		private void Start()
		{
			uiElements.QuizTitle.text = PlayerPrefs.GetString("lormelin_pxjr_prof_quiz_title", "Quiz") ;
			_resStateHash = Animator.StringToHash("ScreenState");
		}

		#endregion
	
		private void UpdateQuizUI()
		{
			_quizType = PlayerPrefs.GetString("lormelin_pxjr_prof_quiz_quiz_type");

			int activeGrade = PlayerPrefs.GetInt("lormelin_pxjr_prof_global_activeGrade");
			int competitionVideoId = PlayerPrefs.GetInt("lormelin_pxjr_prof_global_competitionVideoId");

			// The grade badge is found by name under the canvas's Title object, so renaming those
			// children breaks this lookup.
			var badgeGrade = uiElements.MainCanvas.Find("Title").Find("Grade");

			// A non-zero competition video id hides the badge entirely and skips the grade
			// mapping.
			if (competitionVideoId != 0)
			{
				badgeGrade.gameObject.SetActive(false);
			}
			else
			{
				var text = badgeGrade.Find("Text").GetComponent<TextMeshProUGUI>();

				// Large stored codes are folded onto grades 7 to 13; any other value is used as
				// stored.
				switch (activeGrade)
				{
					case 9550291: activeGrade = 7; break;
					case 9550292: activeGrade = 8; break;
					case 9550293: activeGrade = 9; break;
					case 9550294: activeGrade = 10; break;
					case 9550391: activeGrade = 11; break;
					case 9550392: activeGrade = 12; break;
					case 9550393: activeGrade = 13; break;
				}

				// Grades are one-based while the colour table is zero-based, so grade 7 reads
				// LevelsColors[6].
				if (activeGrade is >= 1 and <= 13)
					badgeGrade.GetComponent<Image>().color = GameUtility.LevelsColors[activeGrade - 1];

				// Values outside 1 to 13 keep the colour and the label already on the badge.
				text.text = activeGrade switch
				{
					1  => "CP",
					2  => "CE1",
					3  => "CE2",
					4  => "CM1",
					5  => "CM2",
					6  => "CE6",
					7  => "1AC",
					8  => "2AC",
					9  => "3AC",
					10 => "TC",
					11 => "PS",
					12 => "MS",
					13 => "GS",
					_  => text.text
				};
			}
			
			// Both layouts get the same tint; any other quiz type leaves the colours unchanged.
			switch (_quizType)
			{
				case "evaluation":
					uiElements.MainCanvas.Find("Quiz").GetComponent<Image>().color = new Color(0.6f, 0.255f, 0.596f, 1);
					uiElements.MainCanvas.Find("Quiz2").GetComponent<Image>().color = new Color(0.6f, 0.255f, 0.596f, 1);
					break;
				case "discover":
					uiElements.MainCanvas.Find("Quiz").GetComponent<Image>().color = new Color(0.988f, 0.725f, 0.314f, 1);
					uiElements.MainCanvas.Find("Quiz2").GetComponent<Image>().color = new Color(0.988f, 0.725f, 0.314f, 1);
					break;
			}
			
			
		}
		
		private async void UpdateQuestionUI(Question question)
		{
			// One answer with a non-empty image is enough to switch the whole question to the
			// picture layout.
			var hasPictureAnswers = question.answers.Any(answer => !string.IsNullOrEmpty(answer.image));
			
			if (hasPictureAnswers)
			{
				uiElements.MainCanvas.Find("Quiz").gameObject.SetActive(false);
				uiElements.MainCanvas.Find("Image").gameObject.SetActive(false);
				uiElements.MainCanvas.Find("Next").gameObject.SetActive(false);
				uiElements.MainCanvas.Find("Quiz2").gameObject.SetActive(true);
				uiElements.Question2InfoTextObject.text = question.info;
			}
			else
			{
				uiElements.MainCanvas.Find("Quiz2").gameObject.SetActive(false);
				uiElements.MainCanvas.Find("Quiz").gameObject.SetActive(true);
				uiElements.MainCanvas.Find("Image").gameObject.SetActive(true);
				uiElements.MainCanvas.Find("Next").gameObject.SetActive(true);
				uiElements.QuestionInfoTextObject.text = question.info;
				// The same image is loaded into the inline view and the zoomed view; both loads
				// are awaited, so the answers appear only after they finish.
				await GameUtility.LoadImageAsync("Quizzes/Images/", question.questionImage, uiElements.QuizImage, "");
				await GameUtility.LoadImageAsync("Quizzes/Images/", question.questionImage, uiElements.QuizImageFull.transform.Find("QuestionImage").GetComponent<Image>(), "");
			}

			CreateAnswers(question, hasPictureAnswers);
		}
		
	
		private void DisplayResolutionScreen(ResolutionScreenType type, string score)
		{
			UpdateResUI(type, score);
			// Raycasts on the main canvas stay off while the overlay shows, so answers cannot be
			// tapped again until DisplayTimedResolution turns them back on; the Finished case
			// returns first and leaves them off.
			uiElements.ResolutionScreenAnimator.SetInteger(_resStateHash, (int)ResolutionStates.Showing);
			uiElements.MainCanvasGroup.blocksRaycasts = false;
			
			if (type == ResolutionScreenType.Finished)
			{
				return;
			}
	
			// Stopping the old timer keeps a quick second answer from being hidden early by the
			// first answer's one-second wait.
			if (_ieDisplayTimedResolution != null)
			{
				StopCoroutine(_ieDisplayTimedResolution);
			}
	
			_ieDisplayTimedResolution = DisplayTimedResolution();
			StartCoroutine(_ieDisplayTimedResolution);
		}
	
		private IEnumerator DisplayTimedResolution()
		{
			yield return new WaitForSeconds(QuizUtility.ResolutionScreenDelay);
			uiElements.ResolutionScreenAnimator.SetInteger(_resStateHash, (int)ResolutionStates.Hidden);
			uiElements.MainCanvasGroup.blocksRaycasts = true;
		}
		
		private void UpdateResUI(ResolutionScreenType type, string score)
		{
			switch (type)
			{
				case ResolutionScreenType.Correct:
					uiElements.ResolutionBg.color = quizParameters.CorrectBgColor;
					uiElements.ResolutionStateInfoText.text = "CORRECT !";
					// Both outcomes show the message passed in: the points, or the extra info of a
					// question that must be answered right.
					uiElements.FinalScoreText.text = score;
					uiElements.DoneButton.SetActive(false);
					break;
				case ResolutionScreenType.Incorrect:
					uiElements.ResolutionBg.color = quizParameters.IncorrectBgColor;
					uiElements.ResolutionStateInfoText.text = "INCORRECT !";
					uiElements.FinalScoreText.text = score;
					uiElements.DoneButton.SetActive(false);
					break;
				case ResolutionScreenType.Finished:
				// Any unknown type falls through to the finished styling.
				default:
					uiElements.ResolutionBg.color = quizParameters.FinalBgColor;
					uiElements.ResolutionStateInfoText.text = "Terminé !";
					StartCoroutine(CalculateScore());
					uiElements.ResultUIElements.gameObject.SetActive(true);
					uiElements.DoneButton.SetActive(true);
					break;
			}
		}

		/// <summary>
		/// Counts up one point per frame: a final score of 25 shows 1 Points, then 2 Points,
		/// reaching 25 Points on the 25th frame. Discover quizzes show no score, and a zero or
		/// negative total jumps straight to 0 Points.
		/// </summary>
		private IEnumerator CalculateScore()
		{
			if (_quizType == "discover")
			{
				uiElements.FinalScoreText.text = "";
				yield break;
			}
			
			if (quizEvents.currentFinalScore <= 0)
			{
				uiElements.FinalScoreText.text = "0 Points";
				yield break;
			}
			
			int score = 0;
			
			while (score < quizEvents.currentFinalScore)
			{ 
				score++;
				uiElements.FinalScoreText.text = score + " Points";
				yield return null;
			}
		}

		/// <summary>
		/// Showing the full-size image hides the top buttons; CloseZoomImage reverses both steps.
		/// </summary>
		public void ZoomImage()
		{
			uiElements.QuizImageFull.SetActive(true);
			
			foreach (GameObject btn in uiElements.QuizTopButtons)
			{
				btn.SetActive(false);
			}
		}
		
		public void CloseZoomImage()
		{
			uiElements.QuizImageFull.SetActive(false);
			
			foreach (GameObject btn in uiElements.QuizTopButtons)
			{
				btn.SetActive(true);
			}
		}
		
		private void CreateAnswers(Question question, bool hasPictureAnswers = false)
		{
			EraseAnswers();

			// Fisher–Yates shuffle of answer indices: with four answers, n runs 3, 2, 1 and each
			// pass swaps slot n with a random slot from 0 to n, giving every order an equal
			// chance.
			List<int> mixedAnswers = Enumerable.Range(0, question.answers.Length).ToList();
			var rng = new System.Random();
			var n = mixedAnswers.Count;
			while (n > 1)
			{
				n--;
				var k = rng.Next(n + 1);
				(mixedAnswers[k], mixedAnswers[n]) = (mixedAnswers[n], mixedAnswers[k]);
			}

			if (hasPictureAnswers)
			{
				foreach (var answerIndex in mixedAnswers)
				{
					var answer = Instantiate(answer2Prefab, uiElements.Answers2ContentArea);
					// The original index is passed along, so the answer keeps its place in
					// question.answers even though its position on screen is shuffled.
					answer.UpdateData(question.answers[answerIndex].info, answerIndex, question.answers[answerIndex].image);
					_currentAnswers.Add(answer);
				}
			} else
			{
				foreach (var answerIndex in mixedAnswers)
				{
					var answer = Instantiate(answerPrefab, uiElements.AnswersContentArea);
					// Text answers get an empty image name.
					answer.UpdateData(question.answers[answerIndex].info, answerIndex, "");
					_currentAnswers.Add(answer);
				}
			}
			
		}

		private void EraseAnswers()
		{
			foreach (var answer in _currentAnswers)
			{
				Destroy(answer.gameObject);
			}

			_currentAnswers.Clear();
		}
	}
}
