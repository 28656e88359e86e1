/*
 * Shows the challenges for the teacher's active grade. Each load syncs the grade toggles with the
 * stored grade list and repairs the active grade in the same way as the activity categories
 * screen. It then destroys the old challenge buttons and asks ChallengeUtility for the challenges
 * of that grade. RefreshChallenges repeats the whole load, so a grade change that updates
 * PlayerPrefs is picked up. The callback either shows the empty element or creates one
 * ChallengeButton per challenge, and then clears the loading overlay.
 */
using System.Linq;
using Challenges.Scripts;
using UnityEngine;

public class ChallengesListScript : MonoBehaviour
{
    public GameObject challengePrefab;
    public GameObject emptyElement;
    public Transform contentHolder;

    public Transform gradesContainer;
    string[] _gradesArray;

    ChallengeBase[] _challengesList;

    // Start is called before the first frame update
    void Start()
    {
        LoadingScript.Loading("Préparation de la page...", this);

        GetChallengesList();
    }

    public void RefreshChallenges()
    {
        GetChallengesList();
    }

    private void GetChallengesList()
    {
        LoadingScript.Loading("Chargement des défis...", this);

        // Get grades
        string grades = PlayerPrefs.GetString("lormelin_pxjr_prof_global_grade");
        _gradesArray = grades.Split(',');
        int activeGrade = PlayerPrefs.GetInt("lormelin_pxjr_prof_global_activeGrade");

        foreach (Transform grade in gradesContainer)
        {
            string gradeId = grade.name.Replace("grade_", "");

            // Toggles whose digits are not in the teacher's list are hidden. If the saved grade is
            // not listed, the first listed toggle becomes the active grade.
            if (!_gradesArray.Contains(gradeId))
            {
                grade.gameObject.SetActive(false);
            }
            else if (!_gradesArray.Contains(activeGrade.ToString()))
            {
                activeGrade = int.Parse(gradeId);
            }

            grade.GetComponent<Lean.Gui.LeanToggle>().On = gradeId == activeGrade.ToString();
        }

        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_activeGrade", activeGrade);

        // Old buttons are removed before the request, so a refresh never shows the previous
        // grade's challenges next to the new ones.
        foreach (Transform child in contentHolder)
            Destroy(child.gameObject);
        
        ChallengeUtility.GetChallenges(
            this, activeGrade, HandleChallengesList);
    }

    void HandleChallengesList(ChallengeBase[] challenges)
    {
        // A null result is treated like an empty list, so the empty element shows and the overlay
        // still closes.
        if (challenges == null || challenges.Length == 0)
        {
            emptyElement.SetActive(true);
        }
        else
        {
            emptyElement.SetActive(false);
            foreach (var challenge in challenges)
            {
                Instantiate(challengePrefab, contentHolder)
                    .GetComponent<ChallengeButton>()
                    .SetChallenge(challenge);
            }
        }

        LoadingScript.StopLoading();
    }
}
