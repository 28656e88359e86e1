/*
 * Groups the inspector references for the quiz screen: the main canvas, the quiz title, the image
 * with its full-size view and top buttons, and two answer areas, each with its own info text. It
 * also holds the resolution screen parts, the main canvas group and the result elements. Each
 * field is private and set in the inspector, with a matching read-only property. Other code can
 * use these objects but cannot swap them from code.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Quizzes.Scripts.Monos
{
    /// <summary>
    /// Every field is a reference, so a copy of this struct points to the same scene objects as the
    /// original.
    /// </summary>
    [Serializable]
    public struct UIElements
    {
        [SerializeField] private Transform mainCanvas;

        [Space] [SerializeField] private TextMeshProUGUI quizTitle;

        [SerializeField] private Image quizImage;
        [SerializeField] private GameObject quizImageFull;
        [SerializeField] private GameObject[] quizTopButtons;

        [Space] [SerializeField] private RectTransform answersContentArea;
        [SerializeField] private RectTransform answers2ContentArea;
        [SerializeField] private TextMeshProUGUI questionInfoTextObject;
        [SerializeField] private TextMeshProUGUI question2InfoTextObject;

        [SerializeField] private Image resolutionBg;
        [SerializeField] private TextMeshProUGUI resolutionStateInfoText;
        [SerializeField] private TextMeshProUGUI finalScoreText;
        [SerializeField] private GameObject doneButton;

        [Space] [SerializeField] private Animator resolutionScreenAnimator;
        [SerializeField] private CanvasGroup mainCanvasGroup;

        [Space] [SerializeField] private RectTransform resultUIElements;

        public Transform MainCanvas => mainCanvas;
        public TextMeshProUGUI QuizTitle => quizTitle;
        public Image QuizImage => quizImage;
        public GameObject QuizImageFull => quizImageFull;
        public GameObject[] QuizTopButtons => quizTopButtons;
        public RectTransform AnswersContentArea => answersContentArea;
        public RectTransform Answers2ContentArea => answers2ContentArea;
        public TextMeshProUGUI QuestionInfoTextObject => questionInfoTextObject;
        public TextMeshProUGUI Question2InfoTextObject => question2InfoTextObject;
        public Image ResolutionBg => resolutionBg;
        public TextMeshProUGUI ResolutionStateInfoText => resolutionStateInfoText;
        public TextMeshProUGUI FinalScoreText => finalScoreText;
        public GameObject DoneButton => doneButton;
        public Animator ResolutionScreenAnimator => resolutionScreenAnimator;
        public CanvasGroup MainCanvasGroup => mainCanvasGroup;
        public RectTransform ResultUIElements => resultUIElements;
    }
}
