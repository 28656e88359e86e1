/*
 * Drives the competition-projects upload page: on start it asks the API whether a projects archive
 * is already stored, and shows either the upload panel or the uploaded panel. An upload runs as a
 * chain: Upload locks the button, ShowLoadDialogCoroutine waits for a file pick, OnFilesSelected
 * checks the size and reads the bytes, and StartUploading posts them as a multipart form while
 * driving the progress bar. The _isUploading flag and the button's disabled look are shared by all
 * these steps, and every exit path resets them. Download opens the stored file in the browser, and
 * Delete removes it through the API.
 */
using System.Collections;
using SimpleFileBrowser;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class CompetitionProjectsUploader : MonoBehaviour
{
    /// <summary>
    /// Shown when no file is stored (_fileId is 0); bodyUploaded is shown otherwise, and
    /// HandleFileData and a successful delete switch between the two.
    /// </summary>
    public GameObject bodyUpload;
    public GameObject bodyUploaded;
    public GameObject uploadButton;
    public GameObject downloadButton;
    public GameObject deleteButton;
    public Slider uploadProgressBar;

    private const string URL = "https://api.lanvenor.com/scratch/upload";
    /// <summary>
    /// Blocks a second dialog or upload while one is running; it is cleared when the dialog is
    /// cancelled, when the file is too large and after the request finishes.
    /// </summary>
    private bool _isUploading = false;
    /// <summary>
    /// 0 means no stored file; any other value is the id sent to the delete endpoint.
    /// </summary>
    private int _fileId = 0;
    private string _fileUrl;

    private void Start()
    {
        StartCoroutine(GetFileData());
    
        // The dialog lists only .zip and .rar files; the false argument leaves out the library's
        // "All Files" filter entry.
        FileBrowser.SetFilters(false, new[] { new FileBrowser.Filter("zip ou rar", ".zip", ".rar") });
        FileBrowser.SetDefaultFilter(".zip");
    }

    private IEnumerator GetFileData()
    {
        LoadingScript.Loading("Chargement des projets...");
        // HandleFileData receives the response and stops the loading overlay opened just above.
        yield return GameManager.Instance.lormelinApi.GetData("scratch/file", HandleFileData, false, true, true);
    }

    private void HandleFileData(JSONNode data)
    {
        Debug.Log(data);
        // A missing or zero id both read as 0 here, so the page then offers an upload.
        _fileId = data["id"].AsInt;
        _fileUrl = data["url"].Value ?? "";
        if (_fileId == 0)
        {
            bodyUpload.SetActive(true);
            bodyUploaded.SetActive(false);

            // On platforms other than Windows no upload is offered: the button is hidden and the
            // panel text asks the user to use a computer.
            if (!GameUtility.IsWindows())
            {
                uploadButton.SetActive(false);
                bodyUpload.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = "Pour téléverser vos projets, veuillez utiliser un ordinateur.";
            }
        }
        else
        {
            bodyUploaded.SetActive(true);
            bodyUpload.SetActive(false);
        }
        LoadingScript.StopLoading();
    }

    public void Upload()
    {
        // Repeated clicks during an upload return here, so only one dialog opens at a time.
        if (_isUploading) return;
        // The button is disabled and dimmed to half opacity until one of the later steps restores
        // it.
        uploadButton.GetComponent<Lean.Gui.LeanButton>().interactable = false;
        uploadButton.GetComponent<CanvasGroup>().alpha = 0.5f;

        _isUploading = true;
        StartCoroutine(ShowLoadDialogCoroutine());
    }

    private IEnumerator ShowLoadDialogCoroutine()
    {
        // Single-file pick mode with no multi-select and no initial path or name; the coroutine
        // resumes only after the dialog closes.
        yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, "Choisir un fichier", "Choisir");
        Debug.Log(FileBrowser.Success);
        // On cancel the lock is released here, because OnFilesSelected will not run.
        if (FileBrowser.Success) OnFilesSelected(FileBrowser.Result);
        else
        {
            _isUploading = false;
            uploadButton.GetComponent<Lean.Gui.LeanButton>().interactable = true;
            uploadButton.GetComponent<CanvasGroup>().alpha = 1;
        }
    }
    
    private void OnFilesSelected(string[] filePaths)
    {
        var firstFilePath = filePaths[0];
        // The limit is 60,000,000 bytes. A larger file shows an error and restores the button
        // without reading any bytes.
        if (new System.IO.FileInfo(firstFilePath).Length > 60000000)
        {
            Notification.Show("Le fichier sélectionné dépasse la taille maximale de 60MB.", NotificationType.Error, 750);
            _isUploading = false;
            uploadButton.GetComponent<Lean.Gui.LeanButton>().interactable = true;
            uploadButton.GetComponent<CanvasGroup>().alpha = 1;
            return;
        }
        // The whole file is read into memory and posted in one request.
        var file = FileBrowserHelpers.ReadBytesFromFile(firstFilePath);
        StartCoroutine(StartUploading(file, firstFilePath));
    }
    
    private IEnumerator StartUploading(byte[] file, string filePath)
    {
        uploadProgressBar.gameObject.SetActive(true);

        var form = new WWWForm();
        // Only a name ending in ".rar" (case-sensitive) is sent as RAR; any other name, such as
        // "a.RAR" or "b.zip", goes out as upload.zip with the zip MIME type.
        var ext = System.IO.Path.GetFileName(filePath).EndsWith(".rar") ? ".rar" : ".zip";
        var mimeType = ext == ".rar" ? "application/x-rar-compressed" : "application/zip";
        // The server receives the field "projects" under a fixed name, "upload" plus the
        // extension, so the local file name is not sent.
        form.AddBinaryData("projects", file, "upload" + ext , mimeType);
        var token = PlayerPrefs.GetString("lormelin_pxjr_prof_global_token");

        using (UnityWebRequest www = UnityWebRequest.Post(URL, form))
        {
            www.SetRequestHeader("Authorization", "Bearer " + token);
            // The request is not yielded on directly; the loop below polls it once per frame so
            // the slider follows uploadProgress, from 0 to 1.
            www.SendWebRequest();
            while (!www.isDone)
            {
                uploadProgressBar.value = www.uploadProgress;
                yield return null;
            }

            // A transport success is not enough: the JSON "state" must be "success", or else the
            // server's "result" text is shown as the error.
            if (www.result == UnityWebRequest.Result.Success)
            {
                var data = JSON.Parse(www.downloadHandler.text);
                if (data["state"].Value == "success")
                {
                    Notification.Show("Les projets ont été envoyés avec succès.");
                    // Reloading reruns Start, which fetches the file record again and switches to
                    // the uploaded panel.
                    GameManager.ReloadScene();
                }
                else
                {
                    Notification.Show(data["result"].Value, NotificationType.Error, 750);
                }
            }
            else
            {
                // On a network or HTTP error the body is still parsed so the server's "result" can
                // be logged, and the user sees a generic message.
                var data = JSON.Parse(www.downloadHandler.text);
                Debug.Log("File upload failed: " + www.error);
                Debug.Log(data["result"].Value);
                Notification.Show("Une erreur s'est produite lors de l'envoi des projets.", NotificationType.Error, 750);
            }
        }

        // Reached after either outcome, so the button and progress bar are reset whatever the
        // server answered.
        _isUploading = false;
        uploadButton.GetComponent<Lean.Gui.LeanButton>().interactable = true;
        uploadButton.GetComponent<CanvasGroup>().alpha = 1;
        
        uploadProgressBar.value = 0;
        uploadProgressBar.gameObject.SetActive(false);
    }

    public void DownloadProjects()
    {
        // Joins the site root with the stored relative path; after a delete, _fileUrl is empty and
        // this opens the root.
        Application.OpenURL("https://lanvenor.com" + _fileUrl);
    }
    
    public void DeleteProjects()
    {
        StartCoroutine(DeleteProjectsCoroutine());
    }
    
    private IEnumerator DeleteProjectsCoroutine()
    {
        LoadingScript.Loading("Suppression des projets...");
        // Request body is {"id": _fileId}.
        JSONObject data = new JSONObject
        {
            ["id"] = _fileId
        };
        yield return GameManager.Instance.lormelinApi.PostData("scratch/delete", response =>
        {
            // On success the page returns to the no-file state locally, without fetching again.
            if (response)
            {
                Notification.Show("Les projets ont été suppimés avec succès.");
                bodyUpload.SetActive(true);
                bodyUploaded.SetActive(false);
                _fileId = 0;
                _fileUrl = "";
            }
            else
            {
                Notification.Show("Une erreur s'est produite lors de la suppression des projets.", NotificationType.Error, 750);
            }
            // Called in both branches so the overlay always closes.
            LoadingScript.StopLoading();
        }, false, true, data);
    }

}
