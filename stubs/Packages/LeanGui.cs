// Stand-in of the Lean GUI and Lean Transition components the scripts use (LeanButton, LeanToggle, LeanWindow, LeanDrag, LeanSnap, LeanGraphicColor).
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Lean.Gui
{
    public class LeanButton : MonoBehaviour
    {
        public bool interactable = true;
        public UnityEvent OnClick = new UnityEvent();
    }

    public class LeanToggle : MonoBehaviour
    {
        [SerializeField] bool on;
        public UnityEvent OnOn = new UnityEvent();
        public UnityEvent OnOff = new UnityEvent();

        public bool On { get => on; set => Set(value); }

        public void Set(bool value)
        {
            if (value) TurnOn(); else TurnOff();
        }

        public void Toggle() => Set(!on);

        /// <summary>
        /// This only sets the flag and raises OnOn; Lean GUI's LeanToggle also plays its On
        /// transitions.
        /// </summary>
        public void TurnOn()
        {
            if (on) return;
            on = true;
            OnOn.Invoke();
        }

        public void TurnOff()
        {
            if (!on) return;
            on = false;
            OnOff.Invoke();
        }
    }

    public class LeanWindow : LeanToggle { }

    public class LeanDrag : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class LeanSnap : MonoBehaviour
    {
        public float HorizontalIntervalPixel = 10f, VerticalIntervalPixel = 10f;
        public float HorizontalOffset, VerticalOffset;
    }
}

namespace Lean.Transition.Method
{
    public class LeanGraphicColor : MonoBehaviour
    {
        [Serializable] public class State { public Color Value = Color.white; }

        public State Data = new State();
    }
}
