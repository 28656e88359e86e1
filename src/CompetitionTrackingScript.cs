/*
 * Shows the competition tracking list: it clears earlier rows except the "empty" placeholder,
 * fetches the tracking data and adds one progress row per entry, or shows the placeholder when
 * nothing comes back.
 */
using System.Collections;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompetitionTrackingScript : MonoBehaviour
{
    public GameObject studentPrefab;
    public Transform contentHolder;

    void Start()
    {
        LoadingScript.Loading("Préparation de la page...", this);
        StartCoroutine(GetStudentsList());
    }

    private IEnumerator GetStudentsList()
    {
        LoadingScript.Loading("Chargement des élèves...", this);
        
        // Rows are cleared before the request so a reload does not stack new rows on old ones.
        foreach (Transform child in contentHolder)
        {
            if (child.name == "empty") continue;
            Destroy(child.gameObject);
        }

        yield return GameManager.Instance.lormelinApi.GetData("scratch/tracking", HandleStudentsList, false, true);
    }

    private void HandleStudentsList(JSONNode data)
    {
        // With no entries only the placeholder is shown.
        if (data.Count == 0)
        {
            contentHolder.Find("empty").gameObject.SetActive(true);
        }
        else
        {
            contentHolder.Find("empty").gameObject.SetActive(false);
            foreach (var pair in data)
            {
                Instantiate(studentPrefab, contentHolder).GetComponent<CompetitionStudentTrackingButton>().SetStudent(pair);
            }
        }
        LoadingScript.StopLoading();
    }
}
