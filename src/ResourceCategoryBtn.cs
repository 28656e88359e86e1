/*
 * Stores its categoryNumber in PlayerPrefs as the active resource category when invoked.
 */
using UnityEngine;

public class ResourceCategoryBtn : MonoBehaviour
{
    public int categoryNumber;

    public void UpdateActiveCategory()
    {
        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_activeCategory", categoryNumber);
    }
}
