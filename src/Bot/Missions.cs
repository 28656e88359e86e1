/*
 * Serializable holder for a Mission array that starts empty instead of null.
 */
using UnityEngine;
using Quizzes.Scripts.ScriptableObjects;

namespace Bot
{
    [System.Serializable]
    public class Missions
    {
        public Mission[] missions = new Mission[0];

    }
}
