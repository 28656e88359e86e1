/*
 * Fills one row of the activity-tracking list from a student JSON entry: name, class, seen and
 * score texts, and an isDone marker shown only when isDone equals 1.
 */
using SimpleJSON;
using TMPro;
using UnityEngine;

public class ActivityStudentElement : MonoBehaviour
{
    bool _showPassword;

    public void SetStudent(JSONNode student)
    {
        transform.Find("Name").GetComponent<TextMeshProUGUI>().text = student["name"];
        transform.Find("Class").GetComponent<TextMeshProUGUI>().text = student["class"];
        transform.Find("Seen").GetComponent<TextMeshProUGUI>().text = student["seen"];
        transform.Find("Result").GetComponent<TextMeshProUGUI>().text = student["score"];
        transform.Find("isDone").gameObject.SetActive(student["isDone"] == 1);
    }
}
