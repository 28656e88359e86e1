/*
 * Shared static helpers: PlayerPrefs key prefixes, fixed grade, colour and type lists, a key/value
 * store that lasts the whole run, platform checks, scene lookup and sprite loading. Sprites come
 * from bundled Resources first, then a base64 copy cached in PlayerPrefs for seven days, then a
 * download that refills the cache. LoadImagesAsync fills that cache ahead of time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameUtility
{

    /// <summary>
    /// Every PlayerPrefs key in these files starts with one of these prefixes. The image cache
    /// below spells the global prefix out as a literal string, so the two must change together.
    /// </summary>
    public const string PlayerPrefKeyGlobal = "lormelin_pxjr_prof_global_";
    public const string PlayerPrefKeySettings = "lormelin_pxjr_prof_settings_";
    public const string PlayerPrefKeyQuiz = "lormelin_pxjr_prof_quiz_";

    public static readonly string[] BotJrGrades = { "9550393", "1", "2" };
    public static readonly string[] BotGrades = { "3", "4", "5", "6" };

    public static readonly List<Color> LevelsColors = new List<Color>()
        {
            new (0.8f, 0f, 1f, 1f),
            new (0.5f, 1f, 0.5f, 1f),
            new (1f, 0.7f, 0f, 1f),
            new (0f, 0.75f, 1f, 1f),
            new (1f, 0f, 0f, 1f),
            new (1f, 0.5f, 0f, 1f),
            new (0.5f, 1f, 0.5f, 1f),
            new (1f, 0.5f, 0.4f, 1f),
            new (0.4f, 0.5f, 1f, 1f),
            new (1f, 0f, 0.5f, 1f),
            new (0f, 0.75f, 1f, 1f),
            new (0f, 0.75f, 1f, 1f),
            new (0f, 0.75f, 1f, 1f)
        };

    public static readonly List<string> ActivityTypes = new List<string>()
        {
            "discover",
            "guided",
            "production",
            "evaluation"
        };

    public static readonly List<string> MissionTypes = new List<string>()
        {
            "discover",
            "guided",
            "production1",
            "production2",
            "production3"
        };

    public static class TempStorage
    {
        private static readonly Dictionary<string, object> data = new();

        public static void Set(string key, object value) => data[key] = value;

        /// <summary>
        /// Missing keys give default(T). A stored value of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public static T Get<T>(string key)
        {
            if (data.TryGetValue(key, out object value))
                return (T)value;
            return default;
        }
    }

    /// <summary>
    /// WebGL counts as a phone whenever GameManager reports a device type other than "PC", so
    /// GameManager.Instance must exist before the call.
    /// </summary>
    public static bool IsPhone()
    {
        if (SystemInfo.deviceType == DeviceType.Handheld)
            return true;

        if (Application.platform == RuntimePlatform.WebGLPlayer && GameManager.Instance.deviceType != "PC")
            return true;

        return false;
    }

    public static bool IsWindows()
    {
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.WSAPlayerX86 ||
            Application.platform == RuntimePlatform.WSAPlayerX64 ||
            Application.platform == RuntimePlatform.WSAPlayerARM)
            return true;

        if (Application.platform == RuntimePlatform.WebGLPlayer && GameManager.Instance.deviceType == "PC")
            return true;

        return false;
    }

    /// <summary>
    /// Stops at the first hit: Resources, then the unexpired cache, then a download. Every miss or
    /// failure ends on defaultImage from Resources if it is given and found, else on
    /// "logo_pixel_junior". A missing target returns before any lookup.
    /// </summary>
    public static async Task LoadImageAsync(string resourcePath, string image, Image imageObject, string defaultImage = "")
    {
        if (!imageObject)
            return;

        Sprite toLoad;

        if (string.IsNullOrEmpty(image))
        {
            toLoad = !string.IsNullOrEmpty(defaultImage) ? Resources.Load<Sprite>(defaultImage) : null;
            imageObject.sprite = toLoad ? toLoad : Resources.Load<Sprite>("logo_pixel_junior");
            return;
        }

        // Drops only the last extension, so "a.v2.png" is looked up as resourcePath + "a.v2". The
        // full name is still the key for the cache and the download.
        string imageTrim = image[..image.LastIndexOf('.')]; // remove extension
        toLoad = Resources.Load<Sprite>(resourcePath + imageTrim);
        if (toLoad)
        {
            imageObject.sprite = toLoad;
            return;
        }

        string savedImage = LoadImageLocally(image);
        if (!string.IsNullOrEmpty(savedImage))
        {
            imageObject.sprite = LoadSpriteFromBase64(savedImage);
            return;
        }

        try
        {
            string response = await LormelinApi.GetExternalDataAsync("https://api.media.example/media/" + image);
            if (string.IsNullOrEmpty(response))
            {
                toLoad = !string.IsNullOrEmpty(defaultImage) ? Resources.Load<Sprite>(defaultImage) : null;
                imageObject.sprite = toLoad ? toLoad : Resources.Load<Sprite>("logo_pixel_junior");
            }
            else
            {
                // Caching the base64 text lets the next call skip the download through
                // LoadImageLocally.
                SaveImage(image, response);
                imageObject.sprite = LoadSpriteFromBase64(response);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to load image: " + e.Message);
            toLoad = !string.IsNullOrEmpty(defaultImage) ? Resources.Load<Sprite>(defaultImage) : null;
            imageObject.sprite = toLoad ? toLoad : Resources.Load<Sprite>("logo_pixel_junior");
        }
    }

    /// <summary>
    /// Prefetches into the cache only, in parallel, without touching any UI. Empty names are
    /// skipped, and each download catches its own exception so one failure does not fault
    /// Task.WhenAll.
    /// </summary>
    public static async Task LoadImagesAsync(string resourcePath, string[] images)
    {
        await Task.WhenAll(images.Where(image => !string.IsNullOrEmpty(image)).Select(async image =>
        {
            string imageTrim = image[..image.LastIndexOf('.')];
            Sprite toLoad = Resources.Load<Sprite>(resourcePath + imageTrim);
            if (toLoad || IsImageCached(image))
                return;

            try
            {
                string response = await LormelinApi.GetExternalDataAsync("https://api.media.example/media/" + image);
                if (!string.IsNullOrEmpty(response))
                    SaveImage(image, response);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to load image: " + e.Message);
            }
        }));
    }

    /// <summary>
    /// The expiry is seven days ahead. It is stored under the image key plus "_time", in the
    /// current culture's date format, which the readers parse back.
    /// </summary>
    private static void SaveImage(string image, string response)
    {
        PlayerPrefs.SetString("lormelin_pxjr_prof_global_image_" + image, response);
        string key = "lormelin_pxjr_prof_global_image_" + image + "_time";
        PlayerPrefs.SetString(key, DateTime.Now.AddDays(7).ToString());
    }

    /// <summary>
    /// Serves the cached text only before its expiry. Otherwise it deletes both keys and returns
    /// null, so an entry saved on day 1 is used until day 8.
    /// </summary>
    private static string LoadImageLocally(string image)
    {
        string key = "lormelin_pxjr_prof_global_image_" + image + "_time";
        string dateString = PlayerPrefs.GetString(key);

        if (!string.IsNullOrEmpty(dateString) && DateTime.Now < DateTime.Parse(dateString))
            return PlayerPrefs.GetString("lormelin_pxjr_prof_global_image_" + image);
        else
        {
            PlayerPrefs.DeleteKey("lormelin_pxjr_prof_global_image_" + image);
            PlayerPrefs.DeleteKey("lormelin_pxjr_prof_global_image_" + image + "_time");
        }

        return null;
    }

    /// <summary>
    /// Also requires non-empty image text. Anything failing either test is deleted, so that image
    /// is downloaded again.
    /// </summary>
    private static bool IsImageCached(string image)
    {
        string key = "lormelin_pxjr_prof_global_image_" + image + "_time";
        string dateString = PlayerPrefs.GetString(key);

        if (!string.IsNullOrEmpty(dateString) && DateTime.Now < DateTime.Parse(dateString) &&
            !string.IsNullOrEmpty(PlayerPrefs.GetString("lormelin_pxjr_prof_global_image_" + image)))
            return true;

        PlayerPrefs.DeleteKey("lormelin_pxjr_prof_global_image_" + image);
        PlayerPrefs.DeleteKey("lormelin_pxjr_prof_global_image_" + image + "_time");
        return false;
    }

    /// <summary>
    /// LoadImage resizes the 1x1 placeholder to the decoded image. The sprite covers the whole
    /// texture and has a centred pivot.
    /// </summary>
    private static Sprite LoadSpriteFromBase64(string base64)
    {
        byte[] imageBytes = Convert.FromBase64String(base64);
        Texture2D texture = new Texture2D(1, 1);
        texture.LoadImage(imageBytes);
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Compares file names only: "Assets/Scenes/Home.unity" matches "Home". Scenes missing from the
    /// build settings are never found.
    /// </summary>
    public static bool SceneExists(string sceneName)
    {
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
            if (Path.GetFileNameWithoutExtension(scenePath) == sceneName)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Clears every PlayerPrefs key, including the token, settings and image cache, not only the
    /// prefixed ones.
    /// </summary>
    public static void DeleteAllPlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
    }
}
