/*
 * Lists students for the chosen grade and class. Start reads the teacher's comma-separated grades
 * from PlayerPrefs, hides grade toggles that are not in that list and switches on the toggle of
 * the active grade. It then stores the grade and class 1 back and loads the list. GetStudentsList
 * requests students by grade and class. HandleStudentsList clears every row except the one named
 * empty, then builds a StudentElement per entry, or shows the empty row.
 */
using System.Collections;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class StudentsListScript : MonoBehaviour
{
    /* ------ Public variables ------ */
    public Transform gradesContainer;
    public GameObject studentPrefab;
    public Transform contentHolder;
    
    /* ------ Private variables ----- */
    private int _activeGrade;
    private int _activeClass;

    private string[] _gradesArray;

    // Start is called before the first frame update
    void Start()
    {
        LoadingScript.Loading("Préparation de la page...", this);
        _activeGrade = PlayerPrefs.GetInt("lormelin_pxjr_prof_global_activeGrade");
        // The class is reset to 1 on every start, so the read just below always returns 1.
        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_activeClass", 1);
        _activeClass = PlayerPrefs.GetInt("lormelin_pxjr_prof_global_activeClass");
        
        { // Clean the grades
            var gradesRow = PlayerPrefs.GetString("lormelin_pxjr_prof_global_grade");
            _gradesArray = gradesRow.Split(',');
            foreach(Transform grade in gradesContainer)
            {
                var gradeNumber=grade.name.Replace("grade_", "");
                // Toggles are named grade_N; with a stored list of 3,5, grade_4 is hidden.
                if(!_gradesArray.Contains(gradeNumber))
                {
                    grade.gameObject.SetActive(false);
                }
                else if (!_gradesArray.Contains(_activeGrade.ToString()))
                { // First Start: set the active grade
                    _activeGrade = int.Parse(gradeNumber);
                }

                // Turn On the active Grade
                grade.GetComponent<Lean.Gui.LeanToggle>().On = gradeNumber == _activeGrade.ToString();
            }
        }
        
        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_activeGrade", _activeGrade);
        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_activeClass", 1);
        StartCoroutine(GetStudentsList());
    }

    public void UpdateGrade(int grade)
    {
        _activeGrade = grade;
        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_activeGrade", _activeGrade);
        ReloadStudentsList();
    }

    public void UpdateGroup(int group)
    {
        _activeClass = group;
        ReloadStudentsList();
    }
    
    public void ReloadStudentsList()
    {
        StartCoroutine(GetStudentsList());
    }

    private IEnumerator GetStudentsList()
    {
        LoadingScript.Loading("Chargement des élèves...",this);
        // The path gives grade then class, for example students/3/1.
        yield return GameManager.Instance.lormelinApi.GetData("students/" + _activeGrade+"/"+_activeClass, HandleStudentsList, false, true, true);
    }

    private void HandleStudentsList( JSONNode data)
    {
        foreach (Transform child in contentHolder)
        {
            // The empty marker is a fixed child of the content holder and is kept. The rows go
            // only when an answer comes, so the last answer alone fills the list.
            if (child.name != "empty")
            {
                Destroy(child.gameObject);
            }
        }
        if (data.Count == 0)
        {
            contentHolder.Find("empty").gameObject.SetActive(true);
        }
        else
        {
            contentHolder.Find("empty").gameObject.SetActive(false);
            foreach (var item in data)
            {
                var student = Instantiate(studentPrefab, contentHolder);
                student.GetComponent<StudentElement>().SetStudent(item);
            }
        }
        LoadingScript.StopLoading();
    }
}
