/*
 * Keeps one persistent game object across scenes. It owns the API component, records scene history
 * for back navigation, maps competition page keys to scenes and stores three on/off settings in
 * PlayerPrefs as 0 or 1. Scenes loaded through LoadScene are pushed onto the history.
 * PreviousScene pops from it, LoadLogin and LoadHome clear it, and ReloadScene leaves it as it is.
 */
using System.Collections.Generic;
using System.Linq;
using Bot;
using Challenges.Scripts;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mission = Bot.Mission;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; later copies destroy themselves, so every scene shares one instance.
    /// </summary>
    public static GameManager Instance { get; private set; }
    public ChallengeBase CurrentChallengeData;

    [HideInInspector] public Mission currentMissionData;
    [HideInInspector] public int currentMissionLevelIndex;
    [HideInInspector] public int currentMissionTotalTime;
    [HideInInspector] public LormelinApi lormelinApi;
    
    private List<string> _sceneHistory;
    public string deviceType = "Unknown";

    private readonly string[] _settings = {"sound", "turbo", "phantom"};

    void Awake()
    {
        // Every Awake builds a history, even one that is then destroyed; only the surviving
        // instance's list is ever used.
        _sceneHistory = new List<string>() { SceneManager.GetActiveScene().name };
        if (Instance == null)
        {
            Instance = this;
            // Added to the same object kept alive across loads, so the API component persists with
            // it.
            lormelinApi = gameObject.AddComponent<LormelinApi>();
            DontDestroyOnLoad(gameObject);
        }
        else Destroy(gameObject);
    }

    public static void ReloadScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void LoadScene(string newScene)
    {
        _sceneHistory.Add(newScene);
        SceneManager.LoadScene(newScene);
    }
    
    public void LoadLogin()
    {
        _sceneHistory.Clear();
        Instance.LoadScene("LoginScene");
    }
    
    public void LoadHome()
    {
        _sceneHistory.Clear();
        Instance.LoadScene("MainMenuScene");
    }

    /// <summary>
    /// With history [Menu, Select, Upload] and count 1, Upload is removed and Select is loaded. If
    /// the history holds count entries or fewer, it goes home; from the login or main menu it asks
    /// to quit instead.
    /// </summary>
    public void PreviousScene(int count = 1)
    {
        if (count < 1) count = 1;
        if (SceneManager.GetActiveScene().name is "LoginScene" or "MainMenuScene")
        {
            XtraMenuScript.ConfirmQuitTheGame();
        }
        else if (_sceneHistory.Count > count)
        {
            _sceneHistory.RemoveRange(_sceneHistory.Count - count, count);
            SceneManager.LoadScene(_sceneHistory.Last());
        }
        else LoadHome();
    }

    public void LoadSceneCompetition(string sceneName = "")
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            // An empty key reuses the last saved one; any unknown key loads CompetitionScene.
            sceneName = PlayerPrefs.GetString("lormelin_pxjr_prof_global_competition");
        }
        else PlayerPrefs.SetString("lormelin_pxjr_prof_global_competition", sceneName);
        switch (sceneName)
        {
            case "select" : Instance.LoadScene("CompetitionSelectScene");
                break;
            case "formation": Instance.LoadScene("CompetitionFormationScene");
                break;
            case "preparation": Instance.LoadScene("CompetitionPreparationScene");
                break;
            case "upload": Instance.LoadScene("CompetitionUploadScene");
                break;
            case "results": Instance.LoadScene("CompetitionResultsScene");
                break;
            default: Instance.LoadScene("CompetitionScene");
                break;
        }
    }
    
    public bool GetSetting(string setting)
    {
        // Defaults for when nothing is stored: sound on, turbo and phantom off.
        Dictionary<string, int> settings = new()
        {
            {"sound", 1},
            {"turbo", 0},
            {"phantom", 0}
        };
        // Only the three names in _settings are read or written; any other name is logged, and
        // reading one returns false.
        if (_settings.Contains(setting))
        {
            var value = PlayerPrefs.GetInt("lormelin_pxjr_prof_settings_" + setting, settings[setting]);
            return value == 1;
        }
        Debug.Log("Trying to get unregistered setting (" + setting + ")");
        return false;
    }

    public void SetSetting(string setting, bool value)
    {
        if (_settings.Contains(setting))
        {
            var settingValue = value ? 1 : 0;
            PlayerPrefs.SetInt("lormelin_pxjr_prof_settings_" + setting, settingValue);
        }
        else
        {
            Debug.Log("Trying to set unregistered setting (" + setting + ")");
        }
    }
    
    public void SetDeviceType(string type)
    {
        deviceType = type;
    }
    
}
