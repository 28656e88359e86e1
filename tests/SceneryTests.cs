/*
 * Tests four behaviours through the in-process engine: a cloud generator whose clouds drift right,
 * a loading spinner that turns in fixed steps, quiz data written to and read back from a JSON
 * file, and boolean settings with device detection. Each test starts from Reset, fixes the
 * simulated time step where timing matters, builds its objects inside Build, then advances frames
 * or simulated seconds before asserting. Private fields are filled through reflection, and a
 * static list records every cloud as it spawns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Quizzes.Scripts.ScriptableObjects;
using Quizzes.Scripts.Utilities;
using UnityEngine;
using static UnityEngine.Engine;
using Xunit;

public class SceneryTests
{
    /// <summary>
    /// Marker put on the cloud prefab: each instance appends its transform on Awake, so the test
    /// can count spawns and follow one cloud. The list is static and outlives a test, hence the
    /// Clear before building.
    /// </summary>
    private class Seen : MonoBehaviour
    {
        public static readonly List<Transform> All = new();
        void Awake() => All.Add(transform);
    }

    /// <summary>
    /// Writes a private instance field by name. A wrong name makes GetField return null and the
    /// call throw, so a renamed field fails the test.
    /// </summary>
    private static void Set(object o, string field, object value) =>
        o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);

    [Fact]
    public void CloudsSpawnFloatRightAndGoPastTheEdge()
    {
        Reset();
        Seen.All.Clear();
        TimeStep = 0.1f;
        Build(() =>
        {
            var generator = Start.Ui<CloudGeneratorScript>("Clouds");
            Set(generator, "clouds", new[] { Prefab("Cloud", typeof(CloudScript), typeof(Seen)) });
            Set(generator, "xStartEnd", 10f);
        });
        Frame();
        // Two clouds exist after the first frame. With 0.1 s frames the third appears between
        // frame 19 and frame 21, about two seconds in.
        Assert.Equal(2, Seen.All.Count);
        Frames(18);
        Assert.Equal(2, Seen.All.Count);
        Frames(2);
        Assert.Equal(3, Seen.All.Count);
        var cloud = Seen.All[2];
        Frame();
        // The test takes a new cloud to start at x = -10, so x + 10 is its first frame's travel:
        // 0.025 to 0.1 units per 0.1 s frame, which is 0.25 to 1 unit per second. The next frame
        // must add the same distance.
        float x = cloud.position.x, step = x + 10;
        Assert.InRange(step, 0.025f, 0.1f);
        Frame();
        Assert.Equal(x + step, cloud.position.x, 3);
        Frames(47);
        Assert.Equal(3, Seen.All.Count);
        RunFor(20);
        Assert.True(Seen.All.Count >= 4);
        RunFor(80);
        // At the slowest speed the 20 units from -10 to 10 take 80 s, so after about 105 s both
        // clouds are gone. Unity's == reports destroyed objects as null.
        Assert.True(cloud == null && Seen.All[0] == null);
    }

    [Fact]
    public void SpinnerTurnsOneStepPerTimeStep()
    {
        Reset();
        TimeStep = 0.25f;
        LoadingRotation spinner = null;
        Build(() =>
        {
            spinner = Start.Ui<LoadingRotation>("Spinner");
            spinner.loadingImage = Start.Ui<RectTransform>("Image", spinner.transform);
            spinner.timeStep = 0.5f;
            spinner.oneStepAngle = 30;
        });
        // With 0.25 s frames and a 30 degree step every 0.5 s, six frames leave the image at 60
        // degrees and a seventh at 90.
        Frames(6);
        Assert.Equal(60, spinner.loadingImage.localEulerAngles.z, 2);
        Frame();
        Assert.Equal(90, spinner.loadingImage.localEulerAngles.z, 2);
    }

    [Fact]
    public void QuizDataFilesRoundTripAndFailSoftly()
    {
        Reset();
        var path = Path.GetTempFileName();
        try
        {
            var quiz = new Data { questions = new[] { new Question { info = "2+2 ?", answers = new[] { new Answer { info = "4", isCorrect = true } } } } };
            Data.Write(quiz, path);
            var read = Data.Fetch(out var ok, path);
            Assert.True(ok);
            Assert.Equal(JsonUtility.ToJson(quiz), JsonUtility.ToJson(read));

            // Malformed JSON, and below a missing file, both yield an empty question array and ok
            // false instead of throwing.
            File.WriteAllText(path, "{ broken");
            Assert.Empty(Data.Fetch(out ok, path).questions);
            Assert.False(ok);
            Assert.Contains(Logs, l => l.StartsWith("Failed to fetch data from '" + path));

            File.Delete(path);
            Assert.Empty(Data.Fetch(out ok, path).questions);
            Assert.False(ok);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void SettingsAndDevice()
    {
        Reset();
        Build(() => Start.Ui<GameManager>("GameManager"));
        var game = GameManager.Instance;
        (bool, bool, bool) Settings() => (game.GetSetting("sound"), game.GetSetting("turbo"), game.GetSetting("phantom"));
        Assert.Equal((true, false, false), Settings());
        game.SetSetting("sound", false);
        game.SetSetting("phantom", true);
        Assert.Equal((false, false, true), Settings());
        // An unregistered key logs on set and on get, and reads back false.
        game.SetSetting("volume", true);
        Assert.False(game.GetSetting("volume"));
        Assert.Contains("Trying to set unregistered setting (volume)", Logs);
        Assert.Contains("Trying to get unregistered setting (volume)", Logs);

        (bool, bool) Device() => (GameUtility.IsPhone(), GameUtility.IsWindows());
        Assert.Equal((false, false), Device());
        try
        {
            // A Handheld device type or a WebGL platform each count as a phone.
            // SetDeviceType("PC") then gives Windows and no phone even with WebGL still set.
            Environment.SetEnvironmentVariable("UNITY_DEVICE_TYPE", "Handheld");
            Assert.Equal((true, false), Device());
            Environment.SetEnvironmentVariable("UNITY_DEVICE_TYPE", null);
            Environment.SetEnvironmentVariable("UNITY_PLATFORM", "WebGLPlayer");
            Assert.Equal((true, false), Device());
            game.SetDeviceType("PC");
            Assert.Equal((false, true), Device());
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_DEVICE_TYPE", null);
            Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
        }
    }
}
