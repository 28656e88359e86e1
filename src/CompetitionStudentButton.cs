/*
 * One student row on the selection page: SetStudent fills the name and class and sets the toggle
 * from "is_scratch" == 1. Switching the toggle posts activate or deactivate for the stored id.
 * _sendNewState keeps toggle changes made by code from being sent, both the first setup and the
 * revert after a failed request.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CompetitionStudentButton : MonoBehaviour
{
    /// <summary>
    /// The student's id from "id", used in the activate/deactivate path.
    /// </summary>
    private int _student;
    /// <summary>
    /// False while SetStudent sets the toggle, so that first change does not post; set to true once
    /// the row is filled.
    /// </summary>
    private bool _sendNewState = false;

    public void SetStudent(SimpleJSON.JSONNode student)
    {
        _student = student["id"];
        transform.Find("Name").GetComponent<TextMeshProUGUI>().text = student["name"];
        transform.Find("Grade").GetComponent<TextMeshProUGUI>().text = student["class"];
        transform.Find("Toggle").GetComponent<Lean.Gui.LeanToggle>().On = student["is_scratch"] == 1;
        _sendNewState = true;
    }

    public void ActivateStudent()
    {
        if (_sendNewState) ToggleStudent();
        else _sendNewState = true;
    }
    
    public void DeactivateStudent()
    {
        if (_sendNewState) ToggleStudent(false);
        else _sendNewState = true;
    }

    private void ToggleStudent(bool newState = true)
    {
        LoadingScript.Loading(newState ? "Activation de l'élève..." : "Désactivation de l'élève...", this);
        StartCoroutine(GameManager.Instance.lormelinApi.PostData("scratch/" + (newState ? "activate" : "deactivate")  + "/" + _student, response =>
        {

            if (response)
            {
                Notification.Show("Vous avez " + (newState ? "activé" : "désactivé") + " l'élève.", NotificationType.Success, 650);
            }
            else
            {
                Notification.Show("Une erreur s'est produite lors de l'activation de la competition.", NotificationType.Error, 650);
                // Cleared before the toggle is flipped back, so the callback fired by the revert
                // only re-arms the flag.
                _sendNewState = false;
                transform.Find("Toggle").GetComponent<Lean.Gui.LeanToggle>().Toggle();
            }  
            LoadingScript.StopLoading();
        }));
    }
}
