/*
 * Builds the competition results page. Start clears earlier rows, keeping the three fixed
 * children, and fetches the results. The handler fills the three podium slots from the first three
 * entries and instantiates a row for each later one. If any listed student has "statu" 0, the
 * show-results toggle starts off. After the list is filled it shows a welcome modal, once per
 * device, then an optional notice modal. The toggle's callbacks post the new visibility, and
 * _sendNewState stops changes made by code from being posted back.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CompetitionResultScript : MonoBehaviour
{
    public Transform top1;
    public Transform top2;
    public Transform top3;

    public GameObject modalWelcome;
    public GameObject modalNotice;
    public Transform showResults;

    public GameObject studentPrefab;
    public Transform contentHolder;
    
    private string _notice = "";
    /// <summary>
    /// Starts true and is only ever cleared, when a student with "statu" 0 is found; it sets the
    /// toggle's first state.
    /// </summary>
    private bool _resultsActive = true;
    /// <summary>
    /// While false, the next toggle callback only sets it to true instead of posting, so a toggle
    /// change made by code is not sent to the server.
    /// </summary>
    private bool _sendNewState = false;

    void Start()
    {
        LoadingScript.Loading("Préparation de la page...", this);
        StartCoroutine(GetStudentsList());
    }

    private IEnumerator GetStudentsList()
    {
        LoadingScript.Loading("Chargement des résultats...", this);

        foreach (Transform child in contentHolder)
        {
            var childName = child.name;
            // These three children are fixed layout and must survive so they can be shown or
            // hidden below.
            if (childName == "empty" || childName == "Top" || childName == "ShowResults") continue;
            Destroy(child.gameObject);
        }

        yield return GameManager.Instance.lormelinApi.GetData("scratch/results", HandleStudentsList, false, true);
    }

    private void HandleStudentsList(JSONNode data)
    {
        var results = data["results"];

        var notice = data["notice"];
        // A notice is stored only when it is non-empty; SecondModal skips the notice modal while
        // _notice is "".
        if (notice != null && notice.Value != "")
        {
            _notice = notice.Value;
        }

        if (results.Count == 0)
        {
            contentHolder.Find("empty").gameObject.SetActive(true);
            contentHolder.Find("Top").gameObject.SetActive(false);
            contentHolder.Find("ShowResults").gameObject.SetActive(false);
        }
        else
        {
            contentHolder.Find("empty").gameObject.SetActive(false);
            contentHolder.Find("Top").gameObject.SetActive(true);
            contentHolder.Find("ShowResults").gameObject.SetActive(true);
            if (results.Count > 0)
            {
                top1.GetComponent<CompetitionResultButton>().SetResult(results[0], 1);
            }
            
            if (results.Count > 1)
            {
                top2.GetComponent<CompetitionResultButton>().SetResult(results[1], 2);
            }

            if (results.Count > 2)
            {
                top3.GetComponent<CompetitionResultButton>().SetResult(results[2], 3);
            }
            
            // The first three entries go to the podium, not to instantiated rows, so their status
            // is checked in a separate loop.
            for (var i = 0; i < 3 && i < results.Count; i++)
            {
                if (results[i]["statu"].AsInt == 0)
                {
                    _resultsActive = false;
                }
            }
            for (var i = 3; i < results.Count; i++)
            {
                if (results[i]["statu"].AsInt == 0)
                {
                    _resultsActive = false;
                }
                // Rows are numbered from 1: results[3] is shown as position 4.
                Instantiate(studentPrefab, contentHolder).GetComponent<CompetitionResultButton>().SetResult(results[i], i + 1);
            }
        }
        FirstModal();

        // The toggle is set while _sendNewState is still false, so any callback this triggers only
        // re-arms the flag and posts nothing.
        showResults.GetComponent<Lean.Gui.LeanToggle>().On = _resultsActive;
        _sendNewState = true;

        LoadingScript.StopLoading();
    }

    private void FirstModal()
    {
        // Once the welcome has been dismissed on this device, it skips straight to the notice.
        if (PlayerPrefs.GetInt("lormelin_pxjr_prof_global_ignoreWelcome") == 1)
        {
            SecondModal();
            return;
        }
        var fullName = PlayerPrefs.GetString("lormelin_pxjr_prof_global_name");
        modalWelcome.transform.Find("Panel").Find("Welcome").GetComponent<Text>().text = $"Bonjour {fullName}";
        modalWelcome.GetComponent<Lean.Gui.LeanWindow>().TurnOn();
    }

    public void SecondModal()
    {
        // Persists the flag so later loads skip the welcome; the notice modal opens only if a
        // notice was received.
        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_ignoreWelcome", 1);
        modalWelcome.GetComponent<Lean.Gui.LeanWindow>().TurnOff();
        
        if (_notice == "")
        {
            return;
        }
        modalNotice.transform.Find("Panel").Find("Text").GetComponent<Text>().text = _notice;
        modalNotice.GetComponent<Lean.Gui.LeanWindow>().TurnOn();
    }
    
    public void ActivateResults()
    {
        Debug.Log("ActivateResults");
        // Posts only for user changes; a change made by code just re-arms the flag.
        if (_sendNewState) ToggleResults();
        else _sendNewState = true;
    }
    
    public void DeactivateResults()
    {
        Debug.Log("DeactivateResults");
        if (_sendNewState) ToggleResults(false);
        else _sendNewState = true;
    }
    
    private void ToggleResults(bool newState = true)
    {
        StartCoroutine(GameManager.Instance.lormelinApi.PostData("scratch/" + (newState ? "activate_results" : "deactivate_results"), response =>
        {

            if (response)
            {
                Notification.Show(newState ? "Les résultats ont été affichés avec succès." : "Les résultats ont été masqués avec succès.");
            }
            else
            {
                // On failure the flag is cleared before the toggle is flipped back, so the
                // callback from the revert only re-arms it and sends nothing.
                Notification.Show(newState ? "Une erreur s'est produite lors de l'affichage des résultats." : "Une erreur s'est produite lors du masquage des résultats.", NotificationType.Error, 650);
                _sendNewState = false;
                showResults.GetComponent<Lean.Gui.LeanToggle>().Toggle();
            } 
        }));
    }
}
