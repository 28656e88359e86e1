// Stand-in of TextMeshPro (TMP_Text, TextMeshProUGUI, TMP_InputField) for headless runs.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        public enum InputType { Standard, AutoCorrect, Password }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        static TMP_InputField s_Focused;

        [SerializeField] string m_Text = "";
        public InputType inputType;
        public SubmitEvent onSubmit = new SubmitEvent();

        /// <summary>
        /// Setting text here raises no event; TextMeshPro's setter also fires onValueChanged, which
        /// this stub lacks.
        /// </summary>
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public bool isFocused => s_Focused == this && isActiveAndEnabled;

        public void Select() => s_Focused = this;
        public void ForceLabelUpdate() { }

        void OnDisable()
        {
            if (s_Focused == this) s_Focused = null;
        }

        void Update()
        {
            if (!isFocused) return;
            foreach (var c in Input.inputString ?? "")
            {
                if (c == '\b') { if (text.Length > 0) text = text[..^1]; }
                else if (!char.IsControl(c)) text += c;
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) onSubmit.Invoke(text);
        }
    }
}
