/*
 * Fills one ranking row with its position, the student's name and a score out of 100; a result of
 * 0 instead colours the row half-transparent red and marks the student eliminated.
 */
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompetitionResultButton : MonoBehaviour
{
    public void SetResult(JSONNode student, int position)
    {
        transform.Find("Position").Find("Text").GetComponent<TextMeshProUGUI>().text = position.ToString();
        transform.Find("Name").GetComponent<TextMeshProUGUI>().text = student["name"];
        if (student["result"] == 0)
        {
            transform.GetComponent<Image>().color = new Color(1, 0, 0, 0.5f);
            transform.Find("Result").GetComponent<TextMeshProUGUI>().text = "Eliminé";
            return;
        }
        transform.Find("Result").GetComponent<TextMeshProUGUI>().text = student["result"] + "/100";
    }
}
