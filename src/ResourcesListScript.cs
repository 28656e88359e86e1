/*
 * Lists teaching resources for one category and grade. Any change to either reruns
 * GetResourcesList, which shows the overlay and requests the matching list from the GameManager
 * API client. HandleResourcesList then destroys the current tiles, builds one ResourceButton per
 * entry, or shows the empty marker, and finally hides the overlay.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class ResourcesListScript : MonoBehaviour
{
    /* ------ Public variables ------ */
    public GameObject resourcePrefab;
    public Transform contentHolder;
    public GameObject emptyElement;

    /* ------ Private variables ----- */
    private int _activeGrade;
    private int _activeCategory;
    
    // Start is called before the first frame update
    private void Start()
    {
        LoadingScript.Loading("Préparation de la page...", this);
        // The first request is for category 1, grade 1.
        _activeGrade=1;
        _activeCategory=1;
        StartCoroutine(GetResourcesList());
    }

    public void UpdateCategory(int category)
    {
        _activeCategory = category;
        ReloadResourcesList();
    }

    public void UpdateGrade(int grade)
    {
        _activeGrade = grade;
        ReloadResourcesList();
    }
    
    public void ReloadResourcesList()
    {
        StartCoroutine(GetResourcesList());
    }
    
    private IEnumerator GetResourcesList()
    {
        LoadingScript.Loading("Chargement des ressources...",this);
        // The path gives category then grade, for example resources/2/5; HandleResourcesList runs
        // once the data arrives.
        yield return GameManager.Instance.lormelinApi.GetData("resources/" + _activeCategory + "/" + _activeGrade, HandleResourcesList, false, true, true);
    }
    
    private void HandleResourcesList(JSONNode data)
    {
        // Tiles are cleared when an answer comes, so a request that overlapped another leaves
        // only one list behind.
        foreach (Transform child in contentHolder)
        {
            Destroy(child.gameObject);
        }
        if (data.Count == 0)
        {
            emptyElement.SetActive(true);
        }
        else
        {
            emptyElement.SetActive(false);
            // Each entry comes as a key/value pair, which SimpleJSON converts to its value node
            // when it is passed to SetResource.
            foreach (KeyValuePair<string, JSONNode> item in data)
            {
                var resource = Instantiate(resourcePrefab, contentHolder);
                resource.GetComponent<ResourceButton>().SetResource(item);
            }
        }
        LoadingScript.StopLoading();
    }
}
