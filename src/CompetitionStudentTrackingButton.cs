/*
 * Shows a student's name, class and progress; a total of 0 shows "0/0" with an empty bar, which
 * avoids dividing by zero.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompetitionStudentTrackingButton : MonoBehaviour
{
    public void SetStudent(SimpleJSON.JSONNode student)
    {
        transform.Find("Name").GetComponent<TextMeshProUGUI>().text = student["name"];
        transform.Find("Grade").GetComponent<TextMeshProUGUI>().text = student["class"];
        if (student["total"].AsInt == 0)
        {
            transform.Find("ProgressFill").GetComponent<Slider>().value = 0;
            transform.Find("Progress").GetComponent<TextMeshProUGUI>().text = "0/0";
        }
        else
        {
            // Fraction for the slider: progress 3 of total 4 gives 0.75 and the text "3/4".
            var progress = student["progress"].AsFloat / student["total"].AsFloat;
            transform.Find("ProgressFill").GetComponent<Slider>().value = progress;
            transform.Find("Progress").GetComponent<TextMeshProUGUI>().text = student["progress"] + "/" + student["total"];
        }
    }
}
