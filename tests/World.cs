// Shared helper of the job tests: starts the server stand-in in-process with the test's data, resets the engine,
// builds the persistent objects as the start does, and stores a session unless the test wants none.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public sealed class World : IDisposable
{
    private readonly WebApplication _server;
    public readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));

    public World(string scene = "MainMenuScene", Action<JsonNode> data = null, bool loggedIn = true)
    {
        data?.Invoke(Data);
        _server = Server.Api.StartJson("http://127.0.0.1:0", Data.ToJsonString());
        Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", _server.Urls.First());
        Engine.Reset(scene);
        Engine.Build(Start.Persistent);
        if (!loggedIn) return;
        var user = Data["users"][0];
        PlayerPrefs.SetString(GameUtility.PlayerPrefKeyGlobal + "token", (string)user["token"]);
        PlayerPrefs.SetString(GameUtility.PlayerPrefKeyGlobal + "grade", (string)user["grade"]);
        PlayerPrefs.SetString(GameUtility.PlayerPrefKeyGlobal + "name", (string)user["name"]);
    }

    public static string Scene => SceneManager.GetActiveScene().name;

    public static Transform Canvas => GameObject.Find("Settings_Help/Canvas").transform;

    // The text of the notification on screen, or null while none shows.
    public static string Notice
    {
        get
        {
            var notification = Canvas.Find("Notification");
            return notification.gameObject.activeSelf ? notification.Find("Text").GetComponent<TextMeshProUGUI>().text : null;
        }
    }

    public static bool Loading => Canvas.Find("Loading_lormelin").gameObject.activeSelf;

    // Runs frames until the loading overlay has gone (or the time is up).
    public static void Settle(float seconds = 10)
    {
        Engine.Frame();
        Engine.RunUntil(() => !Loading, seconds);
        Engine.Frame();
    }

    public void Dispose() => System.Threading.Tasks.Task.Run(() => _server.StopAsync()).Wait();
}
