/*
 * Lists the students' progress on the activity whose id the list scene saved in PlayerPrefs. Start
 * shows the loading overlay and starts a coroutine that clears the old rows and requests
 * "activities/track/{id}". The callback builds the header from the saved activity type and grade
 * plus the returned title. It then shows either the "empty" placeholder or one
 * ActivityStudentElement row per student, and clears the overlay.
 */
using System.Collections;
using SimpleJSON;
using TMPro;
using UnityEngine;

public class ActivityTrackScript : MonoBehaviour
{
    public GameObject activityTrackPrefab;

    public TextMeshProUGUI title1;
    public TextMeshProUGUI title2;

    public Transform contentHolder;

    // Start is called before the first frame update
    void Start()
    {
        LoadingScript.Loading("Préparation de la page...", this);

        StartCoroutine(GetStudentsList());
    }

    IEnumerator GetStudentsList()
    {
        LoadingScript.Loading("Chargement des élèves...", this);

        // Clear content holder
        foreach (Transform child in contentHolder)
            if (child.name != "empty")
                Destroy(child.gameObject);

        var id = PlayerPrefs.GetInt("lormelin_pxjr_prof_global_activityId");

        yield return GameManager.Instance.lormelinApi.GetData(
            "activities/track/" + id, HandleStudentsList, false, true, true);
    }

    void HandleStudentsList(JSONNode data)
    {
        var grade = PlayerPrefs.GetInt("lormelin_pxjr_prof_global_activeGrade");
        // Uses the same grade labels as the activity list title, with a dash instead of brackets.
        // Unknown grades add nothing.
        var gradeString = grade switch
        {
            1 => " - CP",
            2 => " - CE1",
            3 => " - CE2",
            4 => " - CM1",
            5 => " - CM2",
            6 => " - CE6",
            9550291 => " - 1 ASC",
            9550292 => " - 2 ASC",
            9550293 => " - 3 ASC",
            9550294 => " - TC",
            _ => ""
        };

        var type = PlayerPrefs.GetString("lormelin_pxjr_prof_global_activityType");
        var typeString = type switch
        {
            "guided" => "Activité encadrée",
            "production" => "Activité de production",
            "evaluation" => "Activité d'évaluation",
            _ => "Activité de découverte"
        };

        // Example: type "production" with grade 4 gives "Activité de production - CM1".
        title1.text = typeString + gradeString;
        title2.text = data["title"];

        // Reads the "students" array of the response; the activity's own title comes from the
        // top-level "title" field.
        if (data["students"].Count == 0)
        {
            contentHolder.Find("empty").gameObject.SetActive(true);
        }
        else
        {
            contentHolder.Find("empty").gameObject.SetActive(false);
            foreach (var pair in data["students"])
            {
                var student = Instantiate(activityTrackPrefab, contentHolder);
                student.GetComponent<ActivityStudentElement>().SetStudent(pair.Value);
            }
        }

        LoadingScript.StopLoading();
    }
}
