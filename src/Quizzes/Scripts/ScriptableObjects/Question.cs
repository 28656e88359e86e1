/*
 * Serializable quiz question holding its answers, timer and score values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Quizzes.Scripts.ScriptableObjects
{
    [Serializable]
    public class Question
    {
        public string info;

        public string moreInfo;

        
        public Answer[] answers;

        public string questionImage;
        public int timer;
        public int addScore;
        public bool shouldBeCorrect;

        public List<int> GetCorrectAnswers()
        {
            var list = new List<int>();

            // Collects the indices of correct answers in order. For example, answers marked false,
            // true, true give [1, 2], and no answers give an empty list.
            for (var i = 0; i < answers.Length; i++)
            {
                if (answers[i].isCorrect)
                    list.Add(i);
            }

            return list;
        }
    }
}
