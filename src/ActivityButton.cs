/*
 * Fills one row of the activity list from a JSON entry: a numbered title, a colour for the grade,
 * an icon, and an on/off toggle with View and Track buttons. Inactive activities get a "(Bientôt)"
 * suffix, a faded and locked row, and no click handlers. The toggle handlers post an activate or
 * deactivate request. When that request fails, the toggle is flipped back, and the _sendNewState
 * flag stops that programmatic flip from sending another request. View fetches the full activity,
 * saves its quiz and video settings to PlayerPrefs, and opens the video or quiz scene. Track opens
 * the tracking scene for this activity.
 */
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ActivityButton : MonoBehaviour
{
    private int _activity;
    private string _title = "";
    /// <summary>
    /// Default false, so the toggle changes made during SetActivity do not post anything. While it
    /// is false, ActivateActivity or DeactivateActivity only re-arms it.
    /// </summary>
    bool _sendNewState;

    public async void SetActivity(JSONNode activity, int num)
    {
        var isActive = activity["isActive"] == 1;
        _activity = activity["id"];
        _title = isActive ? (string)activity["title"] : (string)activity["title"] + " (Bientôt)";
        // Example: num 7 with title "Puzzle" shows "07. Puzzle".
        transform.Find("Text").GetComponent<TextMeshProUGUI>().text = num.ToString("00") + ". " + _title;

        // Background
        var cap = transform.Find("Cap");
        var grade = PlayerPrefs.GetInt("lormelin_pxjr_prof_global_activeGrade");
        // Turns the large grade codes into consecutive indices after 1–6, so 9550291 maps to
        // colour index 6 and grade 3 to index 2.
        grade = grade switch
        {
            9550291 => 7,
            9550292 => 8,
            9550293 => 9,
            9550294 => 10,
            9550391 => 11,
            9550392 => 12,
            9550393 => 13,
            _ => grade
        };
        cap.GetComponent<Image>().color = GameUtility.LevelsColors[grade - 1];

        // IMG
        var img = cap.Find("Image").GetComponent<Image>();
        // Awaited before the buttons are wired, so the handlers are added only after the icon load
        // returns.
        await GameUtility.LoadImageAsync("Buttons/Activities/", activity["icon"], img, "");

        var view = transform.Find("View").GetComponent<Lean.Gui.LeanButton>();
        var track = transform.Find("Track").GetComponent<Lean.Gui.LeanButton>();

        if (isActive)
        {
            transform.Find("Toggle").GetComponent<Lean.Gui.LeanToggle>().On = activity["state"] == 1;

            view.OnClick.AddListener(() =>
            {
                // The id is stored as a string here. Track then overwrites the same key with an
                // int in LoadActivityTrack, and ActivityTrackScript reads it with GetInt.
                PlayerPrefs.SetString("lormelin_pxjr_prof_global_activityId", activity["id"]);
                LoadActivity(activity["id"]);
            });
            track.OnClick.AddListener(() =>
            {
                PlayerPrefs.SetString("lormelin_pxjr_prof_global_activityId", activity["id"]);
                LoadActivityTrack(activity["id"]);
            });
        }
        else
        {
            transform.Find("Toggle").GetComponent<Lean.Gui.LeanToggle>().On = false;
            transform.Find("Toggle").GetComponent<Lean.Gui.LeanButton>().interactable = false;
            transform.GetComponent<CanvasGroup>().alpha = 0.75f;

            view.interactable = false;
            track.interactable = false;
        }

        // Armed only at the end of setup, so later toggle changes made by the user send requests.
        _sendNewState = true;
    }

    public void ActivateActivity()
    {
        if (_sendNewState) ToggleActivity();
        else _sendNewState = true;
    }

    public void DeactivateActivity()
    {
        if (_sendNewState) ToggleActivity(false);
        else _sendNewState = true;
    }

    void ToggleActivity(bool newState = true)
    {
        // Example: activity 42 being switched off posts to "activities/deactivate/42". The
        // callback receives a boolean result.
        StartCoroutine(GameManager.Instance.lormelinApi.PostData("activities/" + (newState ? "activate" : "deactivate") + "/" + _activity, response =>
            {
                if (response)
                    Notification.Show("L'activité a été " + (newState ? "activée" : "désactivée") + " avec succès.",
                        NotificationType.Success, 0f);
                else
                {
                    Notification.Show("Une erreur s'est produite lors de l'activation de l'activité.",
                        NotificationType.Error, 650);
                    // Disarm before flipping the toggle back to its previous state, so that flip
                    // does not post again. The next call re-arms the flag.
                    _sendNewState = false;
                    transform.Find("Toggle").GetComponent<Lean.Gui.LeanToggle>().Toggle();
                }
            }, false, true, null
        ));
    }

    void LoadActivity(int activityId)
    {
        StartCoroutine(GameManager.Instance.lormelinApi.GetData(
            "activities/id/" + activityId, activity =>
            {
                // Send activity to other scripts
                PlayerPrefs.SetString("lormelin_pxjr_prof_quiz_title", activity["title"]);
                PlayerPrefs.SetString("lormelin_pxjr_prof_quiz_quiz_type", activity["quiz_type"]);

                var next = activity["next"].ToString();

                // A missing quiz id is saved as 0 rather than left over from a previous activity.
                // Likewise, a missing video deletes the saved URL key.
                if (activity["quiz"] != null)
                    PlayerPrefs.SetInt("lormelin_pxjr_prof_global_loadQuiz", activity["quiz"]);
                else
                    PlayerPrefs.SetInt("lormelin_pxjr_prof_global_loadQuiz", 0);

                if (activity["video"] != null)
                    PlayerPrefs.SetString("lormelin_pxjr_prof_global_videoURL", activity["video"]);
                else
                    PlayerPrefs.DeleteKey("lormelin_pxjr_prof_global_videoURL");

                PlayerPrefs.SetInt("lormelin_pxjr_prof_global_competitionVideoId", 0);

                // "1" opens the video scene and "2" the quiz scene. Any other value stays on this
                // scene and only logs.
                switch (next)
                {
                    case "1":
                        GameManager.Instance.LoadScene("VideoScene");
                        break;
                    case "2":
                        GameManager.Instance.LoadScene("QuizScene");
                        break;
                    default:
                        Debug.Log("No video or quiz found for this activity.");
                        break;
                }
            }, false, true, true
        ));
    }

    void LoadActivityTrack(int activityId)
    {
        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_activityId", activityId);
        GameManager.Instance.LoadScene("ActivityTrackScene");
    }
}
