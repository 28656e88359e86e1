/*
 * Shared quiz file constants: a question folder under Application.dataPath, a file name and a
 * delay.
 */
using UnityEngine;

namespace Quizzes.Scripts.Utilities
{
    public static class QuizUtility
    {
        public static string FileDir => $"{Application.dataPath}/Quizzes/Questions/";

        public const string FileName = "Q";

        public const float ResolutionScreenDelay = 1;
    }
}
