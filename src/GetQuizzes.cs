/*
 * Fetches the quiz list when the scene starts and builds one numbered button per quiz. Clicking a
 * button stores that quiz's id and name in PlayerPrefs and opens QuizScene.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GetQuizzes : MonoBehaviour
{
    [SerializeField] private GameObject quizPrefab;
    [SerializeField] private Transform quizzesParent;

    void Start()
    {
        StartCoroutine(GetQuizzesData());
    }

    IEnumerator GetQuizzesData()
    {
        yield return GameManager.Instance.lormelinApi.GetData("quizzes/", HandleQuizzes, false, true, true);
    }

    private void HandleQuizzes(JSONNode data)
    {
        // The numbers shown start at 1 and follow the order in which the JSON lists the quizzes.
        int index = 1;
        foreach (KeyValuePair<string, JSONNode> quiz in data)
        {
            GameObject go = Instantiate(quizPrefab, quizzesParent);
            go.transform.Find("Icon").GetComponent<Text>().text = index.ToString();
            go.transform.Find("Title").GetComponent<Text>().text = quiz.Value["name"];
            // Each button's lambda captures its own quiz, because foreach makes a fresh variable
            // on each pass.
            go.GetComponent<Button>().onClick.AddListener(() =>
            {
                PlayerPrefs.SetInt(GameUtility.PlayerPrefKeyGlobal + "loadQuiz", quiz.Value["id"]);
                PlayerPrefs.SetString(GameUtility.PlayerPrefKeyQuiz + "title", quiz.Value["name"]);

                SceneManager.LoadScene("QuizScene");
            });

            index++;
        }
    }
}
