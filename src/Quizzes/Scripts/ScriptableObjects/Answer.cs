/*
 * Serializable quiz answer: a correctness flag plus text and image strings that default to empty.
 */
using System;
using UnityEngine;


namespace Quizzes.Scripts.ScriptableObjects
{
    [Serializable]
    public class Answer
    {
        public bool isCorrect;
        public string info = string.Empty;

        public string image = string.Empty;
    }
}
