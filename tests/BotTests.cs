// Jobs of the robot-coding game, online and offline: menus, missions and productions lists, a level.
using System.Linq;
using System.Text.Json.Nodes;
using Bot;
using Lean.Gui;
using Lean.Transition.Method;
using Quizzes.Scripts.Monos;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Start;

public class BotTests
{
    /// <summary>
    /// Shortcut to the GameManager singleton, through which the tests read the current mission id,
    /// level index and total time, and call LoadScene and PreviousScene.
    /// </summary>
    static GameManager G => GameManager.Instance;
    /// <summary>
    /// Path to the clones of the Mission prefab that a list places under Content. The tests use it
    /// to reach the first mission's button or card.
    /// </summary>
    const string M = "Content/Mission(Clone)";
    /// <summary>
    /// PlayerPrefs key that the menus write the mission type into and that the lists read when they
    /// build.
    /// </summary>
    const string Key = PrefsKeys.Keys.missionType;
    /// <summary>
    /// Grey is the cap colour expected on a locked mission. Green is the cap colour expected once
    /// every level of a mission has been won.
    /// </summary>
    static readonly Color Grey = new(0.75f, 0.75f, 0.75f), Green = new(0f, 0.75f, 0f);

    /// <summary>
    /// Resolves a script type by name in GradeBtn's assembly. It tries the Bot namespace first,
    /// then the bare name, and yields null when neither exists.
    /// </summary>
    static System.Type B(string name) => typeof(GradeBtn).Assembly.GetType("Bot." + name) ?? typeof(GradeBtn).Assembly.GetType(name);
    static Transform T(string path) => GameObject.Find(path).transform;
    /// <summary>
    /// Presses the object through Pointer, then advances one frame so click handlers and any scene
    /// change they start have run before the next assertion.
    /// </summary>
    static void Click(string path) { Pointer.Click(GameObject.Find(path)); Engine.Frame(); }
    /// <summary>
    /// Prefers a TMP_Text on the object and falls back to the legacy UI Text when there is none.
    /// </summary>
    static string Text(string path) => T(path).GetComponent<TMP_Text>()?.text ?? T(path).GetComponent<Text>().text;
    static Color Colour(string path) => T(path).GetComponent<Graphic>().color;
    /// <summary>
    /// Yields null when the Image has no sprite, so an empty slot compares unequal to any sprite
    /// name.
    /// </summary>
    static string Sprite(Transform t) => t.GetComponent<Image>().sprite?.name;
    static Transform[] Kids(string path) => T(path).Cast<Transform>().ToArray();
    /// <summary>
    /// Checks the child's own activeSelf flag only, so a child counts as shown even when its parent
    /// is inactive.
    /// </summary>
    static bool Shown(string path, string child) => T(path).Find(child).gameObject.activeSelf;
    static bool On(string path) => T(path).GetComponent<LeanToggle>().On;
    /// <summary>
    /// True only when a sound with that exact name exists, has a source, and that source is
    /// playing. First throws when no sound matches the name.
    /// </summary>
    static bool Playing(string sound) => AudioManager.Instance.sounds.First(s => s.Name == sound).source?.isPlaying == true;
    /// <summary>
    /// The robot's rotation about z, in degrees, read from the Bot object under Drag.
    /// </summary>
    static float Turn => T("Drag/Bot").localEulerAngles.z;

    // The engine's part for each robot scene when the app loads it.
    static void Scenes()
    {
        // Replaces the AudioManager's sounds with three entries built from JSON that holds only a
        // name, so Playing can find BotSFX, WinSFX and LoseSFX.
        AudioManager.Instance.sounds = new[] { "BotSFX", "WinSFX", "LoseSFX" }.Select(n => JsonUtility.FromJson<Sound>($"{{\"name\":\"{n}\"}}")).ToArray();
        // The handler stays subscribed for the rest of the test. Every later load of a robot scene
        // therefore builds that scene's objects.
        SceneManager.sceneLoaded += (s, m) =>
        {
            // Any scene whose name contains Offline gets the Offline variants of the script types.
            // For example, PxBotJrGameOfflineScene resolves GameControllerOffline.
            var o = s.name.Contains("Offline") ? "Offline" : "";
            // Only the menu scene is matched by exact name. The list and game scenes match by
            // prefix, so one check covers both the online and offline names.
            if (s.name == $"PxBotJr{o}Scene") Menu(B("BotScript" + o), "LoadDiscover", "LoadSupervised", "LoadProduction");
            if (s.name.StartsWith("PxBotJrMissionsList")) List(o, false);
            if (s.name.StartsWith("PxBotJrProductionsList")) List(o, true);
            if (s.name.StartsWith("PxBotJrGame")) Game(o);
        };
    }

    /// <summary>
    /// Puts the menu script on a Menu object. For each method name it adds a child button of that
    /// name whose click invokes the method on the script, which is what Click("Menu/" + name)
    /// relies on.
    /// </summary>
    static void Menu(System.Type type, params string[] methods)
    {
        var menu = Ui("Menu").AddComponent(type);
        foreach (var m in methods) Button(m, menu.transform, menu, m);
    }

    /// <summary>
    /// Builds a missions or productions list. The script and the prefab's button or card component
    /// are chosen by name from the cards flag and the offline suffix.
    /// </summary>
    static void List(string o, bool cards)
    {
        var list = Ui("List").AddComponent(B((cards ? "ProductionsList" : "MissionsList") + o + "Script"));
        // Fields are assigned through dynamic because the script's type is only known by name at
        // run time.
        dynamic l = list;
        // Each mission prefab gets a Cap image with a Text, a hidden Lock, three stars, and Normal
        // and Down colour transitions that the list script can reach.
        var prefab = Engine.Prefab("Mission", typeof(LeanButton), B((cards ? "MissionCard" : "MissionButton") + o));
        var cap = Ui<Image>("Cap", prefab.transform).transform;
        Ui<Text>("Text", cap);
        Ui("Lock", cap, false);
        for (var i = 1; i <= 3; i++) Ui("Star" + i, cap);
        foreach (var n in new[] { "Normal", "Down" }) Ui<LeanGraphicColor>($"[{n} Transitions]", prefab.transform);
        l.buttonPrefab = prefab;
        l.canvas = Ui("Content").transform;
        l.title = Label("Title", null).gameObject;
        l.levelsEmpty = Ui("Empty", Ui("Page").transform, false);
        var grades = Ui("Grades").transform;
        l.gradesContainer = grades;
        // Online grades are 1, 2 and 3. Offline grades are 1, 2 and 9550393. The active flag g <
        // 9550393 is false only for that last offline toggle, so it starts inactive.
        foreach (var g in o == "" ? new[] { 1, 2, 3 } : new[] { 1, 2, 9550393 })
        {
            var grade = Ui<GradeBtn>("grade_" + g, grades, g < 9550393);
            grade.grade = g;
            grade.gameObject.AddComponent<LeanToggle>();
            // Every grade button calls UpdateActiveGrade on its GradeBtn and RefreshChallenges on
            // the list. The listener's argument is null online, and the grade number as text
            // offline.
            Button("Button", grade.transform, grade, "UpdateActiveGrade").OnClick.AddPersistentListener(list, "RefreshChallenges", o == "" ? null : g.ToString());
        }
        // Only the productions list has a modal. It is a LeanWindow whose Panel holds a backing
        // colour, a text and a Play button, and the list's modal field points at the window rather
        // than the panel.
        if (!cards) return;
        var panel = Ui("Panel", Ui<LeanWindow>("Modal").transform).transform;
        Ui<Image>("BackingColor", panel);
        Ui<Text>("Text", panel);
        Ui<LeanButton>("Play", panel);
        l.modal = panel.parent.gameObject;
    }

    /// <summary>
    /// Builds a level scene around GameController or GameControllerOffline, wiring every field the
    /// controller reads: popups, action and map prefabs, labels, board grids, slots, the draggable
    /// robot and the settings buttons.
    /// </summary>
    static void Game(string o)
    {
        var game = Ui("Game").AddComponent(B("GameController" + o));
        dynamic g = game;
        // Every prefab made here is a bare Image object with the given name.
        GameObject P(string n) => Engine.Prefab(n, typeof(Image));
        var success = Ui<LeanWindow>("Success");
        g.successPopup = success.gameObject;
        g.failurePopup = Ui<LeanWindow>("Failure").gameObject;
        Button("Next", success.transform, game, "NextMission");
        g.actionBtnForward = P("Forward");
        g.actionBtnBackward = P("Backward");
        g.actionBtnLeft = P("Left");
        g.actionBtnRight = P("Right");
        g.repetitionText = Label("Repeat", null);
        g.timerText = Label("Timer", null);
        g.missionText = Label("Mission", null);
        var board = Ui<RectTransform>("Board").transform;
        // The map and the element layer are separate grid layouts on the same Board. The level
        // test counts squares in each one separately.
        g.map = Ui<Image>("Map", board).gameObject.AddComponent<GridLayoutGroup>().transform;
        g.mapSquare = P("Square");
        g.mapElements = Ui<GridLayoutGroup>("Elements", board).transform;
        g.mapElementSquare = P("Element");
        g.mapExtraBg = Ui("Extra").transform;
        g.mapExtraPrefab = P("Picture");
        g.controlBg = Ui("Slots").transform;
        g.controlBgSquare = P("Slot");
        g.controlActions = Ui("Actions").transform;
        // The robot sits inside a drag box that carries LeanDrag and LeanSnap. The level test
        // moves this box to change where the robot starts.
        var drag = Ui<RectTransform>("Drag").gameObject;
        drag.AddComponent<LeanDrag>();
        drag.AddComponent<LeanSnap>();
        g.dragBox = drag.transform;
        g.bot = Ui<Image>("Bot", drag.transform).transform;
        g.canvas = Ui("Canvas").transform;
        // The level test expects seven Slot clones under Slots after the level loads.
        g.actionsCount = 7;
        var zone = Ui("Zone").transform;
        g.settingsZone = zone;
        // Each settings button has a Cap image whose sprite shows its state. The Ghost button
        // calls TogglePhantom; the others call Toggle plus their own name.
        foreach (var n in new[] { "Sound", "Ghost", "Turbo" }) Ui<Image>("Cap", Button(n, zone, game, "Toggle" + (n == "Ghost" ? "Phantom" : n)).transform);
        // Control buttons are named after the methods they call. This lets Do("Forward") reach the
        // Forward method on the controls script.
        var actions = Ui("Controls").AddComponent(B(o == "" ? "ButtonsAction" : "ButtonActionOffline"));
        foreach (var n in new[] { "Forward", "Backward", "Left", "Right", "Repeat", "Play", "Clear" }) Button(n, actions.transform, actions, n);
        // The offline level has no drop zones and no side menu. Its settings object is a plain
        // object holding a Cap.
        if (o != "")
        {
            g.settings = Ui<Image>("Cap", Ui("Settings").transform).transform.parent;
            return;
        }
        // Online only: pointer presses over ClearZone, which stays unmoved, and over RepeatZone,
        // moved to x = 5, are what Mouse(0) and Mouse(5) aim at.
        Ui<BoxCollider2D>("ClearZone").gameObject.AddComponent<Clear>();
        Ui<BoxCollider2D>("RepeatZone").gameObject.AddComponent<Repeat>().transform.position = new Vector3(5, 0, 0);
        var side = Ui<Animator>("Side");
        // The side menu animator gets Closed and Open states. The level test expects clicks on
        // Settings to switch between them.
        side.AddState("Closed", 0.3f, "TrClose");
        side.AddState("Open", 0.3f, "TrOpen");
        var menu = side.gameObject.AddComponent<SideMenuScript>();
        // SideMenuScript's private _controller field is set by reflection to the game controller's
        // object.
        typeof(SideMenuScript).GetField("_controller", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(menu, game.gameObject);
        // The Settings button sits at the scene root and calls TriggerSideMenu. The controller's
        // settings field gets the button itself, which is the Cap's parent.
        g.settings = Ui<Image>("Cap", Button("Settings", null, menu, "TriggerSideMenu").transform).transform.parent;
    }

    static void Mouse(float x)
    {
        // Moves the pointer to (x, 0, 0), presses the left button, and advances one frame so the
        // drop zones see the press.
        Engine.MousePosition = new Vector3(x, 0, 0);
        Engine.PressMouseButton(0);
        Engine.Frame();
    }

    /// <summary>
    /// Clicks each control in order. Each click advances one frame.
    /// </summary>
    static void Do(params string[] buttons) { foreach (var b in buttons) Click("Controls/" + b); }

    static void Run(bool success, params string[] actions)
    {
        // Appends Play to the given actions, then waits up to 30 for the expected popup. The call
        // fails on a timeout, including when the other outcome shows instead.
        Do(actions.Append("Play").ToArray());
        Assert.True(Engine.RunUntil(() => On(success ? "Success" : "Failure"), 30));
        // One more frame lets the popup's handlers finish before the caller asserts.
        Engine.Frame();
    }

    [Fact]
    public void MenusStoreTheMissionTypeAndOpenTheirList()
    {
        using var world = new World("PxBotJrScene");
        // Runs six menu cases each for online and offline. LoadProduction from the main menu
        // stores guided but opens the Production screen, whereas the production menu's buttons
        // store production1 to production3.
        foreach (var o in new[] { "", "Offline" })
            foreach (var (menu, button, type, scene) in new[]
            {
                ("BotScript" + o, "LoadDiscover", "discover", "MissionsList"), ("BotScript" + o, "LoadSupervised", "guided", "MissionsList"),
                ("BotScript" + o, "LoadProduction", "guided", "Production"), ($"BotProductions{o}Script", "LoadProduction1", "production1", "ProductionsList"),
                ($"BotProductions{o}Script", "LoadProduction2", "production2", "ProductionsList"), ($"BotProductions{o}Script", "LoadProduction3", "production3", "ProductionsList"),
            })
            {
                Engine.Build(() => Menu(B(menu), button));
                Click("Menu/" + button);
                // Each click must both store the mission type and open the matching screen. For
                // example, offline LoadDiscover gives PxBotJrMissionsListOfflineScreen with
                // discover.
                Assert.Equal(($"PxBotJr{scene}{o}Screen", type), (World.Scene, PlayerPrefs.GetString(Key)));
            }
    }

    [Fact]
    public void MissionsListShowsTheMissionsOfTheTypeAndGrade()
    {
        using var world = new World("PxBotJrMissionsListScreen", d =>
        {
            // Adds a second active grade-1 discover mission with no stars and no levels, and
            // empties grade 2, so the list shows a locked entry and then an empty page.
            d["bot"]["missions"]["discover"]["1"].AsArray().Add(JsonNode.Parse("{\"isActive\":1,\"stars\":\"[]\",\"levels\":[]}"));
            d["bot"]["missions"]["discover"]["2"] = new JsonArray();
        });
        Scenes();
        PlayerPrefs.SetString(Key, "discover");
        Engine.Build(() => List("", false));
        World.Settle();
        var missions = Kids("Content");
        // Both grade-1 missions are listed and the page's Empty object stays hidden.
        Assert.Equal(("Activité de découverte", 2, "Mission 1", false), (Text("Title"), missions.Length, Text(M + "/Cap/Text"), Shown("Page", "Empty")));
        Assert.Equal((true, false, false, 1), (On("Grades/grade_1"), On("Grades/grade_2"), Shown("Grades", "grade_3"), PlayerPrefs.GetInt(PrefsKeys.Keys.activeGrade)));
        var locked = missions[1].Find("Cap");
        // The added second mission is expected locked: its button is not interactable, the Lock
        // shows, its stars are hidden and its cap is grey.
        Assert.Equal((false, true, false, Grey), (missions[1].GetComponent<LeanButton>().interactable, locked.Find("Lock").gameObject.activeSelf, locked.Find("Star1").gameObject.activeSelf, locked.GetComponent<Image>().color));

        // Switching to grade 2 clears the list, shows Empty, moves the toggle and stores 2 as the
        // active grade.
        Click("Grades/grade_2/Button");
        World.Settle();
        Assert.Equal((false, true, 2, 0, true), (On("Grades/grade_1"), On("Grades/grade_2"), PlayerPrefs.GetInt(PrefsKeys.Keys.activeGrade), Kids("Content").Length, Shown("Page", "Empty")));

        // With a production type stored, loading the missions list screen must end in
        // MainMenuScene within 5.
        PlayerPrefs.SetString(Key, "production1");
        G.LoadScene("PxBotJrMissionsListScreen");
        Assert.True(Engine.RunUntil(() => World.Scene == "MainMenuScene", 5));
    }

    [Fact]
    public void ALevelRunsTheActionsAndRecordsTheMissionTime()
    {
        using var world = new World("PxBotJrMissionsListScreen", d =>
        {
            // Edits the first discover mission's level packages as text. Level 0 gets the zoo
            // extra picture; level 1 gets Right with EndRow 1, and DragRobot is enabled.
            var levels = d["bot"]["missions"]["discover"]["1"][0]["levels"];
            levels[0]["level_package"] = ((string)levels[0]["level_package"]).Replace("\"MapExtra\":\"\"", "\"MapExtra\":\"zoo\"");
            levels[1]["level_package"] = ((string)levels[1]["level_package"]).Replace("\"Top\",\"EndRow\":0", "\"Right\",\"EndRow\":1").Replace("\"DragRobot\":false", "\"DragRobot\":true");
        });
        Scenes();
        PlayerPrefs.SetString(Key, "discover");
        Engine.Build(() => List("", false));
        World.Settle();
        Click(M);
        Assert.Equal(("PxBotJrGameScene", "discover-1-1"), (World.Scene, G.currentMissionData.MissionId));
        Engine.Frame();
        var cells = Kids("Elements");
        // The first level has four map squares, four element cells and seven slots. Cells 0 and 2
        // are transparent and cell 1 shows the apple.
        Assert.Equal((4, 4, 7, 0f, "apple", 0f), (Kids("Map").Length, cells.Length, Kids("Slots").Length, cells[2].GetComponent<Image>().color.a, Sprite(cells[1]), cells[0].GetComponent<Image>().color.a));
        Assert.Equal(("zoo", "MapSquareWhite", 0f, new Vector3(-92, -68, 0)), (Sprite(Kids("Extra")[0]), Sprite(Kids("Map")[0]), Turn, T("Drag").localPosition));
        Assert.Equal("Mission 1 :\n \nConduis le robot jusqu'à la pomme.", Text("Mission"));
        // After 2.5 of play the timer reads 02.
        Engine.RunFor(2.5f);
        Assert.Equal("02", Text("Timer"));

        Do("Forward", "Backward", "Left", "Right");
        Assert.Equal(new[] { "Forward(Clone)", "Backward(Clone)", "Left(Clone)", "Right(Clone)" }, Kids("Actions").Select(t => t.name));
        // One Clear removes the last action after its 0.5 delay, leaving three. The pair of Clears
        // that follows is expected to leave the area empty.
        Do("Clear");
        Engine.RunFor(0.5f);
        Assert.Equal(3, Kids("Actions").Length);
        Do("Clear", "Clear");
        Engine.RunFor(0.5f);
        Assert.Empty(Kids("Actions"));
        Do("Forward", "Left");
        // A press at x = 0, over ClearZone, removes one of the two new actions. Two more presses
        // empty the area.
        Mouse(0);
        Engine.RunFor(0.5f);
        Assert.Single(Kids("Actions"));
        Mouse(0);
        Mouse(0);
        Assert.Empty(Kids("Actions"));
        // The repeat label cycles from 1 to 4 and wraps. Four presses read 2, 3, 4, 1, and a press
        // over RepeatZone at x = 5 advances it to 2.
        var repeats = new[] { 0, 0, 0, 0 }.Select(_ => { Do("Repeat"); return Text("Repeat"); }).ToArray();
        Mouse(5);
        Assert.Equal(new[] { "2", "3", "4", "1", "2" }, repeats.Append(Text("Repeat")));
        // Three more Repeat presses bring the label from 2 through 3 and 4 back to 1 before
        // Forward, Right and Play.
        Do("Repeat", "Repeat", "Repeat", "Forward", "Right", "Play");
        Engine.RunFor(0.6f);
        // A Forward pressed while the program runs is not added, so two actions remain. The first
        // slot is tinted and BotSFX plays.
        Do("Forward");
        Assert.Equal((2, new Color(0.5f, 0.75f, 0.5f, 1f), true), (Kids("Actions").Length, Colour("Slots/Slot(Clone)"), Playing("BotSFX")));
        Assert.True(Engine.RunUntil(() => On("Failure"), 30));
        Engine.Frame();
        // A failure puts the robot back at the drag box origin with turn 0 and plays LoseSFX.
        Assert.Equal((Vector3.zero, 0f, true, false), (T("Drag/Bot").localPosition, Turn, Playing("LoseSFX"), On("Success")));

        // One more Repeat press sets the count to 2, then Play with the same Forward and Right
        // wins the level.
        Do("Repeat");
        Run(true);
        var time = Text("Timer");
        Engine.RunFor(2);
        // Once the level is won, the timer no longer changes. The mission's stored time is still 0
        // after this first level.
        Assert.Equal((time, true, 0), (Text("Timer"), Playing("WinSFX"), GameUtility.TempStorage.Get<int>("discover-1-1")));
        Click("Success/Next");
        Engine.Frame();
        // Next loads level index 1 in the same scene, and the robot starts at 270 degrees.
        Assert.Equal(("PxBotJrGameScene", 1, 270f), (World.Scene, G.currentMissionLevelIndex, Turn));

        Assert.Equal(("SoundOn", "GhostOff", "TurboOff"), (Sprite(T("Zone/Sound/Cap")), Sprite(T("Zone/Ghost/Cap")), Sprite(T("Zone/Turbo/Cap"))));
        Click("Settings");
        Assert.Equal(("MenuOpen", true), (Sprite(T("Settings/Cap")), T("Side").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Open")));
        Click("Settings");
        Assert.Equal(("MenuClosed", true), (Sprite(T("Settings/Cap")), T("Side").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Closed")));
        Click("Zone/Sound");
        Click("Zone/Ghost");
        Click("Zone/Turbo");
        // Each settings toggle flips its Cap sprite. Ghost also shows a Bot clone under Drag at
        // half alpha.
        Assert.Equal(("SoundOff", "GhostOn", "TurboOn", 0.5f), (Sprite(T("Zone/Sound/Cap")), Sprite(T("Zone/Ghost/Cap")), Sprite(T("Zone/Turbo/Cap")), Colour("Drag/Bot(Clone)").a));
        // Each toggle is saved as an int pref: sound 0, phantom 1, turbo 1.
        Assert.Equal(new[] { 0, 1, 1 }, new[] { "sound", "phantom", "turbo" }.Select(n => PlayerPrefs.GetInt("lormelin_pxjr_prof_settings_" + n)));
        // Sound is switched back on before the remaining runs.
        Click("Zone/Sound");

        T("Drag").localPosition += new Vector3(0, 160, 0); // the robot dragged a row up
        Run(false, "Forward");
        // With the box back in place, playing again with the Forward still in the area wins the
        // last level.
        T("Drag").localPosition -= new Vector3(0, 160, 0);
        Run(true);
        // After the last level, the mission's total time is stored under its id. It exceeds 2
        // because the timer already passed 2 on the first level.
        Assert.Equal(G.currentMissionTotalTime, GameUtility.TempStorage.Get<int>("discover-1-1"));
        Assert.True(G.currentMissionTotalTime > 2);
        Click("Success/Next");
        World.Settle();
        // Next after the last level returns to the missions list, where the finished mission's cap
        // is green.
        Assert.Equal(("PxBotJrMissionsListScreen", Green), (World.Scene, Colour(M + "/Cap")));
    }

    [Fact]
    public void ProductionCardsOpenTheModalWhosePlayOpensTheLevel()
    {
        // One online and one offline case. Each has its mission type, card colour, modal text and
        // expected level id, and offline ids carry an offline- prefix.
        foreach (var (o, type, colour, text, id) in new[]
        {
            ("", "production2", new Color(0.99f, 0.83f, 0.27f), "Mission 1 \n\nConduis le robot jusqu'à la pomme.", "production2-1-1"),
            ("Offline", "production3", new Color(0.9f, 0.15f, 0.15f), "La ville \n\nConduis le robot jusqu'à la case de la ligne 1, colonne 1.", "offline-production3-1-1"),
        })
        {
            using var world = new World($"PxBotJrProductionsList{o}Screen", d =>
            {
                // Duplicates the first grade-1 production2 mission as an inactive copy, which the
                // online case expects to show locked.
                var list = d["bot"]["missions"]["production2"]["1"].AsArray();
                list.Add(list[0].DeepClone());
                list[1]["isActive"] = 0;
            });
            PlayerPrefs.SetString(Key, type);
            Engine.Build(() => List(o, true));
            World.Settle();
            var cards = Kids("Content");
            // The modal's backing colour matches the card's cap colour for the mission type.
            Assert.Equal((colour, colour), (Colour("Modal/Panel/BackingColor"), Colour(M + "/Cap")));
            if (o == "") Assert.Equal((false, true, Grey), (cards[1].GetComponent<LeanButton>().interactable, cards[1].Find("Cap/Lock").gameObject.activeSelf, cards[1].Find("Cap").GetComponent<Image>().color));
            Click(M);
            // Even after two clicks on the first card, the modal is still expected to be open.
            Click(M);
            Assert.Equal((true, text), (On("Modal"), Text("Modal/Panel/Text")));
            // Play opens the game scene on level index 0 of that mission. PreviousScene must then
            // return to the productions list.
            Click("Modal/Panel/Play");
            Assert.Equal(($"PxBotJrGame{o}Scene", id, 0), (World.Scene, G.currentMissionData.MissionId, G.currentMissionLevelIndex));
            G.PreviousScene();
            Engine.Frame();
            Assert.Equal($"PxBotJrProductionsList{o}Screen", World.Scene);
        }
    }

    [Fact]
    public void OfflineTheShippedMissionsArePlayedWithoutServer()
    {
        // Starts at the login screen while logged out. The offline button leads to the offline
        // menu built by Scenes.
        using var world = new World("LoginScene", loggedIn: false);
        Scenes();
        Engine.Build(() => LoginScene());
        Engine.Frame();
        Click("Login/OfflineButton");
        Click("Menu/LoadDiscover");
        World.Settle();
        // Offline, grade 1 is selected first. The 9550393 toggle is unselected but was made active
        // by the list.
        Assert.Equal(("PxBotJrMissionsListOfflineScreen", true, false, true), (World.Scene, On("Grades/grade_1"), On("Grades/grade_9550393"), T("Grades/grade_9550393").gameObject.activeSelf));
        // Every mission shown for grade 1 carries one of two titles, in that order of first
        // appearance.
        Assert.Equal(new[] { "Les nombres", "Les formes" }, Kids("Content").Select(t => t.Find("Cap/Text").GetComponent<Text>().text).Distinct());
        Click("Grades/grade_9550393/Button");
        World.Settle();
        Assert.Equal((false, true), (On("Grades/grade_1"), On("Grades/grade_9550393")));
        Click(M);
        // Selecting the 9550393 grade and clicking the first mission opens its offline level with
        // the matching id.
        Assert.Equal(("PxBotJrGameOfflineScene", "offline-discover-9550393-1"), (World.Scene, G.currentMissionData.MissionId));
        Engine.Frame();
        // That level has twelve map squares. Element 8 is transparent, element 0 shows flowers2,
        // and the robot starts at turn 0.
        Assert.Equal((12, 0f, "flowers2", 0f), (Kids("Map").Length, Kids("Elements")[8].GetComponent<Image>().color.a, Sprite(Kids("Elements")[0]), Turn));

        Do("Repeat");
        // Repeat raises the count to 2, so a single Forward wins the first level.
        Run(true, "Forward");
        Assert.True(Playing("WinSFX"));
        Click("Success/Next");
        Engine.Frame();
        Assert.Equal(270f, Turn);
        Click("Zone/Turbo");
        // With Turbo on, two Forwards fail. The robot returns to the origin with turn 270.
        Run(false, "Forward", "Forward");
        Assert.Equal((Vector3.zero, 270f), (T("Drag/Bot").localPosition, Turn));
        // Two Clear presses empty the area before the winning program.
        Do("Clear", "Clear");
        Run(true, "Forward", "Forward", "Forward", "Left", "Forward", "Forward");
        Assert.True(GameUtility.TempStorage.Get<int>("offline-discover-9550393-1") > 0);
        Click("Success/Next");
        // Reopening the same grade after the last level shows the first mission's cap green.
        World.Settle();
        Click("Grades/grade_9550393/Button");
        World.Settle();
        Assert.Equal(("PxBotJrMissionsListOfflineScreen", Green), (World.Scene, Colour(M + "/Cap")));
    }
}
