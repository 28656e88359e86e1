/*
 * Client of the web API, added to the persistent GameManager. GetData and PostData are coroutines
 * that send the stored token as a bearer header; a rejected token (401) logs out unless the caller
 * handles it itself. GetData hands its callback the parsed answer; on a failure it turns the
 * loading overlay into its error state, or, when showLoading is off, hands the callback an empty
 * object so the caller can cope. PostData hands its callback true on a 2xx answer. The newest app
 * version that a POST answer reports (the token check does) goes to UpdateManager once the login
 * is checked.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class LormelinApi : MonoBehaviour
{
    private const string ApiUrl = "https://api.lanvenor.com/";

    private string _newestVersion;
    private string _comparedVersion;

    private static string Token => PlayerPrefs.GetString(GameUtility.PlayerPrefKeyGlobal + "token");

    public IEnumerator GetData(string endpoint, Action<JSONNode> callback, bool debug = false,
        bool logOutIfUnauthorized = true, bool showLoading = true)
    {
        using var request = Authorized(UnityWebRequest.Get(ApiUrl + endpoint));
        yield return request.SendWebRequest();

        if (Rejected(request, "GET " + endpoint, debug, logOutIfUnauthorized))
            yield break;

        JSONNode data = null;
        if (request.result == UnityWebRequest.Result.Success)
        {
            try
            {
                data = JSON.Parse(request.downloadHandler.text);
            }
            catch (Exception e)
            {
                Debug.LogError("GET " + endpoint + " : réponse illisible (" + e.Message + ")");
            }
        }
        else
            Debug.LogError("GET " + endpoint + " failed: " + request.error);

        if (data != null)
            callback(data);
        else if (showLoading)
            LoadingScript.LoadingError();
        else
            callback(new JSONObject());
    }

    public IEnumerator PostData(string endpoint, Action<bool> callback, bool debug = false,
        bool logOutIfUnauthorized = true, JSONObject data = null)
    {
        using var request = Authorized(UnityWebRequest.Post(ApiUrl + endpoint, (data ?? new JSONObject()).ToString(),
            "application/json"));
        yield return request.SendWebRequest();

        if (Rejected(request, "POST " + endpoint, debug, logOutIfUnauthorized))
            yield break;

        var success = request.result == UnityWebRequest.Result.Success;
        if (success)
        {
            try
            {
                ReadVersion(JSON.Parse(request.downloadHandler.text));
            }
            catch (Exception)
            {
                // An answer without JSON body carries no version.
            }
        }
        else
            Debug.LogError("POST " + endpoint + " failed: " + request.error);

        callback(success);
    }

    public static IEnumerator PostSignUpLogin(Action<JSONNode> callback, JSONObject data)
    {
        using var request = UnityWebRequest.Post(ApiUrl + "login", data.ToString(), "application/json");
        yield return request.SendWebRequest();

        JSONNode answer = null;
        if (request.result is UnityWebRequest.Result.Success or UnityWebRequest.Result.ProtocolError)
        {
            try
            {
                answer = JSON.Parse(request.downloadHandler.text);
            }
            catch (Exception e)
            {
                Debug.LogError("Login : réponse illisible (" + e.Message + ")");
            }
        }
        else
            Debug.LogError("Login failed: " + request.error);

        callback(answer == null || answer.Count == 0 ? new JSONObject { ["token"] = "error" } : answer);
    }

    public static async Task<string> GetExternalDataAsync(string url)
    {
        using var request = UnityWebRequest.Get(url);
        var operation = request.SendWebRequest();
        while (!operation.isDone)
            await Task.Yield();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("GET " + url + " failed: " + request.error);
            return null;
        }

        // The media API answers images as base64 text, which GameUtility keeps and decodes.
        return request.downloadHandler.text;
    }

    public static IEnumerator GetDataLocally(string path, Action<JSONNode> callback)
    {
        var asset = Resources.Load<TextAsset>(path);
        if (asset == null)
        {
            Debug.LogWarning("No local data at Resources/" + path);
            callback(new JSONObject());
            yield break;
        }

        callback(JSON.Parse(asset.text));
    }

    public static void LogOut(string reason)
    {
        Debug.Log("LogOut: " + reason);
        PlayerPrefs.DeleteKey(GameUtility.PlayerPrefKeyGlobal + "token");
        PlayerPrefs.DeleteKey(GameUtility.PlayerPrefKeyGlobal + "grade");
        PlayerPrefs.DeleteKey(GameUtility.PlayerPrefKeyGlobal + "name");
        PlayerPrefs.DeleteKey(GameUtility.PlayerPrefKeyGlobal + "activeGrade");
        PlayerPrefs.DeleteKey(GameUtility.PlayerPrefKeyGlobal + "activeClass");
        PlayerPrefs.Save();

        LoadingScript.StopLoading();
        Notification.Show("Vous avez été déconnecté.", NotificationType.Info);
        GameManager.Instance.LoadLogin();
    }

    public void LoginChecked()
    {
        // Each newly reported version is compared once, not on every scene.
        if (string.IsNullOrEmpty(_newestVersion) || _newestVersion == _comparedVersion || UpdateManager.Instance == null)
            return;

        _comparedVersion = _newestVersion;
        UpdateManager.Instance.CompareVersions(_newestVersion);
    }

    private static UnityWebRequest Authorized(UnityWebRequest request)
    {
        request.SetRequestHeader("Authorization", "Bearer " + Token);
        return request;
    }

    // Logs the answer when asked; a rejected token (401) logs out unless the caller handles it itself.
    private static bool Rejected(UnityWebRequest request, string label, bool debug, bool logOutIfUnauthorized)
    {
        if (debug)
            Debug.Log(label + " (" + request.responseCode + "): " + request.downloadHandler.text);

        if (request.responseCode != 401 || !logOutIfUnauthorized)
            return false;

        LogOut(label + " : jeton refusé");
        return true;
    }

    private void ReadVersion(JSONNode answer)
    {
        var version = answer["version"].Value;
        if (!string.IsNullOrEmpty(version))
            _newestVersion = version;
    }
}
