/*
 * Shows a short message on the persistent Settings_Help canvas: the child "Notification" gets the
 * text in its "Text" child and the colour of the type on its Image, then hides itself after a few
 * seconds. The last argument adds milliseconds to that time, for messages that need longer
 * reading. Every message is also written to the log.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Notification
{
    private const float Duration = 3f;

    private static GameObject notificationObject;
    private static MonoBehaviour coroutineRunner;
    private static Coroutine hideCoroutine;

    public static void Show(string text, NotificationType type = NotificationType.Success, float extraDuration = 0f)
    {
        Debug.Log("Notification (" + type + "): " + text);

        if (notificationObject == null)
            notificationObject = GameObject.Find("Settings_Help").transform.Find("Canvas").Find("Notification").gameObject;

        notificationObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = text;
        notificationObject.GetComponent<Image>().color = type switch
        {
            NotificationType.Success => new Color(0.2f, 0.7f, 0.3f),
            NotificationType.Info => new Color(0.2f, 0.5f, 0.9f),
            NotificationType.Warning => new Color(1f, 0.6f, 0f),
            _ => new Color(0.9f, 0.2f, 0.2f)
        };
        notificationObject.SetActive(true);

        if (coroutineRunner != null && hideCoroutine != null)
            coroutineRunner.StopCoroutine(hideCoroutine);
        coroutineRunner = GameManager.Instance;
        hideCoroutine = coroutineRunner.StartCoroutine(Hide(Duration + extraDuration / 1000f));
    }

    private static IEnumerator Hide(float delay)
    {
        yield return new WaitForSeconds(delay);

        notificationObject.SetActive(false);
        hideCoroutine = null;
    }
}
