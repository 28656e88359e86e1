/*
 * Fills one student row from a JSON entry and wires its buttons. One button toggles the password
 * between a mask and the stored value. Delete fills the shared delete modal with the student's
 * name and points its Yes button at DeleteStudent for this student. DeleteStudent posts the
 * deletion, then removes the row on success or shows an error, and afterwards closes the modal and
 * the overlay.
 */
using Bot;
using SimpleJSON;
using UnityEngine;
using Lean.Gui;
using UnityEngine.UI;

public class StudentElement : MonoBehaviour
{
    /* ------- Private variables ------ */
    private bool _showPassword;

    public void SetStudent(JSONNode student)
    {
        transform.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text = student["name"];
        transform.Find("Class").GetComponent<TMPro.TextMeshProUGUI>().text = student["class"];
        transform.Find("Username").GetComponent<TMPro.TextMeshProUGUI>().text = student["login"];
        transform.Find("Password").GetComponent<TMPro.TextMeshProUGUI>().text = "********";

        transform.Find("ShowPassword").GetComponent<LeanButton>().OnClick.AddListener(() =>
        {
            _showPassword = !_showPassword;
            transform.Find("Password").GetComponent<TMPro.TextMeshProUGUI>().text =
                _showPassword ? student["passe"] : "********";
        });

        transform.Find("Delete").GetComponent<LeanButton>().OnClick.AddListener(() =>
        {
            var modalTransform = GameObject.Find("Modal (Delete)").transform;
            var panelTransform = modalTransform.Find("Panel");
            panelTransform.Find("StudentName").GetComponent<Text>().text = student["name"];

            // The modal is shared by all rows, so earlier listeners are cleared first; without
            // this, one Yes click would delete every student whose modal was opened before.
            panelTransform.Find("Yes").GetComponent<LeanButton>().OnClick.RemoveAllListeners();
            panelTransform.Find("Yes").GetComponent<LeanButton>().OnClick.AddListener(() =>
            {
                // SimpleJSON converts the id node to int when it is passed.
                DeleteStudent(student["id"]);
            });

            modalTransform.GetComponent<LeanWindow>().TurnOn();
        });
    }
    
    private void DeleteStudent(int studentId)
    {
        LoadingScript.Loading("Suppression de l'élève...", null);
        StartCoroutine(GameManager.Instance.lormelinApi.PostData("delete_student/" + studentId, response =>
        {
            if (response)
            {
                Notification.Show("L'élève a été supprimé avec succès.");
                // Only this row's object is destroyed; the list is not reloaded.
                Destroy(gameObject);
            }
            else
            {
                Notification.Show("Une erreur s'est produite lors de la suppression de l'élève.", NotificationType.Error, 650f);
            }
            GameObject.Find("Modal (Delete)").GetComponent<LeanWindow>().TurnOff();
            LoadingScript.StopLoading();
        }));
    }
}
