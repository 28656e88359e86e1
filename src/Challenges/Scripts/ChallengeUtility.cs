/*
 * Holds the shared colour table and loads the list of challenges for a grade. GetChallenges shows
 * a loading message and runs FetchChallengesCoroutine on the given MonoBehaviour. That coroutine
 * requests challenges/grade/{grade}, builds a ChallengeBase from each returned entry's fields and
 * passes the resulting array to the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Challenges.Scripts
{
    public static class ChallengeUtility
    {
        /// <summary>
        /// Indexed by colour code; ChallengeClick01Script uses codes 0 to 6 from these ten entries.
        /// </summary>
        public static readonly List<Color> Colors = new List<Color>
        {
            new Color(0.8f, 0f, 1f, 1f),
            new Color(0.5f, 0.75f, 0.5f, 1f),
            new Color(1f, 0.7f, 0f, 1f),
            new Color(0f, 0.75f, 1f, 1f),
            new Color(1f, 0f, 0f, 1f),
            new Color(1f, 0.5f, 0f, 1f),
            new Color(0.25f, 0.75f, 0.25f, 1f),
            new Color(1f, 0.5f, 0.4f, 1f),
            new Color(0.4f, 0.5f, 1f, 1f),
            new Color(1f, 0f, 0.5f, 1f)
        };

        public static void GetChallenges(MonoBehaviour monoBehaviour, int grade, Action<ChallengeBase[]> callback)
        {
            LoadingScript.Loading("Chargement des défis...", monoBehaviour);
            // The coroutine runs on the caller's MonoBehaviour, so Unity stops it if that object
            // is disabled or destroyed.
            monoBehaviour.StartCoroutine(FetchChallengesCoroutine(grade, callback));
        }

        private static IEnumerator FetchChallengesCoroutine(int grade, Action<ChallengeBase[]> callback)
        {
            // Wait for the GetData call to complete
            yield return GameManager.Instance.lormelinApi.GetData($"challenges/grade/{grade}", result =>
            {
                var challenges = new List<ChallengeBase>();

                // A parse error stops at the failing entry, but the entries built before it are
                // still passed on, so the callback runs even on bad data, possibly with an empty
                // array.
                try
                {
                    foreach (var item in result)
                    {
                        var name = item.Value["name"].Value;
                        var challengeId = item.Value["challengeId"].Value;
                        var icon = item.Value["icon"].Value;
                        var sceneName = item.Value["sceneName"].Value;
                        var scriptName = item.Value["scriptName"].Value;
                        var onlyPC = item.Value["onlyPC"].AsBool;
                        var description = item.Value["description"].Value;
                        var hearts = item.Value["hearts"].AsInt;
                        var pix = item.Value["pix"].AsInt;

                        var challenge = new ChallengeBase(name, challengeId, icon, sceneName,
                            scriptName, onlyPC, description, hearts, pix);

                        challenges.Add(challenge);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Failed to parse data from server. Error: " + e.Message);
                }

                callback(challenges.ToArray());
            }, false, true, true);
        }
    }
}
