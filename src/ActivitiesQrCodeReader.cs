/*
 * Shows the device camera behind a scan frame and reads a QR code from the current frame when the
 * scan button is pressed. The camera is created lazily, once the scan zone's layout has a positive
 * size, because its requested resolution is taken from that rect. Each frame after that, the
 * preview's aspect ratio and rotation follow the camera. A decoded code must contain the expected
 * short-link prefix. Its last path segment is then checked with the API, and a returned video URL
 * is saved to PlayerPrefs before the video scene loads.
 */
using System;
using System.Collections;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZXing;

public class ActivitiesQrCodeReader : MonoBehaviour
{
    [SerializeField] private RawImage rawImageBg;
    [SerializeField] private AspectRatioFitter aspectRatioFitter;
    [SerializeField] private Image outputParent;
    [SerializeField] private TextMeshProUGUI textOutput;
    [SerializeField] private RectTransform scanZone;

    /// <summary>
    /// Stays false while no camera exists, so Update keeps retrying the setup on each frame.
    /// </summary>
    private bool _cameraInitialized;
    private WebCamTexture _webCamTexture;

    private void Update()
    {
        // A zero-sized rect means layout has not run yet. Starting earlier would request a 0×0
        // texture.
        if (!_cameraInitialized && scanZone.rect is { width: > 0, height: > 0 }) SetUpCamera();

        UpdateCameraRendering();
    }

    // This method is called once to set up the camera configurations
    private void SetUpCamera()
    {
        var devices = WebCamTexture.devices;

        // No webcam available :c
        if (devices.Length == 0)
        {
            _cameraInitialized = false;
            return;
        }

        // Only the first listed device is used; the loop exits after one pass.
        foreach (var deviceCam in devices)
        {
            // The requested size matches the scan zone's pixel size. The device may deliver a
            // different resolution, so the aspect ratio is read back from the texture every frame.
            _webCamTexture = new WebCamTexture(deviceCam.name,
                (int)scanZone.rect.width,
                (int)scanZone.rect.height);
            break;
        }

        // No WebCamTexture initialized :c
        if (!_webCamTexture)
        {
            _cameraInitialized = false;
            Debug.LogError("Failed to initialize WebCamTexture.");
            return;
        }

        _webCamTexture.Play();
        rawImageBg.texture = _webCamTexture;

        _cameraInitialized = true;
    }

    // This method is called every frame to update the camera's properties based on the current configurations
    private void UpdateCameraRendering()
    {
        if (!_cameraInitialized && scanZone.rect is { width: > 0, height: > 0 }) SetUpCamera();

        // Until a camera exists, this logs and returns on each frame, and the preview is left
        // untouched.
        if (_webCamTexture == null)
        {
            Debug.Log("WebCamTexture is not initialized.");
            return;
        }

        // Example: a 1280×720 feed gives 1.78, and the fitter sizes the raw image to match, so the
        // picture is not stretched.
        var ratio = (float)_webCamTexture.width / _webCamTexture.height;
        aspectRatioFitter.aspectRatio = ratio;

        // Rotate image to show correct orientation 
        var rotationVal = -_webCamTexture.videoRotationAngle;
        rawImageBg.rectTransform.localEulerAngles = new Vector3(0, 0, rotationVal);
    }

    public void OnScanButtonClicked()
    {
        Scan();
    }

    // Using ZXing.Net.Unity library
    private void Scan()
    {
        try
        {
            if (_webCamTexture == null)
            {
                Debug.Log("WebCamTexture is not initialized.");
                return;
            }

            var barcodeReader = new BarcodeReader();
            // Decodes the pixels of the frame that is current when the button is pressed, so the
            // user must hold the code in view at that moment.
            var result = barcodeReader.Decode(_webCamTexture.GetPixels32(), _webCamTexture.width,
                _webCamTexture.height);
            if (result != null)
                VerifyQrCode(result.Text);
            else
                TextOutput("Aucun code QR trouvé.");
        }
        catch (Exception ex)
        {
            TextOutput(ex.ToString());
            Console.WriteLine(ex);
            // Rethrows after showing the exception text on screen, so the error also reaches
            // Unity's normal exception handling.
            throw;
        }
    }

    private void TextOutput(string text = "")
    {
        // Null or empty text hides the output panel instead of showing an empty box.
        if (string.IsNullOrEmpty(text))
        {
            outputParent.enabled = false;
            textOutput.text = "";
            return;
        }

        outputParent.enabled = true;
        textOutput.text = text;
    }

    private void VerifyQrCode(string qrCode)
    {
        // extracting last part of the URL (https://scan.example/short/XXXXXXXX)
        if (!qrCode.Contains("https://scan.example/short/"))
        {
            TextOutput("Code QR invalide.");
            return;
        }

        TextOutput("Vérification du code QR...");
        var shortCode = qrCode[(qrCode.LastIndexOf("/", StringComparison.Ordinal) + 1)..];
        StartCoroutine(GetVideoFromQr(shortCode));
    }

    IEnumerator GetVideoFromQr(string shortCode)
    {
        yield return GameManager.Instance.lormelinApi.GetData(
            "verify_qr_video/" + shortCode, HandleQrCodeVerification, false, true, true);
    }

    void HandleQrCodeVerification(JSONNode data)
    {
        // A missing "video" field falls back to an empty string, so it is rejected like an unknown
        // code.
        var videoUrl = data["video"] ?? "";
        if (string.IsNullOrEmpty(videoUrl))
        {
            TextOutput("Code QR invalide.");
            return;
        }

        PlayerPrefs.SetString("lormelin_pxjr_prof_global_videoURL", videoUrl);
        // Zeroing the quiz and competition keys keeps the video scene from picking up values left
        // by an earlier activity or competition.
        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_loadQuiz", 0);
        PlayerPrefs.SetInt("lormelin_pxjr_prof_global_competitionVideoId", 0);
        GameManager.Instance.LoadScene("VideoScene");
    }

    // Leaving the scan scene, by a scanned code or otherwise, releases the camera.
    private void OnDestroy()
    {
        if (_webCamTexture != null) _webCamTexture.Stop();
    }
}
