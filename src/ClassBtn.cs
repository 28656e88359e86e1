/*
 * Saves this button's classNumber as the active class in PlayerPrefs.
 */
using UnityEngine;

public class ClassBtn : MonoBehaviour
{
    public int classNumber;

    public void UpdateActiveGrade()
    {
        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_activeClass", classNumber);
    }
}
