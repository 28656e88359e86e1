/*
 * Lists the competition lesson videos: it fetches them and shows the empty element when none come
 * back; otherwise it adds one tracking entry and then one video button per entry.
 */
using System.Collections;
using Challenges.Scripts;
using SimpleJSON;
using UnityEngine;

public class CompetitionVideosListScript: MonoBehaviour
{
    public GameObject videoPrefab;
    public GameObject trackingPrefab;
    public GameObject emptyElement;
    public Transform contentHolder;
    
    private ChallengeBase[] _challengesList;
    
    private void Start()
    {
        LoadingScript.Loading("Préparation de la page...", this);
        StartCoroutine(GetVideosList());
    }

    private IEnumerator GetVideosList()
    {
        LoadingScript.Loading("Chargement des leçons...", this);
        yield return GameManager.Instance.lormelinApi.GetData("scratch/videos", HandleVideosList, false, true);
    }
    
    private void HandleVideosList(JSONNode data)
    {
        if (data.Count == 0)
        {
            emptyElement.SetActive(true);
        }
        else
        {
            emptyElement.SetActive(false);
            // Instantiated before the loop so the tracking entry comes first in the list, above
            // the videos.
            Instantiate(trackingPrefab, contentHolder);
            foreach (var pair in data)
            {
                Instantiate(videoPrefab, contentHolder).GetComponent<VideoButton>().SetVideo(pair);
            }
        }
        LoadingScript.StopLoading();
    }
}
