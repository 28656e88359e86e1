/*
 * Fills a video tile from a JSON entry. A closed video shows its isClosed marker instead of its
 * image, is made non-interactive and is dimmed to 0.8 alpha. An open video gets a click that
 * stores its URL, id, quiz flag and title in PlayerPrefs for the video scene to read, then loads
 * that scene.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class VideoButton : MonoBehaviour
{
    public void SetVideo(JSONNode video)
    {
        var capTransform = transform.Find("Cap");
        capTransform.Find("Text").GetComponent<Text>().text = video["title"];
        // A video counts as done or closed only when the field equals 1.
        var isDone=((video["isDone"] ?? "0")==1);
        var isClosed = ((video["isClosed"] ?? "0") == 1);
        capTransform.Find("isClosed").gameObject.SetActive(isClosed);
        capTransform.Find("Image").gameObject.SetActive(!isClosed);
        transform.Find("isDone").gameObject.SetActive(isDone);

        if (isClosed)
        {
            gameObject.GetComponent<Lean.Gui.LeanButton>().interactable = false;
            gameObject.GetComponent<CanvasGroup>().alpha = 0.8f;
            return;
        }

        gameObject.GetComponent<Lean.Gui.LeanButton>().interactable = true;
        gameObject.GetComponent<CanvasGroup>().alpha = 1;
        GetComponent<Lean.Gui.LeanButton>().OnClick.AddListener(() =>
        {
            PlayerPrefs.SetString("lormelin_pxjr_prof_global_videoURL",video["url"]);
            PlayerPrefs.SetInt("lormelin_pxjr_prof_global_competitionVideoId",video["id"]);
            PlayerPrefs.SetInt("lormelin_pxjr_prof_global_loadQuiz",video["quiz"]);
            PlayerPrefs.SetString("lormelin_pxjr_prof_quiz_title",video["title"]);
            GameManager.Instance.LoadScene("VideoScene");
        } );
    }
}
