/*
 * Guards a scene at start. Pages that need a login check the stored token with the server. Other
 * pages send a user who already has a token to the home scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoginChecker : MonoBehaviour
{
    public bool shouldBeLoggedIn;

    void Start()
    {
        StartCoroutine(CheckToken());
    }

    IEnumerator CheckToken()
    {
        if (shouldBeLoggedIn)
        {
            yield return GameManager.Instance.lormelinApi.PostData("token/check", HandleTokenData, false, false, null);
        }
        else if (!string.IsNullOrEmpty(PlayerPrefs.GetString(GameUtility.PlayerPrefKeyGlobal + "token")))
            GameManager.Instance.LoadHome();
    }

    /// <summary>
    /// A rejected token on a protected page logs the user out. When the login state matches what
    /// the page expects, this is reported to the API object through LoginChecked.
    /// </summary>
    private void HandleTokenData(bool isLoggedIn)
    {
        if (isLoggedIn)
        {
            if (!shouldBeLoggedIn)
            {
                Debug.Log("User is logged in but should not be");
                GameManager.Instance.LoadHome();
                return;
            }
        }
        else if (shouldBeLoggedIn)
        {
            Debug.Log("User is not logged in but should be");
            LormelinApi.LogOut("User is not logged in but should be");
            return;
        }

        Debug.Log("User is logged in and should be, or is not logged in and should not be");
        GameManager.Instance.lormelinApi.LoginChecked();
    }
}
