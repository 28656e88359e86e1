/*
 * Exercises the video player and quiz scenes the way the app reaches them. Open loads scenes
 * through GameManager and builds the last one's UI on load, while Video and Quiz assemble that UI
 * by hand. Set fills private serialized fields by reflection. Stored PlayerPrefs values under Key
 * choose the video URL, the quiz to load and the grade, and Quiz4 adds a generated quiz to the
 * world's server data. Tests then press keys, click or drag with Pointer, advance frames or game
 * time, and read texts, colours and the current scene.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Quizzes.Scripts.Monos;
using Quizzes.Scripts.ScriptableObjects;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using BF = System.Reflection.BindingFlags;

public class MediaTests
{
    /// <summary>
    /// Key prefixes the stored settings; Url gets sd.mp4 or hd.mp4 appended for the two video
    /// qualities.
    /// </summary>
    const string Key = "lormelin_pxjr_prof_global_", Url = "https://videos.example/robot_";

    /// <summary>
    /// Takes alternating field name and value pairs and finds only non-public instance fields. An
    /// unknown name makes GetField return null, so SetValue throws.
    /// </summary>
    static void Set(object o, params object[] kv)
    {
        for (int i = 0; i < kv.Length; i += 2)
            o.GetType().GetField((string)kv[i], BF.Instance | BF.NonPublic).SetValue(o, kv[i + 1]);
    }

    // Loads each scene through GameManager as the app does; the last one is built by build when it loads.
    static T Open<T>(Func<T> build, params string[] scenes)
    {
        T made = default;
        // The handler matches the last scene name, so scenes needs at least one entry. made is
        // filled during the frame that loads that scene and returned after the loop.
        SceneManager.sceneLoaded += (s, m) => { if (s.name == scenes[^1]) made = build(); };
        // Each scene gets one frame to load before the next is requested, so earlier scenes are
        // visited in turn. That is why going back from the quiz lands on VideoScene.
        foreach (var scene in scenes) { GameManager.Instance.LoadScene(scene); Engine.Frame(); }
        return made;
    }

    /// <summary>
    /// Builds the player controls: the player with a VideoURL bound to it, the screen and canvas
    /// rects, a progress Image and a hidden paused marker. It also adds a play/pause button and an
    /// HD button carrying animators.
    /// </summary>
    static PxVideoManager Video()
    {
        var m = Start.Ui<PxVideoManager>("Controls");
        m.player = Start.Ui<VideoPlayer>("Player");
        m.player.gameObject.AddComponent<VideoURL>().player = m.player;
        m.player2 = Start.Ui<RectTransform>("Screen");
        m.canvas = Start.Ui<RectTransform>("Canvas");
        m.progress = Start.Ui<Image>("Progress", m.transform);
        m.isPausedElement = Start.Ui("Paused", null, false);
        // The tests read GetChild(0) of this button as the play icon, so Play, hidden at start,
        // must be added before Pause.
        var icons = (m.playPauseButton = Start.Button("PlayPause", m.transform, m, "TogglePlayPause").gameObject).transform;
        Start.Ui("Play", icons, false);
        Start.Ui("Pause", icons);
        m.hdButton = Start.Button("HD", m.transform, m, "ToggleHd").gameObject;
        m.hdButton.AddComponent<Animator>();
        foreach (var part in new[] { "Check", "Text" }) Start.Ui<Animator>(part, m.hdButton.transform);
        return m;
    }

    [Fact]
    public void VideoPlaysTheStoredUrlWithItsControlsThenOpensTheQuiz()
    {
        using var world = new World("ActivitiesListScene");
        // The stored URL is the SD one, and loadQuiz 1 asks for quiz 1 once the video ends.
        PlayerPrefs.SetString(Key + "videoURL", Url + "sd.mp4");
        PlayerPrefs.SetInt(Key + "loadQuiz", 1);
        var m = Open(Video, "VideoScene");
        var player = m.player;
        var play = m.playPauseButton.transform.GetChild(0).gameObject;
        Engine.Frame();
        Assert.Equal(Url + "sd.mp4", player.url);
        Assert.True(World.Loading);
        // Loading is expected to clear within one second, once playback starts.
        Assert.True(Engine.RunUntil(() => !World.Loading, 1));
        Assert.True(player.isPlaying && player.frame > 0);

        // Space pauses and shows the play icon and paused marker; a click on the button resumes
        // and hides both.
        Engine.PressKey(KeyCode.Space);
        Engine.Frame();
        Assert.True(!player.isPlaying && play.activeSelf && m.isPausedElement.activeSelf);
        Pointer.Click(m.playPauseButton);
        Assert.True(player.isPlaying && !play.activeSelf && !m.isPausedElement.activeSelf);

        Pointer.Click(m.playPauseButton);
        // The button is clicked first to pause. Pressing the progress bar at x 25 then seeks to
        // frame 225 and shows loading, which clears within two frames, and playback runs again.
        Pointer.Down(m.progress.gameObject, new Vector2(25, 0));
        Assert.Equal(225, player.frame);
        Assert.True(World.Loading);
        Engine.Frames(2);
        Assert.False(World.Loading);
        Assert.True(player.isPlaying && !play.activeSelf && !m.isPausedElement.activeSelf);
        // Dragging leaves playback running. A press at x 300 pauses after a frame, with the frame
        // still 225 to 228 and the fill equal to frame / 300. A press at x -300 resumes.
        Pointer.Drag(m.gameObject, new Vector2(300, 0));
        Assert.True(player.isPlaying);
        Pointer.Down(m.gameObject, new Vector2(300, 0));
        Engine.Frame();
        Assert.False(player.isPlaying);
        Assert.InRange(player.frame, 225, 228);
        Assert.Equal(player.frame / 300f, m.progress.fillAmount);
        Pointer.Down(m.gameObject, new Vector2(-300, 0));
        Assert.True(player.isPlaying);

        var frame = player.frame;
        // The HD switch is made while paused. It swaps in the HD URL, sets HdBtnState and keeps
        // the position within one frame, and is expected to leave the video playing without
        // loading. Switching back restores the SD URL.
        Pointer.Click(m.playPauseButton);
        Pointer.Click(m.hdButton);
        Assert.Equal(Url + "hd.mp4", player.url);
        Assert.True(m.hdButton.GetComponent<Animator>().GetBool("HdBtnState"));
        Engine.Frame();
        Assert.InRange(player.frame, frame, frame + 1);
        Assert.True(player.isPlaying && !World.Loading && !play.activeSelf && !m.isPausedElement.activeSelf);
        Pointer.Click(m.hdButton);
        Assert.Equal(Url + "sd.mp4", player.url);

        // With loadQuiz set, the end of the video opens QuizScene within ten seconds.
        Assert.True(Engine.RunUntil(() => World.Scene == "QuizScene", 10));
    }

    [Fact]
    public void VideoWithoutStoredUrlPlaysTheDefaultThenGoesBack()
    {
        using var world = new World("ActivitiesListScene");
        var m = Open(Video, "VideoScene");
        Engine.Frame();
        Assert.Equal("https://pixel-junior.example/app/videos/example.mp4", m.player.url);
        // Without a stored URL the default video plays, and when it ends the app returns to
        // ActivitiesListScene, the scene open before.
        Assert.True(Engine.RunUntil(() => World.Scene != "VideoScene", 10));
        Assert.Equal("ActivitiesListScene", World.Scene);
    }

    static Transform Canvas => GameObject.Find("MainCanvas").transform;
    static string Text(string path) => GameObject.Find(path).GetComponent<TextMeshProUGUI>().text;
    static string Score => Text("Resolution/Score");
    /// <summary>
    /// The state and score texts are joined by a space, so an empty score leaves the trailing space
    /// seen in "Terminé ! ".
    /// </summary>
    static string Result => Text("Resolution/State") + " " + Score;
    static string Info => Text("MainCanvas/Quiz/Info");
    static string Number => Text("MainCanvas/Number");
    /// <summary>
    /// Colour of the i-th question marker under Path; markers stay white until a question is
    /// resolved.
    /// </summary>
    static Color Dot(int i) => Canvas.Find("Path").GetChild(i).GetComponent<Image>().color;

    /// <summary>
    /// Gathers answers from both layouts. GameObject.Find returns null for a missing or inactive
    /// layout, and Unity's bool conversion in Where drops it.
    /// </summary>
    static AnswerData[] Answers => new[] { "MainCanvas/Quiz/Answers", "MainCanvas/Quiz2/Answers" }.Select(GameObject.Find)
        .Where(g => g).SelectMany(g => g.transform.Cast<Transform>()).Select(t => t.GetComponent<AnswerData>()).ToArray();

    /// <summary>
    /// Clicks answers by AnswerIndex in the given order; First throws if no answer has that index.
    /// </summary>
    static void Pick(params int[] indices)
    {
        foreach (var i in indices) Pointer.Click(Answers.First(a => a.AnswerIndex == i).gameObject);
    }

    static void Next() => Pointer.Click(GameObject.Find("MainCanvas/Next"));

    /// <summary>
    /// Builds the quiz scene UI. One QuizEvents instance is handed to the manager, the answer
    /// prefab and the UI manager, and a single answer prefab serves both layouts.
    /// </summary>
    static QuizManager Quiz()
    {
        var events = ScriptableObject.CreateInstance<QuizEvents>();
        var quiz = Start.Ui<QuizManager>("Managers");
        var ui = quiz.gameObject.AddComponent<QuizUIManager>();
        var c = Start.Ui("MainCanvas").transform;
        Start.Label("Text", Start.Ui<Image>("Grade", Start.Ui("Title", c).transform).transform);
        var timer = Start.Label("Timer", c);
        Set(quiz, "quizEvents", events, "questionsPath", Start.Ui("Path", c).transform, "questionsPathPrefab", Engine.Prefab("Dot", typeof(Image)),
            "questionNumText", Start.Label("Number", c), "timerText", timer, "timerAnimator", timer.gameObject.AddComponent<Animator>(),
            "timerCircle", Start.Ui<Image>("Circle", c));
        var layouts = new[] { "Quiz", "Quiz2" }.Select(n => Start.Ui<Image>(n, c).transform).ToArray();
        var image = Start.Button("Image", c, ui, "ZoomImage").gameObject.AddComponent<Image>();
        Start.Button("Next", c, quiz, "AcceptAnswer");
        // GoBack and GoToList sit under Top and call the manager methods of the same names.
        var top = new[] { "GoBack", "GoToList" }.Select(n => Start.Button(n, Start.Ui("Top").transform, quiz, n).gameObject).ToArray();
        var full = Start.Ui("Full", null, false);
        Start.Button("QuestionImage", full.transform, ui, "CloseZoomImage").gameObject.AddComponent<Image>();
        var res = Start.Ui<Image>("Resolution").transform;
        var answer = Engine.Prefab("Answer", typeof(Button), typeof(Image), typeof(AnswerData)).GetComponent<AnswerData>();
        Set(answer, "quizEvents", events, "infoTextObject", Start.Label("Text", answer.transform), "answerImage", answer.GetComponent<Image>());
        // Held as object so every reflection write lands on the one instance later stored in
        // uiElements, even if UIElements is a struct.
        object elements = new UIElements();
        Set(elements, "mainCanvas", c, "quizTitle", Start.Label("Name", c), "quizImage", image, "quizImageFull", full, "quizTopButtons", top,
            "answersContentArea", Start.Ui<RectTransform>("Answers", layouts[0]), "answers2ContentArea", Start.Ui<RectTransform>("Answers", layouts[1]),
            "questionInfoTextObject", Start.Label("Info", layouts[0]), "question2InfoTextObject", Start.Label("Info", layouts[1]),
            "resolutionBg", res.GetComponent<Image>(), "resolutionStateInfoText", Start.Label("State", res), "finalScoreText", Start.Label("Score", res),
            "doneButton", Start.Button("Done", res, quiz, "GoToList").gameObject, "resolutionScreenAnimator", res.gameObject.AddComponent<Animator>(),
            "mainCanvasGroup", c.gameObject.AddComponent<CanvasGroup>(), "resultUIElements", Start.Ui<RectTransform>("Result", res, false));
        Set(ui, "quizEvents", events, "answerPrefab", answer, "answer2Prefab", answer, "uiElements", elements);
        return quiz;
    }

    // Quiz 4 on the server: evaluation, at random or not, one question per name (1 s timer, 5 points, answer 0 right).
    static void Quiz4(JsonNode data, int random, params string[] names) => data["quizzes"]["id"]["4"] = new JsonObject
    {
        ["quiz_type"] = "evaluation", ["isRandom"] = random, ["package"] = "{\"questions\":[" + string.Join(",", names.Select(n =>
            $$"""{"info":"{{n}}","timer":1,"addScore":5,"answers":[{"isCorrect":true},{}]}""")) + "]}"
    };

    [Fact]
    public void QuizListOpensTheChosenQuizWhosePicturesAreCheckedAtOnce()
    {
        using var world = new World("QuizzesScene");
        // Grade 3 is expected to label the quiz CE2.
        PlayerPrefs.SetInt(Key + "activeGrade", 3);
        var item = Engine.Prefab("Item", typeof(Button));
        Start.Ui<Text>("Icon", item.transform);
        Start.Ui<Text>("Title", item.transform);
        // The quiz UI is built whenever QuizScene loads after the list click.
        SceneManager.sceneLoaded += (s, m) => { if (s.name == "QuizScene") Quiz(); };
        Engine.Build(() =>
        {
            var list = Start.Ui<GetQuizzes>("List");
            Set(list, "quizPrefab", item, "quizzesParent", Start.Ui("Content").transform);
        });
        World.Settle();
        var items = GameObject.Find("Content").transform.Cast<Transform>().ToArray();
        Assert.Equal(new[] { "1 Le robot", "2 Les images", "3 Les séquences" },
            items.Select(t => t.Find("Icon").GetComponent<Text>().text + " " + t.Find("Title").GetComponent<Text>().text));
        // The second quiz uses the picture layout Quiz2, so no Quiz object exists. Its two answer
        // sprites are expected within two seconds.
        Pointer.Click(items[1].gameObject);
        Engine.Frame();
        Assert.Equal("QuizScene", World.Scene);
        World.Settle();
        Assert.Equal("Les images", Text("MainCanvas/Name"));
        Assert.Equal("Quelle image montre le robot ?", Text("MainCanvas/Quiz2/Info"));
        Assert.Null(GameObject.Find("MainCanvas/Quiz"));
        Assert.Equal("CE2", Text("MainCanvas/Title/Grade/Text"));
        Assert.Equal(new Color(0.6f, 0.255f, 0.596f, 1), Canvas.Find("Quiz2").GetComponent<Image>().color);
        Assert.True(Engine.RunUntil(() => Answers.Length == 2 && Answers.All(a => a.GetComponent<Image>().sprite), 2));
        // One frame after the right pick the score reads 1 point; 19 frames later it has counted
        // up to 20.
        Pick(0);
        Assert.Equal("Terminé ! 1 Points", Result);
        Engine.Frames(19);
        Assert.Equal("20 Points", Score);
        Assert.Equal(Color.green, Dot(0));
    }

    [Fact]
    public void QuizRunsItsQuestionsInOrderAndRepeatsAMustBeCorrectOneTillRight()
    {
        using var world = new World("ActivitiesListScene");
        PlayerPrefs.SetInt(Key + "loadQuiz", 1);
        // This stored grade is expected to show as 1AC with level colour 6.
        PlayerPrefs.SetInt(Key + "activeGrade", 9550291);
        // Passing through VideoScene makes it the scene GoBack returns to. The quiz opens with two
        // markers and question 01.
        Open(Quiz, "VideoScene", "QuizScene");
        World.Settle();
        Assert.Equal(2, Canvas.Find("Path").childCount);
        Assert.Equal("1AC", Text("MainCanvas/Title/Grade/Text"));
        Assert.Equal(GameUtility.LevelsColors[6], Canvas.Find("Title/Grade").GetComponent<Image>().color);
        Assert.Equal(new Color(0.988f, 0.725f, 0.314f, 1), Canvas.Find("Quiz").GetComponent<Image>().color);
        Assert.Equal("Que fait le bouton vert ?", Info);
        Assert.Equal("01", Number);

        // Zooming the question image opens the full view and hides the top buttons; clicking it
        // closes the zoom and brings them back.
        Pointer.Click(Canvas.Find("Image").gameObject);
        Assert.NotNull(GameObject.Find("Full/QuestionImage").GetComponent<Image>().sprite);
        Assert.Null(GameObject.Find("Top/GoBack"));
        Pointer.Click(GameObject.Find("Full/QuestionImage"));
        Assert.Null(GameObject.Find("Full"));
        Assert.NotNull(GameObject.Find("Top/GoBack"));

        // After picks 1 then 0, Next is expected to score +10 and turn marker 0 green.
        Pick(1, 0);
        Next();
        Assert.Equal("CORRECT ! +10", Result);
        Assert.Equal(Color.green, Dot(0));
        Engine.RunFor(1.1f);
        Assert.Equal("Quels boutons font tourner le robot ?", Info);
        Assert.Equal("02", Number);
        // A wrong answer shows the explanation and leaves marker 1 white. After the one-second
        // result, question 02 is asked again until answered right.
        Pick(0);
        Next();
        Assert.Equal("INCORRECT ! Gauche et droite font tourner le robot.", Result);
        Assert.Equal(Color.white, Dot(1));
        Engine.RunFor(1.1f);
        Assert.Equal("02", Number);
        Pick(1);
        Next();
        // The finished screen shows no score for this quiz, only the state text.
        Assert.Equal("Terminé ! ", Result);
        Assert.Equal(Color.green, Dot(1));
        Pointer.Click(GameObject.Find("Resolution/Done"));
        Engine.Frame();
        Assert.Equal("ActivitiesListScene", World.Scene);
    }

    [Fact]
    public void QuizAtRandomAcceptsThePickWhenTheTimerRunsOut()
    {
        using var world = new World("ActivitiesListScene", d => Quiz4(d, 1, "A", "B", "C", "D"));
        PlayerPrefs.SetInt(Key + "loadQuiz", 4);
        // A fixed seed makes the shuffled order repeatable. The test only requires all four
        // questions to appear and A not to come first.
        UnityEngine.Random.InitState(2);
        Open(Quiz, "QuizScene");
        World.Settle();
        Assert.Equal(new Color(0.6f, 0.255f, 0.596f, 1), Canvas.Find("Quiz").GetComponent<Image>().color); // no grade stored
        var order = "";
        for (int i = 0; i < 4; i++)
        {
            order += Info;
            // Next is never clicked, so each timer's expiry accepts the pick and turns the marker
            // green within 1.2 s. Question 1 gets no pick and turns red.
            if (i != 1) Pick(0);
            Assert.True(Engine.RunUntil(() => Dot(i) != Color.white, 1.2f));
            Assert.Equal(i != 1 ? Color.green : Color.red, Dot(i));
            if (i == 1) Assert.Equal("INCORRECT ! ", Result);
            Engine.RunFor(1.05f);
        }
        Assert.Equal("ABCD", string.Concat(order.OrderBy(c => c)));
        Assert.NotEqual('A', order[0]);
        // Three right answers at 5 points each give 15.
        Assert.Equal("Terminé ! 15 Points", Result);
    }

    [Fact]
    public void QuizThatFailsToLoadOrHasNoQuestionShowsTheLoadingError()
    {
        // Quiz 99 is absent from the data, and quiz 4 is given no questions. Both leave the
        // loading screen up with the error text and no markers, and GoBack returns to VideoScene.
        foreach (var id in new[] { 99, 4 })
        {
            // Each pass gets its own World, disposed at the end of the loop body.
            using var world = new World("ActivitiesListScene", d => Quiz4(d, 0));
            PlayerPrefs.SetInt(Key + "loadQuiz", id);
            PlayerPrefs.SetInt(Key + "activeGrade", 1);
            Open(Quiz, "VideoScene", "QuizScene");
            Engine.Frames(5);
            Assert.True(World.Loading);
            Assert.Equal("Erreur de chargement des questions", Text("Settings_Help/Canvas/Loading_lormelin/Text"));
            Assert.Equal(0, Canvas.Find("Path").childCount);
            Pointer.Click(GameObject.Find("Top/GoBack"));
            Engine.Frame();
            Assert.Equal("VideoScene", World.Scene);
        }
    }
}
