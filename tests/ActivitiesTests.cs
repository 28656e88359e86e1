using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Lean.Gui;
using QR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ActivitiesTests
{
    const string P = "lormelin_pxjr_prof_global_";

    // Loads the scene afresh and builds the script's object as the scene holds it.
    static T Scene<T>(string scene, Action<T> build) where T : Component
    {
        SceneManager.LoadScene(scene);
        Engine.Frame();
        T s = null;
        Engine.Build(() => build(s = Start.Ui<T>(typeof(T).Name, null, false)));
        s.gameObject.SetActive(true);
        World.Settle();
        return s;
    }

    static Transform[] Rows(Transform s) => s.Find("Content").Cast<Transform>().Where(t => t.name != "empty").ToArray();
    static string Text(Transform t, string child) => t.Find(child).GetComponent<TMPro.TextMeshProUGUI>().text;
    static LeanToggle Toggle(Transform row) => row.Find("Toggle").GetComponent<LeanToggle>();
    static Sprite Icon(Transform row) => row.Find("Cap/Image").GetComponent<Image>().sprite;
    static void Click(Transform t, string child) => Pointer.Click(t.Find(child).gameObject);
    static bool Loads(string scene) => Engine.RunUntil(() => World.Scene == scene, 5);
    static bool Empty(Transform s) => s.Find("Content/empty").gameObject.activeSelf;
    static bool Shows(string notice) => Engine.RunUntil(() => World.Notice == notice, 5);
    static void Set(object o, string field, object value) => o.GetType().GetField(field, (System.Reflection.BindingFlags)36).SetValue(o, value);

    static Transform List(string type, int grade)
    {
        PlayerPrefs.SetString(P + "activityType", type);
        PlayerPrefs.SetInt(P + "activeGrade", grade);
        var s = Scene<ActivitiesListScript>("ActivitiesListScene", s =>
        {
            var p = s.activityPrefab = Engine.Prefab("Activity", typeof(ActivityButton), typeof(CanvasGroup));
            var b = p.GetComponent<ActivityButton>();
            Start.Label("Text", p.transform);
            Start.Ui<Image>("Image", Start.Ui<Image>("Cap", p.transform).transform);
            foreach (var n in new[] { "View", "Track", "Toggle" }) Start.Ui<LeanButton>(n, p.transform);
            var toggle = p.transform.Find("Toggle").gameObject.AddComponent<LeanToggle>();
            toggle.OnOn.AddPersistentListener(b, "ActivateActivity");
            toggle.OnOff.AddPersistentListener(b, "DeactivateActivity");
            Start.Ui("empty", s.contentHolder = Start.Ui("Content", s.transform).transform);
            s.title = Start.Label("Title", s.transform).gameObject;
        }).transform;
        Engine.RunUntil(() => Rows(s).All(r => Icon(r)), 10);
        Engine.Frames(2);
        return s;
    }

    [Fact]
    public void CategoriesKeepTheTeachersGradesAndOpenTheListOrTheQrScene()
    {
        using var world = new World("ActivitiesScene");
        PlayerPrefs.SetInt(P + "activeGrade", 5);
        string[] types = { "LoadDiscover", "LoadGuided", "LoadProduction", "LoadEvaluation", "LoadAr" };
        Transform s = null;
        try
        {
            foreach (var os in new[] { "IPhonePlayer", "Android", null })
            {
                Environment.SetEnvironmentVariable("UNITY_PLATFORM", os);
                s = Scene<ActivitiesCategoriesScript>("ActivitiesScene", s =>
                {
                    for (var g = 1; g <= 3; g++)
                    {
                        var b = Start.Ui<GradeBtn>("grade_" + g, s.gradesContainer ??= Start.Ui("Grades", s.transform).transform);
                        b.grade = g;
                        b.gameObject.AddComponent<LeanToggle>().OnOn.AddPersistentListener(b, "UpdateActiveGrade");
                    }
                    foreach (var type in types) s.qrCodeBtn = Start.Button(type, s.transform, s, type).gameObject;
                }).transform;
                Click(s, "LoadAr");
                Assert.Equal(os != null, Loads("ActivitiesQrScene"));
            }
        }
        finally { Environment.SetEnvironmentVariable("UNITY_PLATFORM", null); }
        Assert.Equal("True True,True False,False False",
            string.Join(",", s.Find("Grades").Cast<Transform>().Select(g => g.gameObject.activeSelf + " " + g.GetComponent<LeanToggle>().On)));
        Assert.Equal(1, PlayerPrefs.GetInt(P + "activeGrade"));
        Click(s, "Grades/grade_2");
        Assert.Equal(2, PlayerPrefs.GetInt(P + "activeGrade"));
        for (var i = 0; i < 4; i++)
        {
            Click(s, types[i]);
            Assert.Equal(GameUtility.ActivityTypes[i], PlayerPrefs.GetString(P + "activityType"));
        }
        Assert.True(Loads("ActivitiesListScene"));
    }

    [Fact]
    public void ListShowsNumberedRowsWithTitleColourAndIconsOrItsEmptyElement()
    {
        using var world = new World("ActivitiesListScene", data =>
        {
            data["activities"]["evaluation"]["4"] = new JsonArray();
            data["activities"]["guided"]["9550291"] = JsonNode.Parse("""
                [{"title":"A","isActive":1,"icon":"robot.png"},{"title":"B","isActive":1,"icon":"cached.png"},
                {"title":"C","isActive":1,"icon":"activity.png"},{"title":"D","isActive":0,"icon":"missing.png"}]
                """);
        });
        PlayerPrefs.SetString(P + "image_cached.png", (string)world.Data["media"]["challenge.png"]);
        PlayerPrefs.SetString(P + "image_cached.png_time", DateTime.Now.AddDays(1).ToString());
        var list = List("guided", 9550291);
        var rows = Rows(list);
        Assert.Equal("Activité encadrée (1 ASC)", Text(list, "Title"));
        Assert.Equal(new[] { "01. A robot", "02. B ", "03. C ", "04. D (Bientôt) logo_pixel_junior" }, rows.Select(r => Text(r, "Text") + " " + Icon(r).name));
        Assert.All(rows, r => Assert.Equal(GameUtility.LevelsColors[6], r.Find("Cap").GetComponent<Image>().color));
        Assert.Equal((string)world.Data["media"]["activity.png"], PlayerPrefs.GetString(P + "image_activity.png"));
        Assert.InRange(DateTime.Parse(PlayerPrefs.GetString(P + "image_activity.png_time")), DateTime.Now.AddDays(6.9), DateTime.Now.AddDays(7));
        Assert.False(Empty(list));

        Assert.Equal(0.75f, rows[3].GetComponent<CanvasGroup>().alpha);
        Click(rows[3], "View");
        Click(rows[3], "Toggle");
        Engine.RunFor(1);
        Assert.Equal(("ActivitiesListScene", false, null), (World.Scene, Toggle(rows[3]).On, World.Notice));

        list = List("evaluation", 4);
        Assert.Equal("Activité d'évaluation (CM1)", Text(list, "Title"));
        Assert.True(Empty(list));
    }

    [Fact]
    public void TogglePostsTheChangeAndARefusalTurnsItBack()
    {
        using var world = new World("ActivitiesListScene");
        var rows = Rows(List("discover", 1));
        Assert.Equal(new[] { true, false }, rows.Select(r => Toggle(r).On));
        Assert.Null(World.Notice);
        Click(rows[1], "Toggle");
        Assert.True(Shows("L'activité a été activée avec succès."));
        Click(rows[0], "Toggle");
        Assert.True(Shows("L'activité a été désactivée avec succès."));
        rows = Rows(List("discover", 1));
        Assert.Equal(new[] { false, true }, rows.Select(r => Toggle(r).On));

        world.Dispose();
        Click(rows[1], "Toggle");
        Assert.True(Shows("Une erreur s'est produite lors de l'activation de l'activité."));
        Engine.RunFor(1);
        Assert.True(Toggle(rows[1]).On);
        Assert.Single(Engine.Logs, l => l.StartsWith("POST activities/"));
    }

    [Fact]
    public void ViewOpensTheVideoOrTheQuizOfTheActivity()
    {
        using var world = new World("ActivitiesListScene");
        Click(Rows(List("discover", 1))[0], "View");
        Assert.True(Loads("VideoScene"));
        Assert.Equal("https://videos.example/robot_sd.mp4", PlayerPrefs.GetString(P + "videoURL"));
        Assert.Equal(1, PlayerPrefs.GetInt(P + "loadQuiz"));
        Click(Rows(List("discover", 1))[1], "View");
        Assert.True(Loads("QuizScene"));
        Assert.Equal("Les directions", PlayerPrefs.GetString("lormelin_pxjr_prof_quiz_title"));
        Assert.Equal("discover", PlayerPrefs.GetString("lormelin_pxjr_prof_quiz_quiz_type"));
        Assert.False(PlayerPrefs.HasKey(P + "videoURL"));
    }

    [Fact]
    public void TrackListsTheStudentsOfTheActivityOrItsEmptyElement()
    {
        using var world = new World("ActivitiesListScene", data => data["activities"]["track"]["2"]["students"] = new JsonArray());
        Click(Rows(List("discover", 1))[0], "Track");
        Assert.True(Loads("ActivityTrackScene"));
        foreach (var (title, students) in new[] { ("Découvrir le robot", "Léa Petit CP A 12/03/2025 8/10 True,Hugo Moreau CP A Non vu - False"), ("Les directions", "") })
        {
            var s = Scene<ActivityTrackScript>("ActivityTrackScene", s =>
            {
                var p = s.activityTrackPrefab = Engine.Prefab("Student", typeof(ActivityStudentElement));
                foreach (var n in "Name Class Seen Result isDone".Split(' ')) Start.Label(n, p.transform);
                s.title1 = Start.Label("Title1", s.transform);
                s.title2 = Start.Label("Title2", s.transform);
                Start.Ui("empty", s.contentHolder = Start.Ui("Content", s.transform).transform, false);
            });
            Assert.Equal("Activité de découverte - CP " + title, s.title1.text + " " + s.title2.text);
            Assert.Equal(students, string.Join(",", Rows(s.transform).Select(r =>
                string.Join(" ", "Name Class Seen Result".Split(' ').Select(n => Text(r, n))) + " " + r.Find("isDone").gameObject.activeSelf)));
            Assert.Equal(students == "", Empty(s.transform));
            PlayerPrefs.SetInt(P + "activityId", 2);
        }
    }

    static Transform QrButtonScene() => Scene<ActivitiesQrCodeReader>("ActivitiesQrScene", r =>
    {
        Set(r, "rawImageBg", Start.Ui<RawImage>("Camera", r.transform));
        Set(r, "aspectRatioFitter", Start.Ui<AspectRatioFitter>("Fitter", r.transform));
        Set(r, "outputParent", Start.Ui<Image>("Output", r.transform));
        Set(r, "textOutput", Start.Label("Text", r.transform));
        Set(r, "scanZone", Start.Ui<RectTransform>("Zone", r.transform));
        Start.Button("Scan", r.transform, r, "OnScanButtonClicked");
    }).transform;

    static Image QrAndroidScene() => Scene<AndroidCodeReader>("ActivitiesQrScene", r =>
    {
        r.cameraFeed = Start.Ui<RawImage>("Feed", Start.Ui<RectTransform>("Frame", r.transform).transform);
        Set(r, "qrZone1", Start.Ui<Image>("Zone1", r.transform));
        Set(r, "qrZone2", Start.Ui<Image>("Zone2", r.transform));
    }).transform.Find("Zone2")?.GetComponent<Image>();

    [Fact]
    public void ScanButtonReadsTheCameraAndOpensTheVideo()
    {
        using var world = new World("ActivitiesQrScene");
        try
        {
            foreach (var (code, answer) in new[] { (null, ""), ("https://other.example/short/AB12CD34", "Code QR invalide."),
                         ("", "Aucun code QR trouvé."), ("https://scan.example/short/ZZ99", "Code QR invalide.") })
            {
                Camera(code);
                var reader = QrButtonScene();
                Click(reader, "Scan");
                Engine.RunFor(1);
                Assert.Equal(answer, Text(reader, "Text"));
            }
            Camera("https://scan.example/short/AB12CD34");
            var button = QrButtonScene();
            var camera = (WebCamTexture)button.Find("Camera").GetComponent<RawImage>().texture;
            Click(button, "Scan");
            Assert.True(Loads("VideoScene"));
            Assert.False(camera.isPlaying);
            Assert.Equal("https://videos.example/qr_robot_sd.mp4", PlayerPrefs.GetString(P + "videoURL"));
            Assert.Equal(0, PlayerPrefs.GetInt(P + "loadQuiz"));
        }
        finally { Camera(null); }
    }

    [Fact]
    public void AndroidReaderVerifiesEachCodeSeenAndScansAgainTwoSecondsAfterARefusal()
    {
        using var world = new World("ActivitiesQrScene");
        QrAndroidScene(); // no camera
        Engine.RunFor(0.5f);
        Assert.DoesNotContain(Engine.Logs, l => l.Contains("Exception"));
        try
        {
            Camera("https://shortlinks.example/short/ZZ99");
            QrAndroidScene();
            Assert.True(Shows("Code QR invalide."));
            var feed = GameObject.Find("Frame/Feed").GetComponent<RectTransform>().sizeDelta;
            Assert.Equal(1.2f, feed.x / feed.y, 3);

            Camera("https://scan.example/short/AB12CD34");
            Engine.Logs.Clear();
            var zone = QrAndroidScene();
            Assert.Contains("Notification (Error): Code QR invalide.", Engine.Logs);
            Assert.Equal(Color.red, zone.color);
            Engine.RunFor(1.5f);
            Assert.Single(Engine.Logs, l => l.StartsWith("QR Code Detected"));
            Assert.True(Engine.RunUntil(() => zone.color == new Color(0, 0.75f, 1), 1));
            Engine.Frame();
            Assert.Equal(2, Engine.Logs.Count(l => l.StartsWith("QR Code Detected")));

            Camera("https://shortlinks.example/short/AB12CD34");
            QrAndroidScene();
            Assert.True(Loads("VideoScene"));
            Assert.Equal("https://videos.example/qr_robot_sd.mp4", PlayerPrefs.GetString(P + "videoURL"));
        }
        finally { Camera(null); }
    }

    // The camera's image: a TGA of a QR code of text, blank for "", none for null.
    static void Camera(string text)
    {
        Environment.SetEnvironmentVariable("UNITY_WEBCAM_IMAGE", null);
        if (text == null) return;
        var px = text == "" ? Enumerable.Repeat((byte)255, 192000).ToArray() : new ZXing.BarcodeWriterPixelData
            { Format = ZXing.BarcodeFormat.QR_CODE, Options = new() { Width = 240, Height = 200 } }.Write(text).Pixels;
        var file = Path.GetTempPath() + "cam" + Environment.ProcessId + ".tga"; // BGRA, top row first
        File.WriteAllBytes(file, new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 240, 0, 200, 0, 32, 40 }.Concat(px).ToArray());
        Environment.SetEnvironmentVariable("UNITY_WEBCAM_IMAGE", file);
    }
}
