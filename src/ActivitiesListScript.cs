/*
 * Builds the activity list for the category and grade chosen in the previous scene. Start reads
 * both from PlayerPrefs, writes a French title, and starts a coroutine that requests
 * "activities/{type}/{grade}". The callback either shows the "empty" placeholder or adds one
 * numbered ActivityButton per returned entry, and then clears the loading overlay.
 */
using System.Collections;
using SimpleJSON;
using TMPro;
using UnityEngine;

public class ActivitiesListScript : MonoBehaviour
{
    public GameObject activityPrefab;
    public Transform contentHolder;

    public GameObject title;

    int _grade;
    string _activityType;

    // Start is called before the first frame update
    void Start()
    {
        LoadingScript.Loading("Préparation de la page...", this);

        _grade = PlayerPrefs.GetInt("lormelin_pxjr_prof_global_activeGrade");
        _activityType = PlayerPrefs.GetString("lormelin_pxjr_prof_global_activityType");

        // Unknown or missing types fall back to the discovery label, which matches the first
        // category.
        var activityTypeTitle = _activityType switch
        {
            "guided" => "Activité encadrée",
            "production" => "Activité de production",
            "evaluation" => "Activité d'évaluation",
            _ => "Activité de découverte"
        };

        // Grades with no label add nothing to the title. Example: type "guided" with grade 3 gives
        // "Activité encadrée (CE2)".
        activityTypeTitle += _grade switch
        {
            1 => " (CP)",
            2 => " (CE1)",
            3 => " (CE2)",
            4 => " (CM1)",
            5 => " (CM2)",
            6 => " (CE6)",
            9550291 => " (1 ASC)",
            9550292 => " (2 ASC)",
            9550293 => " (3 ASC)",
            9550294 => " (TC)",
            _ => ""
        };

        title.GetComponent<TextMeshProUGUI>().text = activityTypeTitle;

        StartCoroutine(GetActivitiesList());
    }

    IEnumerator GetActivitiesList()
    {
        LoadingScript.Loading("Chargement des activités...", this);

        // With type "production" and grade 4, the request path is "activities/production/4". The
        // list is built only when the API invokes HandleActivitiesList.
        yield return GameManager.Instance.lormelinApi.GetData(
            "activities/" + _activityType + "/" + _grade, HandleActivitiesList, false, true, true);
    }

    void HandleActivitiesList(JSONNode data)
    {
        // Numbering starts at 1 and follows the order of the returned entries. ActivityButton
        // prints it with two digits, so the first entry shows as "01.".
        var count = 1;

        if (data.Count == 0)
        {
            GameObject.Find("empty").SetActive(true);
        }
        else
        {
            GameObject.Find("empty").SetActive(false);
            foreach (var pair in data)
            {
                var activity = Instantiate(activityPrefab, contentHolder);
                activity.GetComponent<ActivityButton>().SetActivity(pair.Value, count);
                count++;
            }
        }

        // Runs on both branches, so the overlay opened in GetActivitiesList is always dismissed
        // once data arrives.
        LoadingScript.StopLoading();
    }
}
