/*
 * Keeps one persistent instance that compares a newer version string against the app's own. It
 * shows a mandatory update window when the major number rises and a recommended one otherwise, and
 * it can postpone a given version for three days. UpdateApp opens the download page for the
 * running platform. A Ctrl+Alt+Shift+V chord opens a window showing the current version.
 */
using UnityEngine;
using System;
using System.Globalization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Lean.Gui;

public class UpdateManager : MonoBehaviour
{
    public GameObject currentVersionModal;
    public GameObject updateRecommendedModal;
    public GameObject updateMandatoryModal;

    private Version _newVersion;

    public static UpdateManager Instance { get; private set; }

    private const string UrlAndroid = "https://play.google.com/store/apps/details?id=YOUR_ANDROID_APP_ID";
    private const string UrlWindows = "https://downloads.example/download/PxJrProf.exe";
    private const string UrlIOS = "https://apps.apple.com/us/app/pxjr/idYOUR_APP_STORE_ID";
    private const string UrlMac = "https://downloads.example/download/PxJr.dmg";
    private const string UrlLinux = "https://downloads.example/download/PxJr.AppImage";
    private const string UrlWeb = "https://downloads.example/PxJr";
    private const string UrlDefault = "https://pixel-junior.example/prof";

    void Awake()
    {
        // The first instance survives scene loads and any later copy destroys itself, so Instance
        // always points at the first.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    private void Update()
    {
        // All three left modifiers must be held while V goes down in this frame.
        if (!Input.GetKey(KeyCode.LeftControl) ||
            !Input.GetKey(KeyCode.LeftAlt) ||
            !Input.GetKey(KeyCode.LeftShift) ||
            !Input.GetKeyDown(KeyCode.V)) return;
        // Show the current version modal
        currentVersionModal.GetComponent<LeanWindow>().TurnOn();
    }


    public void CompareVersions(string newVersion)
    {
        if (string.IsNullOrEmpty(newVersion))
        {
            Debug.LogError("New version string is null or empty.");
            return;
        }

        // System.Version accepts two to four dot-separated numbers, such as 2.1 or 2.1.0; other
        // formats throw here.
        _newVersion = new Version(newVersion);
        string ignoredVersion = PlayerPrefs.GetString("ignoredVersion");
        Version version = new Version(Application.version);

        // Show the current version modal
        currentVersionModal.transform.Find("Panel").Find("Text").GetComponent<Text>().text = "Version actuelle: " + version;

        // A version the user postponed is skipped until its stored date has passed.
        if (_newVersion.ToString() == ignoredVersion)
        {
            var ignoredDate = DateTime.Parse(PlayerPrefs.GetString("ignoredDate"));
            if (DateTime.Now < ignoredDate)
            {
                return;
            }
        }

            // Equal or older versions show nothing; for app 2.3.0, version 3.0.0 is mandatory and
            // 2.4.0 is recommended.
            if (_newVersion.CompareTo(version) <= 0)
            {
                return;
            }
            if (_newVersion.Major > version.Major)
            {
                updateMandatoryModal.GetComponent<LeanWindow>().TurnOn();
            }
            else
            {
                updateRecommendedModal.GetComponent<LeanWindow>().TurnOn();
            }
    }

    /// <summary>
    /// Windows desktop and the WSA players share one link; unlisted platforms, the editor included,
    /// get the default page.
    /// </summary>
    public static void UpdateApp()
    {
        // Redirect to the APK or store
        switch (Application.platform)
        {
            // Android
            case RuntimePlatform.Android:
                Application.OpenURL(UrlAndroid);
                break;
            // Windows
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WSAPlayerX86:
            case RuntimePlatform.WSAPlayerX64:
            case RuntimePlatform.WSAPlayerARM:
                Application.OpenURL(UrlWindows);
                break;
            // iOS
            case RuntimePlatform.IPhonePlayer:
                Application.OpenURL(UrlIOS);
                break;
            // Mac
            case RuntimePlatform.OSXPlayer:
                Application.OpenURL(UrlMac);
                break;
            // Linux
            case RuntimePlatform.LinuxPlayer:
                Application.OpenURL(UrlLinux);
                break;
            // Web
            case RuntimePlatform.WebGLPlayer:
                Application.OpenURL(UrlWeb);
                break;
            default:
                Application.OpenURL(UrlDefault);
                break;
        }
    }

    public void IgnoreUpdate()
    {
        // on update l clé ignoredVersion avec la valeur de newVersion et on update l'heure ignoredDate avec l'heure actuelle + 3 jours
        if (_newVersion == null) return;
        PlayerPrefs.SetString("ignoredVersion", _newVersion.ToString());
        PlayerPrefs.SetString("ignoredDate", DateTime.Now.AddDays(3.0).ToString(CultureInfo.CurrentCulture));
    }
}
