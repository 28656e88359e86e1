/*
 * Drives the app's session flows end to end: login, token checks and log-out, update prompts,
 * scene history, the on-screen keyboard, locale persistence, the loading timeout and the home
 * buttons. Most tests open a World, which serves the test data over HTTP, resets the engine to a
 * scene, builds the persistent objects and can store a session. Each test then builds its own
 * components with Start inside Build, sometimes hooking sceneLoaded to rebuild the main menu when
 * that scene loads. Assertions read on-screen text, PlayerPrefs under the global key prefix, the
 * active scene name, and the engine's logs and opened URLs.
 */
using System;
using System.Collections.Generic;
using Lean.Gui;
using TMPro;
using UnityEngine;
using static UnityEngine.Engine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SessionTests
{
    private const string Key = GameUtility.PlayerPrefKeyGlobal;

    /// <summary>
    /// Rebuilds the main menu whenever MainMenuScene loads, so a successful login has a menu to
    /// land on. It then builds the login screen and runs one frame so it starts.
    /// </summary>
    private static Login LoginScene()
    {
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "MainMenuScene") Start.MainMenu(); };
        Login login = null;
        Build(() => login = Start.LoginScene());
        Frame();
        return login;
    }

    /// <summary>
    /// Whether the LeanWindow at a hierarchy path is open. A missing object throws.
    /// </summary>
    private static bool On(string path) => GameObject.Find(path).GetComponent<LeanWindow>().On;

    [Fact]
    public void LogInWithShowPasswordAndItsErrors()
    {
        using var world = new World("LoginScene", loggedIn: false);
        var login = LoginScene();
        login.loginInput.text = "prof@ecole.example";
        Pointer.Click(GameObject.Find("Login/LoginButton"));
        World.Settle();
        // Submitting with no password gives this notice. Typing a password that ends in a newline
        // submits the form, and a wrong password stores no token.
        Assert.Equal("Veuillez remplir tous les champs.", World.Notice);
        login.passwordInput.Select();
        TypeText("faux\n");
        World.Settle();
        Assert.Equal("Les informations d'identification sont incorrectes.", World.Notice);
        Assert.False(PlayerPrefs.HasKey(Key + "token"));

        login.ShowPassword();
        // ShowPassword toggles. The first call reveals the text and swaps to the hide sprite, and
        // the second call restores both.
        Assert.Equal((TMP_InputField.InputType.Standard, login.hidePasswordImage), (login.passwordInput.inputType, login.showPasswordBtn.sprite));
        login.ShowPassword();
        Assert.Equal((TMP_InputField.InputType.Password, login.showPasswordImage), (login.passwordInput.inputType, login.showPasswordBtn.sprite));

        login.passwordInput.text = "secret";
        Pointer.Click(GameObject.Find("Login/LoginButton"));
        // A correct login reaches MainMenuScene and stores the token and the grade list the server
        // returned. The welcome text puts the name on its own line.
        Assert.True(RunUntil(() => World.Scene == "MainMenuScene", 10));
        Assert.Equal("Connexion réussie.", World.Notice);
        Assert.Equal("demo-token", PlayerPrefs.GetString(Key + "token"));
        Assert.Equal("1,2", PlayerPrefs.GetString(Key + "grade"));
        World.Settle();
        Assert.Equal("Bienvenue \nClaire Martin", GameObject.Find("Home/Username").GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void TokenCheckAndLogOut()
    {
        using var world = new World("LoginScene");
        LoginScene();
        // With a stored session, the login screen checks the token and goes straight on to the
        // menu.
        Assert.True(RunUntil(() => World.Scene == "MainMenuScene", 5));
        World.Settle();
        GameObject.Find("Settings_Help/Menu").GetComponent<XtraMenuScript>().LogOut();
        Frame();
        Assert.Equal("LoginScene", World.Scene);
        Assert.Equal("Vous avez été déconnecté.", World.Notice);
        Assert.False(PlayerPrefs.HasKey(Key + "token") || PlayerPrefs.HasKey(Key + "name"));

        // A token the server rejects, checked by a LoginChecker that requires a session, sends the
        // user back to LoginScene and clears the token.
        PlayerPrefs.SetString(Key + "token", "expired");
        GameManager.Instance.LoadScene("StudentsListScene");
        Frame();
        Build(() => Start.Ui<LoginChecker>("LoginChecker").shouldBeLoggedIn = true);
        Assert.True(RunUntil(() => World.Scene == "LoginScene", 5));
        Assert.False(PlayerPrefs.HasKey(Key + "token"));
    }

    [Fact]
    public void UpdatePrompt()
    {
        // The server reports version 2.0 against the app's 1.0.0, which opens the mandatory update
        // modal without leaving the scene.
        using var world = new World("StudentsListScene", data => data["version"] = "2.0");
        Build(() => Start.Ui<LoginChecker>("LoginChecker").shouldBeLoggedIn = true);
        Assert.True(RunUntil(() => On("UpdateManager/Modal (Update mandatory)"), 5));
        Assert.Equal("StudentsListScene", World.Scene);
        var update = UpdateManager.Instance;
        // Holding Ctrl, Alt and Shift while pressing V opens the modal that shows the current
        // version.
        foreach (var key in new[] { KeyCode.LeftControl, KeyCode.LeftAlt, KeyCode.LeftShift }) HoldKey(key, true);
        PressKey(KeyCode.V);
        Frame();
        Assert.True(On("UpdateManager/Modal (Version)"));
        Assert.Equal("Version actuelle: 1.0.0", update.currentVersionModal.GetComponentInChildren<Text>().text);
        var recommended = update.updateRecommendedModal.GetComponent<LeanWindow>();
        // An equal, older or empty version never opens the recommended modal, and the empty one
        // also logs. Version 1.1 opens it until IgnoreUpdate stores an ignoredDate about three
        // days ahead.
        foreach (var version in new[] { "1.0.0", "0.9", "" }) update.CompareVersions(version);
        Assert.False(recommended.On);
        Assert.Contains("New version string is null or empty.", Logs);
        update.CompareVersions("1.1");
        Assert.True(recommended.On);
        recommended.TurnOff();
        update.IgnoreUpdate();
        update.CompareVersions("1.1");
        Assert.False(recommended.On);
        Assert.InRange(DateTime.Parse(PlayerPrefs.GetString("ignoredDate")), DateTime.Now.AddDays(2.9), DateTime.Now.AddDays(3));

        try
        {
            // UpdateApp picks its link from the platform: the Android store, an AppImage when no
            // platform is set, and a path containing /prof on the Linux editor.
            foreach (var (platform, link) in new[] { ("Android", "play.google"), ("", ".AppImage"), ("LinuxEditor", "/prof") })
            {
                Environment.SetEnvironmentVariable("UNITY_PLATFORM", platform);
                UpdateManager.UpdateApp();
                Assert.Contains(link, OpenedUrls[^1]);
            }
        }
        finally { Environment.SetEnvironmentVariable("UNITY_PLATFORM", null); }
    }

    [Fact]
    public void NavigationGoesBackThroughTheHistory()
    {
        using var world = new World();
        var loads = new List<string>();
        SceneManager.sceneLoaded += (scene, mode) => loads.Add(scene.name);
        var menu = GameObject.Find("Settings_Help/Menu").GetComponent<XtraMenuScript>();
        var game = GameManager.Instance;
        void Go(Action action) { action(); Frame(); }
        // Recorded loads: A, B, C, D. Escape then goes back to C. PreviousScene(2) from C reaches
        // A, and from A reaches MainMenuScene. Reloading repeats MainMenuScene, then B loads.
        // Eleven actions log ten loads, so one of GoHome and GoBack loads no scene.
        foreach (var scene in new[] { "A", "B", "C", "D" }) Go(() => game.LoadScene(scene));
        Go(() => PressKey(KeyCode.Escape));
        Go(() => game.PreviousScene(2));
        Go(() => game.PreviousScene(2));
        Go(menu.ReloadScene);
        Go(() => game.LoadScene("B"));
        Go(menu.GoHome);
        Go(menu.GoBack);
        Assert.Equal(new[] { "A", "B", "C", "D", "C", "A", "MainMenuScene", "MainMenuScene", "B", "MainMenuScene" }, loads);
        // Messages only show a notice. The quit modal is open at this point, and its Yes button
        // asks the application to quit.
        menu.LoadMessages();
        Assert.Equal("Cette fonctionnalité sera disponible très bientôt !", World.Notice);
        Assert.True(On("Settings_Help/Canvas/Modal (Quit)"));
        Pointer.Click(World.Canvas.Find("Modal (Quit)/Yes").gameObject);
        Assert.True(QuitRequested);
    }

    [Fact]
    public void KeyboardTypesIntoTheSelectedField()
    {
        Reset();
        var prefab = Prefab("Key", typeof(LeanButton));
        Start.Ui<Text>("Text", prefab.transform);
        Keyboard keyboard = null;
        Build(() =>
        {
            keyboard = Start.Ui<Keyboard>("Keyboard");
            keyboard.buttonPrefab = prefab;
            keyboard.usernameInputField = Start.Ui<TMP_InputField>("Email");
            keyboard.passwordInputField = Start.Ui<TMP_InputField>("Password");
            foreach (var group in new[] { "nums_letters", "letters", "special" }) Start.Ui(group, keyboard.transform);
        });
        Frame();
        Transform Group(int i) => keyboard.transform.GetChild(i);
        // One frame lays out 30, 6 and 19 keys in the three groups, and the special group stays
        // hidden until toggled.
        Assert.Equal((30, 6, 19), (Group(0).childCount, Group(1).childCount, Group(2).childCount));
        Assert.False(Group(2).gameObject.activeSelf);
        void Press(int group, int key) => Pointer.Click(Group(group).GetChild(key).gameObject);
        // Keys type into the selected field, the username at first. Key 10 of the first group and
        // key 5 of the second give "an"; then key 0 gives "1" and the first special key gives "@"
        // in the password.
        Press(0, 10);
        Press(1, 5);
        keyboard.SelectPasswordInputField();
        Press(0, 0);
        keyboard.ToggleSpecial();
        Assert.False(Group(0).gameObject.activeSelf || Group(1).gameObject.activeSelf);
        Press(2, 0);
        keyboard.AddSpace();
        Assert.Equal(("an", "1@ "), (keyboard.usernameInputField.text, keyboard.passwordInputField.text));
        // Delete removes the last character of the selected field only. A third Delete on the
        // emptied username changes nothing.
        keyboard.Delete();
        keyboard.SelectUsernameInputField();
        foreach (var i in new[] { 1, 2, 3 }) keyboard.Delete();
        Assert.Equal(("", "1@"), (keyboard.usernameInputField.text, keyboard.passwordInputField.text));
    }

    [Fact]
    public void LocaleIsRestoredAndChanged()
    {
        Reset();
        LocaleSelector selector = null;
        Build(() => selector = Start.Ui<LocaleSelector>("Locale"));
        Frames(2);
        Assert.Equal("fr", LocalizationSettings.SelectedLocale.Code);
        // The second call, made straight after the first, has no effect: es stays selected and
        // index 3 is stored.
        selector.ChangeLocale(3);
        selector.ChangeLocale(0);
        Frames(2);
        Assert.Equal("es", LocalizationSettings.SelectedLocale.Code);
        Assert.Equal(3, PlayerPrefs.GetInt("lormelin_pxjr_prof_settings_locale"));
        // A new selector restores the stored index at startup; here 1 selects de.
        PlayerPrefs.SetInt("lormelin_pxjr_prof_settings_locale", 1);
        Build(() => Start.Ui<LocaleSelector>("Locale"));
        Frames(2);
        Assert.Equal("de", LocalizationSettings.SelectedLocale.Code);
    }

    [Fact]
    public void LoadingTurnsIntoRetryAfterThirtySeconds()
    {
        using var world = new World();
        var text = World.Canvas.Find("Loading_lormelin/Text").GetComponent<TextMeshProUGUI>();
        var retry = World.Canvas.Find("Loading_lormelin/Retry").gameObject;
        Build(() => Start.Ui("Page"));
        LoadingScript.Loading("Patience", GameManager.Instance);
        // The overlay keeps its white text for 30 seconds, then turns into a red error message
        // with a Retry button.
        RunFor(29.9f);
        Assert.True(World.Loading && !retry.activeSelf);
        Assert.Equal(("Patience", Color.white), (text.text, text.color));
        RunFor(0.2f);
        Assert.Equal(("Erreur de chargement", Color.red), (text.text, text.color));
        Assert.True(retry.activeSelf);
        // Retry removes the Page object that was built before loading started.
        Pointer.Click(retry);
        Frame();
        Assert.Null(GameObject.Find("Page"));
        LoadingScript.StopLoading();
        Assert.False(World.Loading);
        // Stopping before the timeout cancels it, so the overlay is still off 31 seconds later.
        LoadingScript.Loading("Patience", GameManager.Instance);
        LoadingScript.StopLoading();
        RunFor(31);
        Assert.False(World.Loading);
    }

    [Fact]
    public void HomeShowsTheTeachersButtons()
    {
        try
        {
            // Pass 0 runs on Android with scratch 0; pass 1 runs with no platform and scratch 1.
            foreach (var scratch in new[] { 0, 1 })
            {
                Environment.SetEnvironmentVariable("UNITY_PLATFORM", scratch == 0 ? "Android" : null);
                using var world = new World(data: data => data["scratch"]["isScratch"]["is_scratch"] = scratch);
                HomeScript home = null;
                Build(() => home = Start.MainMenu());
                var cap = GameObject.Find("Home/Competition/Cap").GetComponent<Image>();
                // The cap colour is cleared first, so the alpha checked below is the one the home
                // screen sets.
                cap.color = default;
                World.Settle();
                // Without scratch, the competition button is disabled and its cap half
                // transparent. The QR button shows in the first pass only.
                Assert.Equal(scratch == 1, home.competitionBtn.GetComponent<LeanButton>().interactable);
                Assert.Equal(scratch == 1 ? 1 : 0.5f, cap.color.a);
                Assert.Equal(scratch == 0, home.qrCodeBtn.activeSelf);
                Assert.True(home.logOutMoved.On);
                // logOutMoved is on after the first build and off once the scene reloads and this
                // handler rebuilds the menu.
                SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "MainMenuScene") home = Start.MainMenu(); };
                GameManager.ReloadScene();
                Frames(2);
                Assert.False(home.logOutMoved.On);
                // Only the scratch pass walks the buttons. Each button loads its scene, and
                // LoadHome returns before the next one.
                if (scratch == 0) continue;
                foreach (var (button, scene) in new[] { ("LoadActivities", "ActivitiesCategoriesScene"), ("LoadChallenge", "ChallengesScene"),
                    ("LoadPxBotJr", "PxBotJrScene"), ("LoadPxBot", "PxBotScene"), ("LoadStudents", "StudentsListScene"), ("LoadResources", "ResourcesScene"),
                    ("LoadFormations", "FormationsScene"), ("Competition", "CompetitionScene") })
                {
                    Pointer.Click(GameObject.Find("Home/" + button));
                    Frame();
                    Assert.Equal(scene, World.Scene);
                    GameManager.Instance.LoadHome();
                    Frame();
                }
            }
        }
        finally { Environment.SetEnvironmentVariable("UNITY_PLATFORM", null); }
    }
}
