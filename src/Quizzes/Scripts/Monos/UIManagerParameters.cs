/*
 * Colours of the quiz resolution screen, set in the inspector: one per outcome.
 */
using System;
using UnityEngine;

namespace Quizzes.Scripts.Monos
{
    [Serializable]
    public struct UIManagerParameters
    {
        [SerializeField] private Color correctBgColor;
        [SerializeField] private Color incorrectBgColor;
        [SerializeField] private Color finalBgColor;

        public Color CorrectBgColor => correctBgColor;
        public Color IncorrectBgColor => incorrectBgColor;
        public Color FinalBgColor => finalBgColor;
    }

    // Values of the ScreenState integer of the resolution screen animator.
    public enum ResolutionStates
    {
        Hidden,
        Showing
    }
}
