/*
 * Holds a quiz's questions and moves them between JSON and either the server or a file. Write
 * saves pretty-printed JSON to a path, and the file-based Fetch reads it back and reports success
 * through its out flag. The server Fetch shows a loading message and starts a coroutine on the
 * given MonoBehaviour. That coroutine requests the quiz by id, stores its type and random flag in
 * PlayerPrefs, and passes the parsed questions to the callback.
 */
using System;
using System.Collections;
using Quizzes.Scripts.ScriptableObjects;
using SimpleJSON;
using UnityEngine;


namespace Quizzes.Scripts.Utilities
{
    [Serializable]
    public class Data
    {
        public Question[] questions = new Question[0];

        /// <summary>
        /// Errors are logged rather than thrown, so the caller gets no signal that the write
        /// failed.
        /// </summary>
        public static void Write(Data data, string path)
        {
            try
            {
                var json = JsonUtility.ToJson(data, true);

                System.IO.File.WriteAllText(path, json);
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to write data to '{path}'. Error: {ex.Message}");
            }
        }

        public static void Fetch(MonoBehaviour monoBehaviour, int quizId, Action<Data> callback)
        {
            LoadingScript.Loading("Chargement des questions...", monoBehaviour);
            monoBehaviour.StartCoroutine(FetchDataCoroutine(quizId, callback));
        }

        private static IEnumerator FetchDataCoroutine(int quizId, Action<Data> callback)
        {
            // The package field is itself a JSON string parsed by JsonUtility into Data. If any
            // step fails, the two PlayerPrefs keys are deleted and the callback receives an empty
            // Data.
            yield return GameManager.Instance.lormelinApi.GetData($"quizzes/id/{quizId}", result =>
            {
                var data = new Data();
                try
                {
                    PlayerPrefs.SetString(PrefsKeys.Keys.quizType, result["quiz_type"].Value);
                    PlayerPrefs.SetInt(PrefsKeys.Keys.isRandom, result["isRandom"].AsInt);
                    data = JsonUtility.FromJson<Data>(result["package"].Value);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Failed to parse data from server. Error: {ex.Message}");
                    PlayerPrefs.DeleteKey(PrefsKeys.Keys.quizType);
                    PlayerPrefs.DeleteKey(PrefsKeys.Keys.isRandom);
                }

                callback(data);
            }, showLoading: false);
        }

        /// <summary>
        /// result is false, with an empty Data, when the file is missing or cannot be read or
        /// parsed. It is true only after JsonUtility has read the file.
        /// </summary>
        public static Data Fetch(out bool result, string filePath)
        {
            if (!System.IO.File.Exists(filePath))
            {
                result = false;
                return new Data();
            }

            try
            {
                var data = JsonUtility.FromJson<Data>(System.IO.File.ReadAllText(filePath));

                result = true;

                return data;
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to fetch data from '{filePath}'. Error: {ex.Message}");

                result = false;

                return new Data();
            }
        }
    }
}
