/*
 * Sets up the home screen. It shows the loading overlay with its 30-second timeout and asks the
 * server whether the competition is open. Meanwhile it shows the QR button only on iOS and
 * Android, greets the stored user and shows the logOutMoved window once. The server reply enables
 * or dims the competition button and hides the overlay. The public Load methods are button targets
 * that hand scene changes to GameManager.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Lean.Gui;
using SimpleJSON;

public class HomeScript : MonoBehaviour
{
    public LeanWindow logOutMoved;
    public TextMeshProUGUI usernameText;

    public GameObject qrCodeBtn;
    public GameObject competitionBtn;

    void Start()
    {
        LoadingScript.Loading("Chargement de la page...", this);
        StartCoroutine(IsScratch());

        ActivateQrCodeBtn();
        DisplayUsername();
        ShowLogOutMoved();
    }

    /// <summary>
    /// The isMoved flag makes the window appear on the first visit only. Clearing PlayerPrefs makes
    /// it show again.
    /// </summary>
    private void ShowLogOutMoved()
    {
        if (PlayerPrefs.GetInt(GameUtility.PlayerPrefKeyGlobal + "isMoved") == 1)
            return;

        logOutMoved.TurnOn();
        PlayerPrefs.SetInt(GameUtility.PlayerPrefKeyGlobal + "isMoved", 1);
    }

    private void ActivateQrCodeBtn()
    {
        RuntimePlatform platform = Application.platform;
        if (platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android)
            qrCodeBtn.SetActive(true);
        else
            qrCodeBtn.SetActive(false);
    }

    /// <summary>
    /// When no name is stored, the scene's default text is kept.
    /// </summary>
    private void DisplayUsername()
    {
        string username = PlayerPrefs.GetString(GameUtility.PlayerPrefKeyGlobal + "name");
        if (string.IsNullOrEmpty(username))
            return;

        usernameText.text = "Bienvenue \n" + username;
    }

    #region IsScratch

    IEnumerator IsScratch()
    {
        yield return GameManager.Instance.lormelinApi.GetData("scratch/isScratch", HandleIsScratch, false, true, true);
    }

    /// <summary>
    /// Any is_scratch other than 1, including a missing field, disables the button and halves the
    /// cap's alpha. Color is a struct, so it is edited as a copy and then assigned back.
    /// </summary>
    private void HandleIsScratch(JSONNode data)
    {
        if (data["is_scratch"].AsInt == 1)
        {
            competitionBtn.GetComponent<LeanButton>().interactable = true;
            Color competitionBtnCapColor = competitionBtn.transform.Find("Cap").GetComponent<Image>().color;
            competitionBtnCapColor.a = 1f;
            competitionBtn.transform.Find("Cap").GetComponent<Image>().color = competitionBtnCapColor;
        }
        else
        {
            competitionBtn.GetComponent<LeanButton>().interactable = false;
            Color competitionBtnCapColor = competitionBtn.transform.Find("Cap").GetComponent<Image>().color;
            competitionBtnCapColor.a = 0.5f;
            competitionBtn.transform.Find("Cap").GetComponent<Image>().color = competitionBtnCapColor;
        }

        // Hides the overlay and cancels the timeout started in Start. Without this reply, the
        // timeout shows the error after 30 seconds.
        LoadingScript.StopLoading();
    }

    #endregion

    #region Transition Loaders

    public void LoadActivities()
    {
        GameManager.Instance.LoadScene("ActivitiesCategoriesScene");
    }

    public void LoadChallenge()
    {
        GameManager.Instance.LoadScene("ChallengesScene");
    }

    public void LoadPxBotJr()
    {
        GameManager.Instance.LoadScene("PxBotJrScene");
    }

    public void LoadPxBot()
    {
        GameManager.Instance.LoadScene("PxBotScene");
    }

    public void LoadStudents()
    {
        GameManager.Instance.LoadScene("StudentsListScene");
    }

    public void LoadResources()
    {
        GameManager.Instance.LoadScene("ResourcesScene");
    }

    public void LoadFormations()
    {
        GameManager.Instance.LoadScene("FormationsScene");
    }

    public void LoadCompetition()
    {
        GameManager.Instance.LoadSceneCompetition("");
    }

    public void LoadAr()
    {
        GameManager.Instance.LoadScene("ActivitiesQrScene");
    }
    #endregion
}
