/*
 * Shows the QR-scan button only on Android and iPhone, and lets the teacher pick an activity
 * category for the active grade. At start it reads the teacher's comma-separated grade list and
 * the saved active grade from PlayerPrefs. It hides each grade toggle not in the list, picks an
 * active grade, and saves it back. Each category button stores its activity type key in
 * PlayerPrefs and then loads the list scene, which reads that key and the active grade.
 */
using System.Linq;
using UnityEngine;

public class ActivitiesCategoriesScript : MonoBehaviour
{
    public Transform gradesContainer;
    public GameObject qrCodeBtn;
    string[] _gradesArray;

    void Start()
    {
        // test if the device's platform is mobile
        if (Application.platform == RuntimePlatform.Android ||
            Application.platform == RuntimePlatform.IPhonePlayer)
        {
            qrCodeBtn.SetActive(true);
        }
        else
        {
            qrCodeBtn.SetActive(false);
        }

        // Get grades
        string grades = PlayerPrefs.GetString("lormelin_pxjr_prof_global_grade");
        // Entries are compared as strings against the digits left after "grade_" is stripped from
        // each child's name, so "1,3" matches children named grade_1 and grade_3.
        _gradesArray = grades.Split(',');
        int activeGrade = PlayerPrefs.GetInt("lormelin_pxjr_prof_global_activeGrade");

        foreach (Transform grade in gradesContainer)
        {
            string gradeId = grade.name.Replace("grade_", "");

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

        // Saved even when unchanged, so the list scene and the activity buttons read a grade the
        // teacher actually has.
        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_activeGrade", activeGrade);
    }

    public void LoadDiscover()
    {
        PlayerPrefs.SetString("lormelin_pxjr_prof_global_activityType", GameUtility.ActivityTypes[0]);
        LoadActivitiesList();
    }

    public void LoadGuided()
    {
        PlayerPrefs.SetString("lormelin_pxjr_prof_global_activityType", GameUtility.ActivityTypes[1]);
        LoadActivitiesList();
    }

    public void LoadProduction()
    {
        PlayerPrefs.SetString("lormelin_pxjr_prof_global_activityType", GameUtility.ActivityTypes[2]);
        LoadActivitiesList();
    }

    public void LoadEvaluation()
    {
        PlayerPrefs.SetString("lormelin_pxjr_prof_global_activityType", GameUtility.ActivityTypes[3]);
        LoadActivitiesList();
    }

    /// <summary>
    /// The shared endpoint of the four category buttons, which differ only in the ActivityTypes
    /// index they store before it runs.
    /// </summary>
    private static void LoadActivitiesList()
    {
        GameManager.Instance.LoadScene("ActivitiesListScene");
    }

    public void LoadAr()
    {
        GameManager.Instance.LoadScene("ActivitiesQrScene");
    }
}
