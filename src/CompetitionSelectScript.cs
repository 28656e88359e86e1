/*
 * Lists the students of one grade for competition enrolment. Start reads the allowed grades
 * (comma-separated) and the last active grade from PlayerPrefs. It hides grade toggles that are
 * not allowed and switches on the one that matches the active grade. The active grade is saved
 * back and the list is fetched; ReloadStudentsList switches grade the same way. The handler
 * replaces all rows except the "empty" placeholder with one button per student.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CompetitionSelectScript : MonoBehaviour
{
    public Transform gradesContainer;
    public GameObject studentPrefab;
    public Transform contentHolder;
    
    private int _activeGrade = 0;
    private string[] _gradesArray;

    void Start()
    {
        LoadingScript.Loading("Préparation de la page...", this);
        _activeGrade = PlayerPrefs.GetInt("lormelin_pxjr_prof_global_activeGrade");
        var grades = PlayerPrefs.GetString("lormelin_pxjr_prof_global_grade");
        _gradesArray = grades.Split(',');
        foreach (Transform child in gradesContainer)
        {
            var currentGrade = child.name.Replace("grade_", "");
            // Toggle children are named "grade_" plus the grade, so "grade_4" is matched against
            // "4" in the list.
            if (!_gradesArray.Contains(currentGrade))
            {
                child.gameObject.SetActive(false);
            }
            else if (!_gradesArray.Contains(_activeGrade.ToString()))
            {
                // If the saved grade is not allowed, the first allowed child becomes active. With
                // grades "3,4" and a saved 5, grade_3 is chosen and grade_4 is then left off.
                _activeGrade = int.Parse(currentGrade);
            }
            child.GetComponent<Lean.Gui.LeanToggle>().On = currentGrade == _activeGrade.ToString();
        }
        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_activeGrade", _activeGrade);
        
        StartCoroutine(GetStudentsList());
    }

    public void ReloadStudentsList(int grade)
    {
        // Saved first because GetStudentsList reads the grade back from PlayerPrefs, not from an
        // argument.
        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_activeGrade", grade);
        StartCoroutine(GetStudentsList());
    }

    private IEnumerator GetStudentsList()
    {
        LoadingScript.Loading("Chargement des élèves...", this);
        _activeGrade = PlayerPrefs.GetInt("lormelin_pxjr_prof_global_activeGrade");

        yield return GameManager.Instance.lormelinApi.GetData("students/" + _activeGrade, HandleStudentsList, false, true);
    }

    private void HandleStudentsList(JSONNode data)
    {
        foreach (Transform child in contentHolder)
        {
            if (child.name == "empty") continue;
            Destroy(child.gameObject);
        }
        if (data.Count == 0)
        {
            contentHolder.Find("empty").gameObject.SetActive(true);
        }
        else
        {
            contentHolder.Find("empty").gameObject.SetActive(false);
            foreach (KeyValuePair<string, JSONNode> pair in data)
            {
                // Each key/value pair is passed as its JSON value to SetStudent.
                Instantiate(studentPrefab, contentHolder).GetComponent<CompetitionStudentButton>().SetStudent(pair);
            }
        }
        LoadingScript.StopLoading();
    }
}
