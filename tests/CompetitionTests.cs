/*
 * Drives the competition screens end to end. Each test builds a World and hand-builds the scene's
 * UI objects, wiring buttons and toggles to script methods by name. It then taps, settles and
 * checks texts, visibility and notices. Builders registered with OnScene rebuild a scene each time
 * it loads, so scene switches and reloads find fresh UI; Engine.Build only covers the scene
 * already open. Lessons and Results are shared builders whose child names are the paths the
 * assertions later look up. Values kept in PlayerPrefs, such as the active grade, the token and
 * the video id, carry state from one scene to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Lean.Gui;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EventSystems.Pointer;
using static UnityEngine.PlayerPrefs;
using static World;
using static Xunit.Assert;
using static Start;
using static StudentsTests;
using static UnityEngine.Object;

public class CompetitionTests
{
    /// <summary>
    /// Nothing unsubscribes the handler, so build runs on every later load of that scene, reloads
    /// included. Tests that reach a scene by navigation or ReloadScene rely on this to get its UI
    /// back.
    /// </summary>
    static void OnScene(string name, Action build) => SceneManager.sceneLoaded += (s, m) => { if (s.name == name) build(); };

    // Lets the asked scene load, then its list come.
    static void Load() { Settle(); Settle(); }

    /// <summary>
    /// Throws if the path or its Text component is missing, so a wrong tile fails the test at the
    /// lookup itself.
    /// </summary>
    static string Txt(Transform t, string path) => t.Find(path).GetComponent<Text>().text;

    /// <summary>
    /// Builds the formation list: a content holder, a hidden empty element, a tracking prefab whose
    /// LeanButton click calls OpenTracking, and a video prefab. The video prefab's Cap/Text,
    /// Cap/isClosed, Cap/Image and isDone children are the paths the lesson tests read.
    /// </summary>
    static CompetitionVideosListScript Lessons()
    {
        var list = Ui<CompetitionVideosListScript>("Lessons");
        list.contentHolder = Ui("Content").transform;
        list.emptyElement = Ui("Empty", null, false);
        var tracking = list.trackingPrefab = Prefab<TrackingButton>("Tracking");
        // The listener is persistent and targets the prefab's own TrackingButton, so each
        // instantiated tile carries it and tapping tiles[0] opens tracking.
        tracking.AddComponent<LeanButton>().OnClick.AddPersistentListener(tracking.GetComponent<TrackingButton>(), "OpenTracking");
        var video = list.videoPrefab = Engine.Prefab("Video", typeof(VideoButton), typeof(LeanButton), typeof(CanvasGroup));
        var cap = Ui("Cap", video.transform).transform;
        Ui<Text>("Text", cap);
        Ui("isClosed", cap);
        Ui("Image", cap);
        Ui("isDone", video.transform);
        return list;
    }

    /// <summary>
    /// Builds the results page: an empty marker and Top inside the content, a row prefab with
    /// Position/Text, Name and Result plus an Image whose colour is checked, three podium rows, the
    /// ShowResults toggle, and the Welcome and Notice windows.
    /// </summary>
    static CompetitionResultScript Results()
    {
        var r = Ui<CompetitionResultScript>("Results");
        var content = r.contentHolder = Ui("Content").transform;
        Ui("empty", content, false);
        var top = Ui("Top", content).transform;
        var row = r.studentPrefab = Prefab<CompetitionResultButton>("Row", "Name", "Result");
        row.AddComponent<Image>();
        Label("Text", Ui("Position", row.transform).transform);
        // The podium rows are copies of the row prefab, so top1 to top3 carry the same
        // Position/Text, Name and Result paths the results test reads.
        r.top1 = Instantiate(row, top).transform;
        r.top2 = Instantiate(row, top).transform;
        r.top3 = Instantiate(row, top).transform;
        r.showResults = Toggle("ShowResults", content, r, "ActivateResults", "DeactivateResults").transform;
        Ui<Text>("Welcome", (r.modalWelcome = Window("Welcome", null).gameObject).transform.Find("Panel"));
        // Ok calls SecondModal, which the results test expects to close Welcome and open Notice.
        Start.Button("Ok", r.modalWelcome.transform, r, "SecondModal");
        (r.modalNotice = Window("Notice", null).gameObject).transform.Find("Panel/Text").gameObject.AddComponent<Text>();
        return r;
    }

    [Fact]
    public void CompetitionOpensTheStoredStage()
    {
        using var world = new World();
        // The stage page's Select button passes "select" to LoadCompetitionScene, which the steps
        // below expect to open CompetitionSelectScene.
        OnScene("CompetitionScene", () => Start.Button("Select", null, Ui<CompetitionScript>("Stages"), "LoadCompetitionScene", "select"));
        Engine.Build(() => MainMenu());
        Settle();
        Tap("Home/Competition");
        Load();
        Equal("CompetitionScene", World.Scene);
        Tap("Select");
        Load();
        Equal("CompetitionSelectScene", World.Scene);
        // An empty stage name is expected to reopen the stage chosen last, here the select scene.
        GameManager.Instance.LoadSceneCompetition("");
        Load();
        Equal("CompetitionSelectScene", World.Scene);
    }

    [Fact]
    public void SelectSwitchesStudents()
    {
        using var world = new World("CompetitionSelectScene");
        CompetitionSelectScript select = null;
        // Page is not hooked to sceneLoaded, so after ReloadScene it is called again by hand.
        void Page() => Engine.Build(() =>
        {
            select = Ui<CompetitionSelectScript>("Select");
            select.gradesContainer = Ui("Grades").transform;
            // Each grade toggle passes its number to ReloadStudentsList; only grade 1 starts on.
            for (var g = 1; g <= 3; g++) Toggle("grade_" + g, select.gradesContainer, select, "ReloadStudentsList", null, g, g == 1);
            Ui("empty", select.contentHolder = Ui("Content").transform, false);
            var row = select.studentPrefab = Prefab<CompetitionStudentButton>("Student", "Name", "Grade");
            Toggle("Toggle", row.transform, row.GetComponent<CompetitionStudentButton>(), "ActivateStudent", "DeactivateStudent");
        });
        Page();
        Settle();
        Transform Row(int i) => Rows(select.contentHolder)[i];
        Equal(new[] { "Léa Petit", "CP A", "Hugo Moreau" }, new[] { Tmp(Row(0), "Name"), Tmp(Row(0), "Grade"), Tmp(Row(1), "Name") });
        // The stored data decides the toggles: the first student starts active, the second does
        // not.
        True(On(Row(0).Find("Toggle")) && !On(Row(1).Find("Toggle")));
        Tap(Row(1), "Toggle");
        Settle();
        Equal("Vous avez activé l'élève.", Notice);

        // From here the next request is expected to fail. Tapping the now active second row yields
        // the error notice, and its toggle stays on.
        DeleteElsewhere(102);
        Tap(Row(1), "Toggle");
        Settle();
        Equal("Une erreur s'est produite lors de l'activation de la competition.", Notice);
        True(On(Row(1).Find("Toggle")));

        // Switching to grade 2 stores 2 under activeGrade. After the reload and rebuild, the list
        // comes back with that grade's two rows, so the stored grade is reused.
        Tap("Grades/grade_2");
        Settle();
        Equal(2, GetInt(K + "activeGrade"));
        Equal("Inès Robert", Tmp(Row(0), "Name"));
        GameManager.ReloadScene();
        Engine.Frame();
        Page();
        Settle();
        Equal(2, Rows(select.contentHolder).Length);
    }

    [Fact]
    public void LessonsAndTrackingProgress()
    {
        using var world = new World("CompetitionFormationScene");
        CompetitionTrackingScript tracking = null;
        OnScene("CompetitionTrackingScene", () =>
        {
            tracking = Ui<CompetitionTrackingScript>("Tracking");
            Ui("empty", tracking.contentHolder = Ui("Content").transform, false);
            tracking.studentPrefab = Prefab<CompetitionStudentTrackingButton>("Student", "Name", "Grade", "Progress");
            Ui<Slider>("ProgressFill", tracking.studentPrefab.transform);
        });
        CompetitionVideosListScript list = null;
        // Engine.Build covers the formation scene already open; the tracking scene is built by the
        // OnScene hook when the tap loads it.
        Engine.Build(() => list = Lessons());
        Settle();
        var tiles = list.contentHolder.Cast<Transform>().ToArray();
        // Four tiles: the tracking button first, then the lessons.
        Equal(4, tiles.Length);
        Equal("Tracking(Clone)", tiles[0].name);
        Equal("Leçon 1 : les lutins", Txt(tiles[1], "Cap/Text"));
        // Tile 1 is done and tile 2 is open but not done. Tile 3 is closed: its lock shows, its
        // image hides, it fades to 0.8 alpha and stops taking taps.
        True(Shown(tiles[1], "isDone") && !Shown(tiles[2], "isDone") && !Shown(tiles[2], "Cap/isClosed"));
        True(Shown(tiles[3], "Cap/isClosed") && !Shown(tiles[3], "Cap/Image"));
        Equal(0.8f, tiles[3].GetComponent<CanvasGroup>().alpha);
        False(tiles[3].GetComponent<LeanButton>().interactable);

        Tap(tiles[0]);
        Load();
        var rows = Rows(tracking.contentHolder);
        float Fill(int i) => rows[i].Find("ProgressFill").GetComponent<Slider>().value;
        Equal(4, rows.Length);
        Equal(new[] { "Léa Petit", "CP A", "3/5" }, new[] { "Name", "Grade", "Progress" }.Select(p => Tmp(rows[0], p)));
        // A progress of 3/5 gives a fill of 0.6, compared to three decimals. A 0/0 row is expected
        // to show fill 0 instead of dividing by zero.
        Equal(0.6f, Fill(0), 3);
        Equal("0/0", Tmp(rows[3], "Progress"));
        Equal(0f, Fill(3));
    }

    [Fact]
    public void LessonVideoThenDone()
    {
        using var world = new World("CompetitionFormationScene");
        CompetitionVideosListScript list = null;
        // Registered before the build so the return to this scene after the lesson rebuilds the
        // list into list.
        OnScene("CompetitionFormationScene", () => list = Lessons());
        Engine.Build(() => list = Lessons());
        Settle();
        // Child 2 is the second lesson, since child 0 is the tracking tile.
        Tap(list.contentHolder.GetChild(2));
        Settle();
        Equal("VideoScene", World.Scene);
        // Tapping the lesson stores its video URL, loadQuiz 0 and the lesson title before
        // VideoScene opens.
        Equal("https://videos.example/scratch2_sd.mp4", GetString(K + "videoURL"));
        Equal(0, GetInt(K + "loadQuiz", -1));
        Equal("Leçon 2 : les boucles", GetString("lormelin_pxjr_prof_quiz_title"));
        // Marking the stored competitionVideoId as done is expected to return to the formation
        // scene with that tile showing isDone.
        CompetitionUtility.SetCompetitionDone(GameManager.Instance, GetInt(K + "competitionVideoId"));
        Load();
        Equal("CompetitionFormationScene", World.Scene);
        True(Shown(list.contentHolder.GetChild(2), "isDone"));
    }

    [Fact]
    public void NoLessonsOrResultsShowEmpty()
    {
        // The world's data is edited before use, emptying both the video list and the results
        // list.
        using var world = new World("CompetitionFormationScene", data =>
        {
            data["scratch"]["videos"] = new JsonArray();
            data["scratch"]["results"]["results"] = new JsonArray();
        });
        CompetitionVideosListScript list = null;
        Engine.Build(() => list = Lessons());
        Settle();
        // With no videos, not even the tracking tile is added, and the empty element shows.
        True(list.emptyElement.activeSelf && list.contentHolder.childCount == 0);
        OnScene("CompetitionResultsScene", () => Results());
        GameManager.Instance.LoadSceneCompetition("results");
        Load();
        var content = GameObject.Find("Content").transform;
        // With no results, only the empty marker shows; the podium and the publish toggle stay
        // hidden.
        True(Shown(content, "empty") && !Shown(content, "Top") && !Shown(content, "ShowResults"));
    }

    [Fact]
    public void ResultsPodiumWelcomeAndPublishing()
    {
        using var world = new World("CompetitionResultsScene");
        CompetitionResultScript r = null;
        OnScene("CompetitionResultsScene", () => r = Results());
        Engine.Build(() => r = Results());
        Settle();
        var places = new[] { "Position/Text", "Name", "Result" };
        // The best score sits on the podium at position 1. The fourth student, eliminated, gets a
        // normal row tinted red at half alpha.
        Equal(new[] { "1", "Inès Robert", "92/100" }, places.Select(p => Tmp(r.top1, p)));
        var row = r.contentHolder.Find("Row(Clone)");
        Equal(new[] { "4", "Hugo Moreau", "Eliminé" }, places.Select(p => Tmp(row, p)));
        Equal(new Color(1, 0, 0, 0.5f), row.GetComponent<Image>().color);
        Transform welcome = r.modalWelcome.transform, notice = r.modalNotice.transform;
        // On a first visit only Welcome opens; Ok swaps it for the publication notice.
        True(On(welcome) && !On(notice));
        Equal("Bonjour Claire Martin", Txt(welcome, "Panel/Welcome"));
        Tap("Welcome/Ok");
        True(!On(welcome) && On(notice));
        Equal("Les résultats seront publiés le 30 mai.", Txt(notice, "Panel/Text"));
        True(On(r.showResults));

        // Hiding results is expected to persist: after a reload Welcome stays closed, Notice opens
        // and the toggle is off.
        Tap(r.showResults);
        Settle();
        Equal("Les résultats ont été masqués avec succès.", Notice);
        GameManager.ReloadScene();
        Load();
        True(!On(r.modalWelcome.transform) && On(r.modalNotice.transform));
        False(On(r.showResults));

        // With the world disposed, the next request is expected to fail, showing the error notice
        // and leaving the toggle off.
        world.Dispose();
        Tap(r.showResults);
        Settle();
        Equal("Une erreur s'est produite lors de l'affichage des résultats.", Notice);
        False(On(r.showResults));
    }

    [Fact]
    public void ProjectsUploadDownloadDelete()
    {
        using var world = new World("CompetitionUploadScene");
        CompetitionProjectsUploader up = null;
        OnScene("CompetitionUploadScene", () =>
        {
            up = Ui<CompetitionProjectsUploader>("Uploader");
            var body = (up.bodyUpload = Ui("BodyUpload", null, false)).transform;
            var done = (up.bodyUploaded = Ui("BodyUploaded", null, false)).transform;
            Label("Text", body);
            (up.uploadButton = Start.Button("Upload", body, up, "Upload").gameObject).AddComponent<CanvasGroup>();
            up.downloadButton = Start.Button("Download", done, up, "DownloadProjects").gameObject;
            up.deleteButton = Start.Button("Delete", done, up, "DeleteProjects").gameObject;
            up.uploadProgressBar = Ui<Slider>("Progress", body, false);
        });
        GameManager.ReloadScene();
        Load();
        // Before the platform is set, the upload body shows with its upload button hidden and a
        // message asking for a computer.
        True(up.bodyUpload.activeSelf && !up.bodyUploaded.activeSelf && !up.uploadButton.activeSelf);
        Equal("Pour téléverser vos projets, veuillez utiliser un ordinateur.", Tmp(up.bodyUpload.transform, "Text"));
        string big = Path.GetTempFileName(), zip = AppContext.BaseDirectory + "data.json";
        // The file is 60,000,001 bytes long, one byte past 60,000,000, so it trips the 60MB size
        // notice.
        using (var file = File.OpenWrite(big)) file.SetLength(60_000_001);
        try
        {
            // Set before the reload below, so the rebuilt scene sees the desktop platform; the
            // finally block clears both variables again.
            Environment.SetEnvironmentVariable("UNITY_PLATFORM", "WindowsPlayer");
            GameManager.ReloadScene();
            Load();

            bool Enabled() => up.uploadButton.GetComponent<LeanButton>().interactable && up.uploadButton.GetComponent<CanvasGroup>().alpha == 1;
            // Sets the picker path, clicks upload and checks the button is disabled during the
            // pick, then lets one frame pass.
            void Pick(string path)
            {
                Environment.SetEnvironmentVariable("UNITY_FILE_PICK", path);
                Click(up.uploadButton);
                False(Enabled());
                Engine.Frame();
            }
            // With no file chosen, the button is enabled again after one more frame.
            Pick(null);
            Engine.Frame();
            True(Enabled());
            Pick(big);
            Equal("Le fichier sélectionné dépasse la taille maximale de 60MB.", Notice);
            True(Enabled());
            // With a revoked token, the upload is expected to fail: an error notice shows, the
            // button is back on and the progress bar is hidden.
            SetString(K + "token", "revoked");
            Pick(zip);
            Settle();
            Equal("Une erreur s'est produite lors de l'envoi des projets.", Notice);
            True(Enabled() && !up.uploadProgressBar.gameObject.activeSelf);

            SetString(K + "token", "demo-token");
            Pick(zip);
            // With demo-token, the progress bar shows at once and success arrives after the load,
            // switching to the uploaded body.
            True(up.uploadProgressBar.gameObject.activeSelf);
            Load();
            Equal("Les projets ont été envoyés avec succès.", Notice);
            True(up.bodyUploaded.activeSelf && !up.bodyUpload.activeSelf);
            Click(up.downloadButton);
            // Single throws unless exactly one URL was opened by the download.
            Equal("https://lanvenor.com/files/1/upload.zip", Engine.OpenedUrls.Single());
            Click(up.deleteButton);
            Settle();
            Equal("Les projets ont été suppimés avec succès.", Notice);
            // Deleting returns the page to the upload body.
            True(up.bodyUpload.activeSelf && !up.bodyUploaded.activeSelf);
        }
        finally
        {
            // Restored even when an assertion fails, so later tests start with the default
            // platform and no picked file.
            Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
            Environment.SetEnvironmentVariable("UNITY_FILE_PICK", null);
            File.Delete(big);
        }
    }
}
