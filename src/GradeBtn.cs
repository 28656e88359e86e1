/*
 * Saves this button's grade as the active grade in PlayerPrefs.
 */
using UnityEngine;

public class GradeBtn : MonoBehaviour
{
    public int grade;

    public void UpdateActiveGrade()
    {
        PlayerPrefs.SetInt(GameUtility.PlayerPrefKeyGlobal + "activeGrade", grade);
    }
}
