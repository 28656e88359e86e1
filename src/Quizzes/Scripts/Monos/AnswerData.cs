/*
 * One answer button of the quiz. UpdateData fills its text, keeps the answer's index in the
 * question and loads its picture when it has one. A click on the Button of this object toggles
 * the picked look and raises UpdateAnswerUI on the shared QuizEvents; Reset clears the pick.
 */
using Quizzes.Scripts.ScriptableObjects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Quizzes.Scripts.Monos
{
    public class AnswerData : MonoBehaviour
    {
        [SerializeField] private QuizEvents quizEvents;

        [Space] [SerializeField] private TextMeshProUGUI infoTextObject;
        [SerializeField] private Image answerImage;
        [SerializeField] private Image toggle;

        [Space] [SerializeField] private Color uncheckedColor = Color.white;
        [SerializeField] private Color checkedColor = new Color(0.3f, 0.75f, 0.3f);

        private bool _checked;

        public int AnswerIndex { get; private set; }

        private void Awake()
        {
            var button = GetComponent<Button>();
            if (button != null)
                button.onClick.AddListener(SwitchState);
        }

        public async void UpdateData(string info, int index, string image)
        {
            infoTextObject.text = info;
            AnswerIndex = index;

            if (!string.IsNullOrEmpty(image))
                await GameUtility.LoadImageAsync("Quizzes/Images/", image, answerImage, "");
        }

        public void Reset()
        {
            _checked = false;
            UpdateUI();
        }

        private void SwitchState()
        {
            _checked = !_checked;
            UpdateUI();
            quizEvents.UpdateAnswerUI?.Invoke(this);
        }

        private void UpdateUI()
        {
            if (toggle != null)
                toggle.color = _checked ? checkedColor : uncheckedColor;
        }
    }
}
