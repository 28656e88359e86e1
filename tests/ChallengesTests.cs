/*
 * Builds challenge scenes in code and checks the challenge list plus several challenge games.
 * Scene stores a ChallengeBase in GameManager.Instance before building TheCanvas with the named
 * component, and Game adds the score, element, heart and game-over objects that ChallengeInit
 * reads. Play starts a game and returns the holder whose children the tests inspect, and
 * AssertOver waits for the game-over window and checks its final score text. Each test opens its
 * own World, and per test the scene objects are built only once.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Challenges.Scripts;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Start;

public class ChallengesTests
{
    /// <summary>
    /// Reads a TextMeshProUGUI only, so it suits labels and words but not legacy UI Text.
    /// </summary>
    static string Text(Transform t) => t.GetComponent<TextMeshProUGUI>().text;
    static string Score => Text(GameObject.Find("TheCanvas/Score").transform);
    static Color Cap(Component c) => c.transform.Find("Cap").GetComponent<Image>().color;
    /// <summary>
    /// Checks the current state on animator layer 0.
    /// </summary>
    static bool In(Component c, string state) => c.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);

    /// <summary>
    /// Every button these scenes use has a Cap image child, because Cap reads its colour and the
    /// list reads its sprite.
    /// </summary>
    static GameObject Capped(string name, Transform parent)
    {
        var button = Ui<LeanButton>(name, parent).gameObject;
        Ui<Image>("Cap", button.transform);
        return button;
    }

    // A challenge scene: TheCanvas with the script T, its title, description modal and start button.
    static T Scene<T>(string script, Action<dynamic, Transform> more, int hearts = 1) where T : Component
    {
        // The challenge data is set before the build, with the title Défi, the text Joue ! and the
        // given heart count. Click01 then finds these on the labels.
        GameManager.Instance.CurrentChallengeData = new ChallengeBase("Défi", "c", "", "", script, false, "Joue !", hearts, 1);
        // The lambda stores the new component in init so the caller gets it back after the build.
        T init = null;
        Engine.Build(() =>
        {
            var canvas = Ui("TheCanvas").transform;
            dynamic d = init = canvas.gameObject.AddComponent<T>();
            d.challengeName = Label("Name", canvas);
            d.challengeDesc = Label("Desc", canvas);
            d.challengeDescModal = Ui<LeanWindow>("Description", canvas).gameObject;
            d.startButton = Capped("Start", canvas);
            // Runs after the shared fields are set, so callers can add their own fields on the
            // same dynamic component.
            more(d, canvas);
        });
        // One frame lets the component start before callers assert.
        Engine.Frame();
        return init;
    }

    // ChallengeInit's scene: score, elements, hearts (a heart has a hide state and timer parts), game-over modal.
    static ChallengeInit Game(string script, bool heartChallenge, GameObject element, Action<Transform> more = null, int hearts = 1)
    {
        // Heart prefab with a show state and a hide state. The hide state is added with the
        // parameter HeartState and value 1, and Hover01 waits for that state before the heart is
        // destroyed.
        var heart = Engine.Prefab("Heart", typeof(RectTransform), typeof(Animator), typeof(HeartScript));
        var animator = heart.GetComponent<Animator>();
        animator.AddState("HeartShowAnimation", 0.5f);
        animator.AddState("HeartHideAnimation", 0.5f, "HeartState", 1);
        Label("Text", heart.transform);
        Ui<RectTransform>("Progress", Ui<RectTransform>("ProgressWrapper", heart.transform).transform);
        // Everything in the game scene hangs off TheCanvas, so Score resolves at TheCanvas/Score.
        return Scene<ChallengeInit>(script, (d, canvas) =>
        {
            Label("Score", canvas);
            d.elementPrefab = element;
            d.elementsHolder = Ui("Elements", canvas).transform;
            d.isHeartChallenge = heartChallenge;
            d.heartPrefab = heart;
            d.heartsHolder = Ui("Hearts", canvas);
            d.gameOverModal = Ui<LeanWindow>("GameOver", canvas).gameObject;
            d.gameOverScore1 = Label("Final", canvas);
            d.gameOverLoading = Ui("Saving", canvas);
            d.gameOverButton = Capped("Again", canvas);
            more?.Invoke(canvas);
        }, hearts);
    }

    static Transform Play(ChallengeInit init)
    {
        // Clicking start and advancing one frame spawns the first elements, and the tests read
        // them from the returned holder.
        Pointer.Click(init.startButton);
        Engine.Frame();
        return init.elementsHolder;
    }

    static bool Over(ChallengeInit init) => init.gameOverModal.GetComponent<LeanWindow>().On;

    static void AssertOver(ChallengeInit init, float seconds)
    {
        Assert.True(Engine.RunUntil(() => Over(init), seconds));
        // The final text is the score label with Score replaced, e.g. Score : 1 becomes Ton score
        // est : 1. The replay button must be enabled and the saving indicator hidden.
        Assert.Equal((Score.Replace("Score", "Ton score est"), true, false),
            (init.gameOverScore1.text, init.gameOverButton.GetComponent<LeanButton>().interactable, init.gameOverLoading.activeSelf));
    }

    static void Ground(Transform canvas)
    {
        // A 4000 by 20 collider at y = -300 that Letters01 and Numbers01 place under their falling
        // elements.
        var ground = Ui<BoxCollider2D>("Ground", canvas);
        ground.size = new Vector2(4000, 20);
        ground.transform.localPosition = new Vector3(0, -300);
    }

    static GameObject Balloon(params Type[] types)
    {
        // Balloons and fruits share this prefab shape: the given components plus a Text label that
        // holds their letter or number.
        var balloon = Engine.Prefab("Balloon", types);
        Label("Text", balloon.transform);
        return balloon;
    }

    [Fact]
    public void ListShowsTheGradeChallengesAndOpensOne()
    {
        // Challenge 4 gets a script that does not exist; 5 has its scene out of the build.
        using var world = new World("ChallengesScene", d =>
        {
            // The fifth challenge of grade 1 names a script, and grade 2 is emptied so the Empty
            // element can be checked.
            d["challenges"]["grade"]["1"][4]["scriptName"] = "None01Script";
            d["challenges"]["grade"]["2"] = new JsonArray();
        });
        Engine.ScenesInBuild.AddRange(new[] { "ChallengesScene", "ChallengeScene" });
        // The device type variable is set to Handheld so the computer-only rule applies. The
        // finally block clears it again for later tests.
        Environment.SetEnvironmentVariable("UNITY_DEVICE_TYPE", "Handheld");
        try
        {
            ChallengesListScript list = null;
            Engine.Build(() =>
            {
                var prefab = Engine.Prefab("Challenge", typeof(LeanButton), typeof(ChallengeButton));
                Label("Text", Ui("Title", Ui<Image>("Cap", prefab.transform).transform).transform);
                list = Ui<ChallengesListScript>("List");
                list.challengePrefab = prefab;
                list.emptyElement = Ui("Empty", null, false);
                list.contentHolder = Ui("Content").transform;
                list.gradesContainer = Ui("Grades").transform;
                for (var g = 1; g <= 3; g++)
                {
                    var grade = Ui<GradeBtn>("grade_" + g, list.gradesContainer);
                    grade.grade = g;
                    grade.gameObject.AddComponent<LeanToggle>();
                    // Grade buttons call UpdateActiveGrade on their GradeBtn and RefreshChallenges
                    // on the list, with no argument.
                    Button("Button", grade.transform, grade, "UpdateActiveGrade").OnClick.AddPersistentListener(list, "RefreshChallenges");
                }
            });
            Transform[] Buttons() => list.contentHolder.Cast<Transform>().ToArray();
            void Click(int i) => Pointer.Click(Buttons()[i].gameObject);
            bool On(int g) => list.gradesContainer.Find("grade_" + g).GetComponent<LeanToggle>().On;
            void Grade(int g)
            {
                Pointer.Click(GameObject.Find($"Grades/grade_{g}/Button"));
                World.Settle();
            }
            World.Settle();
            // Waits up to 5 for four buttons to get a cap sprite.
            Assert.True(Engine.RunUntil(() => Buttons().Count(b => b.Find("Cap").GetComponent<Image>().sprite) == 4, 5));
            // Button titles follow the order of grade 1 in the data.
            Assert.Equal(world.Data["challenges"]["grade"]["1"].AsArray().Select(c => (string)c["name"]), Buttons().Select(b => Text(b.Find("Cap/Title/Text"))));
            Assert.Equal((true, false, false, false), (On(1), On(2), list.gradesContainer.Find("grade_3").gameObject.activeSelf, list.emptyElement.activeSelf));

            Click(5);
            Assert.Contains("veuillez mettre à jour", World.Notice);
            Click(1);
            // With a handheld device, the challenge at index 1 only shows a notice and has its cap
            // at 0.75 alpha.
            Assert.Equal(("Ce défi est disponible uniquement sur ordinateur.", 0.75f), (World.Notice, Cap(Buttons()[1]).a));
            Click(4);
            Assert.Contains("veuillez mettre à jour", World.Notice);
            // None of the three refused clicks left ChallengesScene.
            Assert.Equal("ChallengesScene", World.Scene);

            Grade(2);
            // Grade 2 has no challenges, so the list is empty, Empty shows and the active-grade
            // pref becomes 2.
            Assert.Equal((0, true, false, true, 2), (Buttons().Length, list.emptyElement.activeSelf, On(1), On(2),
                PlayerPrefs.GetInt("lormelin_pxjr_prof_global_activeGrade")));
            Grade(1);
            Assert.Equal((6, false), (Buttons().Length, list.emptyElement.activeSelf));

            // The first challenge opens ChallengeScene within 1 and becomes the current challenge,
            // with id c1.
            Click(0);
            Assert.True(Engine.RunUntil(() => World.Scene == "ChallengeScene", 1));
            Assert.Equal("c1", GameManager.Instance.CurrentChallengeData.ChallengeId);
        }
        finally { Environment.SetEnvironmentVariable("UNITY_DEVICE_TYPE", null); }
    }

    [Fact]
    public void GameWithoutChallengeDataGoesBack()
    {
        using var world = new World("ChallengesScene");
        // The ChallengeInit is added only when ChallengeScene loads, with no challenge data set,
        // and it must send the game back to ChallengesScene within two frames.
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "ChallengeScene") Ui<ChallengeInit>("Challenge"); };
        GameManager.Instance.LoadScene("ChallengeScene");
        Engine.Frame();
        Assert.Equal("ChallengeScene", World.Scene);
        Engine.Frames(2);
        Assert.Equal("ChallengesScene", World.Scene);
    }

    [Fact]
    public void Click01PairsScoreUntilTheTimerEnds()
    {
        using var world = new World("ChallengeScene");
        var square = Engine.Prefab("Square", typeof(LeanButton), typeof(SquareScript));
        Ui<Image>("Cap", square.transform);
        Ui<Image>("Active", square.transform);
        // Two hearts are configured but the heart flag is false, and this game ends on its timer.
        var init = Game("ChallengeClick01Script", false, square, hearts: 2);
        Assert.Equal(("Défi", "Joue !", "Score : 0", true, true), (init.challengeName.text, init.challengeDesc.text, Score,
            init.challengeDescModal.GetComponent<LeanWindow>().On, init.startButton.GetComponent<LeanButton>().interactable));
        Assert.NotNull(init.GetComponent<Challenges.Managers.ChallengeClick01Script>());

        var squares = Play(init).Cast<Transform>().Select(t => t.GetComponent<SquareScript>()).ToArray();
        Assert.False(init.challengeDescModal.GetComponent<LeanWindow>().On);
        // Starting closes the description and spawns eight squares, each coloured by its code.
        Assert.Equal(8, squares.Length);
        Assert.All(squares, s => Assert.Equal(ChallengeUtility.Colors[s.code], Cap(s)));
        float Active(SquareScript s) => s.transform.Find("Active").GetComponent<Image>().color.a;
        // a is the first square whose code appears more than once. b is the last square with that
        // code, so it is a different square.
        var a = squares.First(s => squares.Count(o => o.code == s.code) > 1);
        var b = squares.Last(s => s.code == a.code);
        Pointer.Click(a.gameObject);
        Assert.Equal(1f, Active(a));
        // A second click on the same square deselects it without scoring. Selecting a and then b
        // scores the pair and resets both squares.
        Pointer.Click(a.gameObject);
        Assert.Equal((0f, "Score : 0"), (Active(a), Score));
        Pointer.Click(a.gameObject);
        Pointer.Click(b.gameObject);
        Assert.Equal("Score : 1", Score);
        Assert.All(new[] { a, b }, s => Assert.Equal((0f, ChallengeUtility.Colors[s.code]), (Active(s), Cap(s))));

        // Still running after 39 and over within the next 1.5, after which the squares no longer
        // respond.
        Engine.RunFor(39);
        Assert.False(Over(init));
        AssertOver(init, 1.5f);
        Assert.False(a.GetComponent<LeanButton>().interactable);
    }

    [Fact]
    public void Hover01ScoresUnderTheMouseAndEachMissCostsAHeart()
    {
        using var world = new World("ChallengeScene");
        var init = Game("ChallengeHover01Script", true, Balloon(typeof(RectTransform), typeof(BoxCollider2D)), hearts: 2);
        Engine.RunFor(0.5f);
        var hearts = init.heartsHolder.transform;
        Assert.Equal(2, hearts.childCount);
        // The pointer is parked far away before start so no balloon is hovered when the balloons
        // spawn.
        Engine.MousePosition = new Vector3(5000, 5000);
        var first = Play(init).GetChild(0);
        Engine.MousePosition = first.position;
        Engine.Frames(2);
        // Hovering the first balloon for two frames destroys it and scores 1. Unity's overloaded
        // equality makes the destroyed Transform compare equal to null.
        Assert.True(first == null && Score == "Score : 1");

        Engine.MousePosition = new Vector3(5000, 5000);
        var heart = hearts.GetChild(1);
        // With the pointer away, the second heart must reach its hide state within 20, be gone
        // within 1 more, and the game must end within 10.
        Assert.True(Engine.RunUntil(() => In(heart, "HeartHideAnimation"), 20));
        Assert.False(Over(init));
        Assert.True(Engine.RunUntil(() => heart == null, 1));
        AssertOver(init, 10);
    }

    [Fact]
    public void Letters01PopsTypedLettersAndTheGroundCostsAHeart()
    {
        using var world = new World("ChallengeScene");
        GameObject exclamation = null;
        var init = Game("ChallengeLetters01Script", true, Balloon(typeof(Image)), c => { Ground(c); exclamation = Ui("Exclamation", c, false); });
        var balloon = Play(init).GetChild(0);
        // Typing the balloon's text in lower case pops it: it turns green, scores 1 and is
        // destroyed within 0.5.
        Engine.TypeText(Text(balloon.Find("Text")).ToLower());
        Engine.Frame();
        Assert.Equal((Color.green, "Score : 1"), (balloon.GetComponent<Image>().color, Score));
        Assert.True(Engine.RunUntil(() => balloon == null, 0.5f));

        // A key that matches no balloon shows the Exclamation for just over a second.
        Engine.TypeText("1");
        Engine.Frame();
        Assert.True(exclamation.activeSelf);
        Engine.RunFor(1.1f);
        Assert.False(exclamation.activeSelf);
        AssertOver(init, 30);
    }

    [Fact]
    public void Numbers01MovesTheMonkeyUnderTheTypedFruit()
    {
        using var world = new World("ChallengeScene");
        Transform monkey = null;
        var init = Game("ChallengeNumbers01Script", true, Balloon(typeof(Image)), c =>
        {
            Ground(c);
            monkey = Ui("Monkey", c).transform;
            // The basket hangs 70 to the right of the monkey. The fruit's own x minus 70 therefore
            // puts the basket under the fruit.
            monkey.localPosition = new Vector3(0, -200);
            var basket = Ui<BoxCollider2D>("Basket", monkey);
            basket.size = new Vector2(100, 20);
            basket.transform.localPosition = new Vector3(70, 0);
            Ui("Exclamation", monkey, false);
        });
        var fruit = Play(init).GetChild(0);
        Assert.NotNull(fruit.GetComponent<Image>().sprite);
        var number = int.Parse(Text(fruit.Find("Text")));
        // The wrong digit on the top row raises the exclamation. For a fruit numbered 9, (9 + 1) %
        // 10 presses Alpha0.
        Engine.PressKey(KeyCode.Alpha0 + (number + 1) % 10);
        Engine.Frame();
        Assert.True(monkey.Find("Exclamation").gameObject.activeSelf);
        var x = fruit.position.x;
        // The right digit on the keypad sends the monkey under the fruit. The score must reach 1
        // within 15, and the monkey's x must be within 0.2 of the fruit's x minus 70.
        Engine.PressKey(KeyCode.Keypad0 + number);
        Assert.True(Engine.RunUntil(() => Score == "Score : 1", 15));
        Assert.InRange(monkey.position.x, x - 70.2f, x - 69.8f);
        AssertOver(init, 30);
    }

    [Fact]
    public void Words01FillsTheActiveWordAndScoresItsLength()
    {
        using var world = new World("ChallengeScene");
        var prefab = Engine.Prefab("Word", typeof(TextMeshProUGUI), typeof(Animator), typeof(WordScript));
        Label("WordInside", prefab.transform);
        prefab.GetComponent<Animator>().AddState("WordAnimation", 0.5f);
        // The hide state is added with the parameter WordState and value 2, and Words01 waits for
        // that state after a word is finished.
        prefab.GetComponent<Animator>().AddState("WordHideAnimation", 0.5f, "WordState", 2);
        var init = Game("ChallengeWords01Script", false, prefab);
        var holder = Play(init);
        Assert.Equal(4, holder.childCount);
        var word = holder.GetChild(0);
        var text = Text(word);
        // A key that fits no word logs the BadSFX not-found message.
        Engine.TypeText("9");
        Engine.Frame();
        Assert.Contains("Sound not found: BadSFX", Engine.Logs);
        foreach (var letter in text)
        {
            Engine.TypeText(letter.ToString());
            Engine.Frame();
        }
        // Typing every letter of the first word fills its WordInside and adds its length to the
        // score, e.g. a 5-letter word gives Score : 5.
        Assert.Equal((text, "Score : " + text.Length), (Text(word.Find("WordInside")), Score));
        Engine.Frame();
        Assert.True(In(word, "WordHideAnimation"));
        Assert.True(Engine.RunUntil(() => word == null, 1));
        // Half a second after the word is destroyed a new word takes its place, keeping four
        // words.
        Engine.RunFor(0.5f);
        Assert.Equal(4, holder.childCount);
        Assert.NotEqual(text, Text(holder.GetChild(0)));
        AssertOver(init, 20);
    }

    [Fact]
    public void DownloadButtonsOpenTheirFiles()
    {
        using var world = new World("ChallengeDownloadScene");
        var init = Scene<ChallengeInit2>("ChallengeTextImage02Script", (d, canvas) =>
            d.downloadButtons = new[] { Capped("A", canvas), Capped("B", canvas), Capped("C", canvas) });
        // The first two buttons open their files' download addresses in order. The third only
        // shows a notice that the file does not exist.
        foreach (var button in init.downloadButtons) Pointer.Click(button);
        Assert.Equal(new[] { "arrière_plan.png", "arrière_plan2.png" }.Select(f => "https://studio.example/media/download.php?file=challenges/" + f), Engine.OpenedUrls);
        Assert.Equal("Le fichier demandé n'existe pas", World.Notice);
    }

    /// <summary>
    /// Scene for ChallengeInit3 whose two buttons are Play, at index 0, and Next, at index 1.
    /// </summary>
    static ChallengeInit3 Video() => Scene<ChallengeInit3>("ChallengeVideo01Script", (d, canvas) =>
        d.downloadButtons = new[] { Capped("Play", canvas), Capped("Next", canvas) });

    [Fact]
    public void VideoPlayOpensTheVideoSceneWithItsUrlOrNotifies()
    {
        using (new World("ChallengeVideoScene"))
        {
            Pointer.Click(Video().downloadButtons[0]);
            Assert.True(Engine.RunUntil(() => World.Scene == "VideoScene", 5));
            // Play loads VideoScene and saves the video address and a loadQuiz of 0. The default
            // of 1 passed to GetInt shows the value was written.
            Assert.Equal(("https://videos.example/challenge150_sd.mp4", 0),
                (PlayerPrefs.GetString("lormelin_pxjr_prof_global_videoURL"), PlayerPrefs.GetInt("lormelin_pxjr_prof_global_loadQuiz", 1)));
        }
        // A second World where the challenge's video address is empty.
        using var world = new World("ChallengeVideoScene", d => d["mediaUrl"]["video"]["150"] = "");
        var init = Video();
        Pointer.Click(init.downloadButtons[1]);
        // Next shows a notice that clears within 4. Play then shows the same notice instead of
        // loading the video scene.
        Assert.Equal("La video demandé n'existe pas", World.Notice);
        Engine.RunFor(4);
        Assert.Null(World.Notice);
        Pointer.Click(init.downloadButtons[0]);
        Assert.True(Engine.RunUntil(() => World.Notice == "La video demandé n'existe pas", 5));
    }
}
