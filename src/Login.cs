/*
 * Runs the login form. Tab moves from the login field to the password field, Enter in either field
 * submits, and a button toggles password visibility. Submitting posts the credentials. On an
 * accepted token it saves the token, grade and name to PlayerPrefs and opens the home scene.
 */
using SimpleJSON;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Login : MonoBehaviour
{
    public TMP_InputField loginInput;
    public TMP_InputField passwordInput;

    [Space]
    public Image showPasswordBtn;
    public Sprite showPasswordImage;
    public Sprite hidePasswordImage;

    private bool _isPasswordVisible;

    void Start()
    {
        loginInput.onSubmit.AddListener(OnInputSubmit);
        passwordInput.onSubmit.AddListener(OnInputSubmit);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab) && loginInput.isFocused)
        {
            passwordInput.Select();
        }
    }

    /// <summary>
    /// onSubmit is filtered to frames where Return or keypad Enter was pressed, so other submit
    /// triggers are ignored.
    /// </summary>
    private void OnInputSubmit(string text)
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            LoginSubmit();
    }

    public void ShowPassword()
    {
        _isPasswordVisible = !_isPasswordVisible;

        showPasswordBtn.sprite = _isPasswordVisible
            ? hidePasswordImage
            : showPasswordImage;

        passwordInput.inputType = _isPasswordVisible
            ? TMP_InputField.InputType.Standard
            : TMP_InputField.InputType.Password;

        // Makes the text redraw masked or plain right away after inputType changes.
        passwordInput.ForceLabelUpdate();
    }

    public void LoginSubmit()
    {
        StartCoroutine(PostLogin());
    }

    IEnumerator PostLogin()
    {
        LoadingScript.Loading("Connexion en cours...", this);

        string username = loginInput.text;
        string password = passwordInput.text;

        // Empty fields stop here without a request, and the overlay is hidden again.
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            Notification.Show("Veuillez remplir tous les champs.", NotificationType.Error, 0f);
            LoadingScript.StopLoading();
            yield break;
        }

        JSONObject json = new()
        {
            ["email"] = username,
            ["password"] = password,
            ["role"] = 1,
            ["version"] = Application.version,
            ["firebase_token"] = "",
        };

        // Hides the overlay once the post coroutine finishes. On success, the home scene load has
        // already been started by the handler.
        yield return LormelinApi.PostSignUpLogin(HandleLoginData, json);

        LoadingScript.StopLoading();
    }

    /// <summary>
    /// The token field decides the outcome. Empty or "error" gives a retry message, "invalid"
    /// reports bad credentials, and anything else is stored as the session token.
    /// </summary>
    private void HandleLoginData(JSONNode data)
    {
        JSONNode token = data["token"] ?? "";
        JSONNode grade = data["grade"] ?? 0;
        JSONNode name = data["name"] ?? 0;

        if (string.IsNullOrEmpty(token) || token == "error")
        {
            Notification.Show("Une erreur s'est produite lors de la connexion. Veuillez réessayer.", NotificationType.Error, 750);
            return;
        }

        if (token == "invalid")
        {
            Notification.Show("Les informations d'identification sont incorrectes.", NotificationType.Error, 0f);
            return;
        }

        Notification.Show("Connexion réussie.", NotificationType.Success, 0f);
        PlayerPrefs.SetString(GameUtility.PlayerPrefKeyGlobal + "token", token);
        PlayerPrefs.SetString(GameUtility.PlayerPrefKeyGlobal + "grade", grade);
        PlayerPrefs.SetString(GameUtility.PlayerPrefKeyGlobal + "name", name);
        GameManager.Instance.LoadHome();
    }

    public void LoadPxBotJrOffline()
    {
        GameManager.Instance.LoadScene("PxBotJrOfflineScene");
    }
}
