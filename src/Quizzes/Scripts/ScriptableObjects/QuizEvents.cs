/*
 * Serves as a shared event hub asset. Components that reference the same QuizEvents instance
 * subscribe to its delegate fields and raise them. It also carries the running final score between
 * them.
 */
using Quizzes.Scripts.Monos;

namespace Quizzes.Scripts.ScriptableObjects
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "QuizEvents", menuName = "Quiz/new QuizEvents")]
    public class QuizEvents : ScriptableObject
    {
        /// <summary>
        /// These are plain delegate fields, not events, so any holder of the asset can invoke or
        /// replace them. Raisers use ?. because a field may have no subscribers.
        /// </summary>
        public UpdateQuizUICallback UpdateQuizUI;
        public UpdateQuestionUICallback UpdateQuestionUI;
        public UpdateAnswerUICallback UpdateAnswerUI;

        public DisplayResolutionScreenCallback DisplayResolutionScreen;
        public ScoreUpdatedCallback ScoreUpdated;

        /// <summary>
        /// QuizManager sets this to zero when the questions load and adds each correct answer's
        /// points to it.
        /// </summary>
        [HideInInspector] public int currentFinalScore;

        public delegate void UpdateQuizUICallback();

        public delegate void UpdateQuestionUICallback(Question question);

        public delegate void UpdateAnswerUICallback(AnswerData pickedAnswer);

        public delegate void DisplayResolutionScreenCallback(QuizUIManager.ResolutionScreenType type, string score);

        public delegate void ScoreUpdatedCallback();
    }
}
