/*
 * Controls one shared loading overlay, found by path under Settings_Help/Canvas and cached on
 * first use. Loading shows it in white with Retry hidden and, given a runner, starts a 30-second
 * timeout on that runner. LoadingError shows red text with Retry visible. StopLoading hides the
 * overlay and cancels the timeout.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class LoadingScript
{
    private static GameObject loadingObject;
    private static MonoBehaviour coroutineRunner;
    private static Coroutine timeoutCoroutine;

    public static void Loading(string loadingText = "Chargement...", MonoBehaviour runner = null)
    {
        if (loadingObject == null)
            loadingObject = GameObject.Find("Settings_Help").transform.Find("Canvas").Find("Loading_lormelin").gameObject;

        loadingObject.SetActive(true);
        loadingObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = loadingText;
        loadingObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = new Color(1, 1, 1);
        loadingObject.transform.Find("Retry").gameObject.SetActive(false);

        // Only one timeout runs at a time: a call with a new runner stops the previous timeout
        // first. Without a runner, no timeout starts.
        if (runner != null)
        {
            if (coroutineRunner != null && timeoutCoroutine != null)
                coroutineRunner.StopCoroutine(timeoutCoroutine);
            coroutineRunner = runner;
            timeoutCoroutine = coroutineRunner.StartCoroutine(LoadingTimeout());
        }
    }

    public static void LoadingError(string loadingText = "Erreur de chargement", bool fromCoroutine = false)
    {
        // The timeout passes fromCoroutine, so it shows nothing once StopLoading has cleared the
        // runner.
        if (fromCoroutine && coroutineRunner == null)
            return;

        // The timeout passes an empty string, which becomes the default message here.
        if (loadingText == "")
            loadingText = "Erreur de chargement";
        if (loadingObject == null)
            loadingObject = GameObject.Find("Settings_Help").transform.Find("Canvas").Find("Loading_lormelin").gameObject;

        loadingObject.SetActive(true);
        loadingObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = loadingText;
        loadingObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = new Color(1, 0, 0);
        loadingObject.transform.Find("Retry").gameObject.SetActive(true);
    }

    public static void StopLoading()
    {
        if (loadingObject == null)
            loadingObject = GameObject.Find("Settings_Help").transform.Find("Canvas").Find("Loading_lormelin").gameObject;

        loadingObject.SetActive(false);

        if (coroutineRunner == null)
            return;

        if (timeoutCoroutine != null)
            coroutineRunner.StopCoroutine(timeoutCoroutine);
        // Clearing both fields lets the next Loading call start fresh.
        timeoutCoroutine = null;
        coroutineRunner = null;
    }

    private static IEnumerator LoadingTimeout()
    {
        yield return new WaitForSeconds(30f);

        LoadingError("", true);
    }
}
