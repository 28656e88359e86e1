// The start: does the engine's part for the first scene and no more. It builds the persistent objects and
// LoginScene, types the e-mail and password given on the command line, presses the login button and builds the
// main menu when it loads. All logic is the app's own; the scenes themselves are the host's to build.
using System;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Start
{
    /// <summary>
    /// Builds a bare GameObject. SetParent with false keeps its local position, rotation and scale
    /// as they are. With active false, callers can add components and fill their fields first,
    /// because Unity runs Awake and OnEnable of an inactive object only once it is activated.
    /// </summary>
    public static GameObject Ui(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// On an active object, the component's Awake runs inside AddComponent, before the caller can
    /// assign any of its fields.
    /// </summary>
    public static T Ui<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        return Ui(name, parent, active).AddComponent<T>();
    }

    public static TextMeshProUGUI Label(string name, Transform parent) => Ui<TextMeshProUGUI>(name, parent);

    /// <summary>
    /// The method is passed by name, so callers use nameof to keep the string in step with the
    /// target's method.
    /// </summary>
    public static LeanButton Button(string name, Transform parent, UnityEngine.Object target, string method, object argument = null)
    {
        var button = Ui<LeanButton>(name, parent);
        button.OnClick.AddPersistentListener(target, method, argument);
        return button;
    }

    /// <summary>
    /// Each window gets a Panel child holding a Text label, which is the path Persistent looks up
    /// for the version modal.
    /// </summary>
    public static LeanWindow Window(string name, Transform parent)
    {
        var window = Ui<LeanWindow>(name, parent);
        Label("Text", Ui("Panel", window.transform).transform);
        return window;
    }

    // GameManager, UpdateManager, AudioManager and the Settings_Help canvas with its loading overlay, quit modal
    // and notification: the objects that live through every scene.
    public static void Persistent()
    {
        Ui<GameManager>("GameManager");
        // Built inactive so all three modal fields are set before UpdateManager's Awake runs when
        // it is activated below.
        var update = Ui("UpdateManager", null, false);
        var updateManager = update.AddComponent<UpdateManager>();
        updateManager.currentVersionModal = Window("Modal (Version)", update.transform).gameObject;
        updateManager.currentVersionModal.transform.Find("Panel").Find("Text").gameObject.AddComponent<Text>();
        updateManager.updateRecommendedModal = Window("Modal (Update recommended)", update.transform).gameObject;
        updateManager.updateMandatoryModal = Window("Modal (Update mandatory)", update.transform).gameObject;
        update.SetActive(true);
        Ui<AudioManager>("AudioManager");

        // Notification.Show finds the message through the names Settings_Help, Canvas and
        // Notification. DontDestroyOnLoad keeps this tree through scene loads.
        var settings = Ui("Settings_Help");
        UnityEngine.Object.DontDestroyOnLoad(settings);
        var canvas = Ui("Canvas", settings.transform).transform;
        // Starts hidden. Main waits for it to be hidden again after the main menu loads.
        var loading = Ui("Loading_lormelin", canvas, false).transform;
        Label("Text", loading);
        var quit = Window("Modal (Quit)", canvas);
        var menu = Ui<XtraMenuScript>("Menu", settings.transform);
        Button("Yes", quit.transform, menu, nameof(XtraMenuScript.QuitTheGame));
        Button("Retry", loading, menu, nameof(XtraMenuScript.ReloadScene)).gameObject.SetActive(false);
        // Starts inactive. Its Image takes the colour that Notification.Show picks, and Main
        // treats its activation as the end of a failed login.
        var notification = Ui<Image>("Notification", canvas, false).transform;
        Label("Text", notification);
    }

    public static Login LoginScene()
    {
        Ui<LoginChecker>("LoginChecker").shouldBeLoggedIn = false;
        var form = Ui("Login", null, false);
        var login = form.AddComponent<Login>();
        login.loginInput = Ui<TMP_InputField>("Email", form.transform);
        login.passwordInput = Ui<TMP_InputField>("Password", form.transform);
        login.passwordInput.inputType = TMP_InputField.InputType.Password;
        login.showPasswordBtn = Ui<Image>("ShowPassword", form.transform);
        login.showPasswordImage = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        login.hidePasswordImage = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        login.showPasswordBtn.sprite = login.showPasswordImage;
        Button("LoginButton", form.transform, login, nameof(Login.LoginSubmit));
        Button("OfflineButton", form.transform, login, nameof(Login.LoadPxBotJrOffline));
        form.SetActive(true);
        return login;
    }

    public static HomeScript MainMenu()
    {
        Ui<LoginChecker>("LoginChecker").shouldBeLoggedIn = true;
        var menu = Ui("Home", null, false);
        var home = menu.AddComponent<HomeScript>();
        home.logOutMoved = Window("Modal (Logout moved)", menu.transform);
        home.usernameText = Label("Username", menu.transform);
        home.qrCodeBtn = Button("QrCode", menu.transform, home, nameof(HomeScript.LoadAr)).gameObject;
        home.competitionBtn = Button("Competition", menu.transform, home, nameof(HomeScript.LoadCompetition)).gameObject;
        Ui<Image>("Cap", home.competitionBtn.transform);
        // Each string is both the button's name and the HomeScript method it calls.
        foreach (var load in new[] { "LoadActivities", "LoadChallenge", "LoadPxBotJr", "LoadPxBot", "LoadStudents", "LoadResources", "LoadFormations" })
            Button(load, menu.transform, home, load);
        menu.SetActive(true);
        return home;
    }

    public static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: Example <e-mail> <password>   (set UNITY_WEB_REDIRECT to the server stand-in)");
            return;
        }

        HomeScript home = null;
        Engine.Reset("LoginScene");
        // Builds the main menu when MainMenuScene loads. It is added before the login click so
        // that load is seen, and setting home ends the first wait.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            Console.WriteLine("Scene loaded: " + scene.name);
            if (scene.name == "MainMenuScene") home = MainMenu();
        };
        Login login = null;
        Engine.Build(() =>
        {
            Persistent();
            login = LoginScene();
        });
        Engine.Frame();

        login.loginInput.text = args[0];
        login.passwordInput.text = args[1];
        // This path matches the names given in LoginScene.
        Pointer.Click(GameObject.Find("Login/LoginButton"));
        var canvas = GameObject.Find("Settings_Help/Canvas").transform;
        // Waits, with a limit of 30, until the menu is built or the notification shows. Any
        // Notification.Show call shows it, including the one in LogOut. In that case home stays
        // null and Main returns.
        Engine.RunUntil(() => home != null || canvas.Find("Notification").gameObject.activeSelf, 30);
        if (home == null) return;
        Engine.Frame();
        Engine.RunUntil(() => !canvas.Find("Loading_lormelin").gameObject.activeSelf, 30);
        // Newlines become spaces, so "Hello\nuser" prints as "Hello user".
        Console.WriteLine("Welcome text: " + home.usernameText.text.Replace("\n", " "));
    }
}
