/*
 * Marks a competition as done: it opens the loading overlay, runs a coroutine on the caller that
 * posts {"id": competitionId}, and on success closes the overlay and goes back one scene; on
 * failure it shows a loading error and stays.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

public static class CompetitionUtility
{
    public static void SetCompetitionDone(MonoBehaviour monoBehaviour, int competitionId)
    {
        LoadingScript.Loading("Enregistrement de votre progression...", monoBehaviour);
        // A static class cannot start coroutines, so the caller's MonoBehaviour runs it and its
        // lifetime bounds the request.
        monoBehaviour.StartCoroutine(SaveProgressCoroutine(competitionId));
    }

    private static IEnumerator SaveProgressCoroutine(int competitionId)
    {
        var data = new JSONObject
        {
            ["id"] = competitionId
        };
        yield return GameManager.Instance.lormelinApi.PostData("scratch/done", response =>
        {
            Debug.Log(response);
            if (!response)
            {
                LoadingScript.LoadingError();
                return;
            }
            LoadingScript.StopLoading();
            // Goes back one entry in GameManager's scene history.
            GameManager.Instance.PreviousScene();
        }, false, true, data);
    }
}
