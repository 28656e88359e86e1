/*
 * Shows the device camera in a RawImage and tries to decode a barcode from the current camera
 * pixels on every frame while scanning is enabled. When text is decoded, scanning stops and the
 * two zone images turn green. Text without the expected short-link prefix turns the zones red and
 * turns scanning back on after two seconds. For valid text, the last path segment is sent to the
 * API. A returned video URL is stored in PlayerPrefs and the video scene loads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;

namespace QR
{
    public class AndroidCodeReader : MonoBehaviour
    {
        [SerializeField] private Image qrZone1;
        [SerializeField] private Image qrZone2;
        
        public RawImage cameraFeed;
        private WebCamTexture _webCamTexture;
        private bool _scanningEnabled = true;
        /// <summary>
        /// With auto-rotation and the harder search both turned off, each decode per frame does
        /// less work, but it may miss rotated or hard-to-read codes.
        /// </summary>
        private readonly IBarcodeReader _barcodeReader = new BarcodeReader
        {
            AutoRotate = false,
            Options = new DecodingOptions { TryHarder = false }
        };
        private Result _result;

        private void Start()
        {
            _webCamTexture = new WebCamTexture();
            if (_webCamTexture != null)
            {
                cameraFeed.texture = _webCamTexture;
                _webCamTexture.Play();
                AdjustAspectRatio();
            }
        }

        private void Update()
        {
            if (_webCamTexture != null && _webCamTexture.isPlaying)
            {
                // The camera reports a placeholder size until its first frame arrives.
                if (_webCamTexture.didUpdateThisFrame) AdjustAspectRatio();
                UpdateCameraRendering();
            }
        }
        
        private void UpdateCameraRendering()
        {
            // Scanned clears this flag as soon as text is decoded. Later frames are therefore not
            // decoded while the check or the red two-second pause runs.
            if (!_scanningEnabled) return;
            
            try {
                // Decode needs the width and height to read the flat pixel array as rows of the
                // frame.
                var data = _webCamTexture.GetPixels32();
                var result = _barcodeReader.Decode(data, _webCamTexture.width, _webCamTexture.height);
                if (result != null)
                {
                    Debug.Log("QR Code Detected: " + result.Text);
                    VerifyQrCode(result.Text);
                }
            } catch {
                Notification.Show("Erreur lors de la lecture du code QR.", NotificationType.Error);
            }
        }

        private void VerifyQrCode(string qrCode)
        {
            Scanned();
            // Contains matches the prefix anywhere in the text, not only at its start.
            if (!qrCode.Contains("https://shortlinks.example/short/"))
            {
                Notification.Show("Code QR invalide.", NotificationType.Error);
                StartCoroutine(NotScanned());
                return;
            }
            Notification.Show("Vérification du code QR...", NotificationType.Info);
            // Takes everything after the last slash. For text ending in a/b/abc12 the code is
            // abc12, and text ending in a slash gives an empty code.
            var shortCode = qrCode.Substring(qrCode.LastIndexOf("/", System.StringComparison.Ordinal) + 1);
            
            StartCoroutine(GetVideoFromQr(shortCode));
        }
        
        private IEnumerator GetVideoFromQr(string shortCode) 
        {
            yield return GameManager.Instance.lormelinApi.GetData("verify_qr_video/" + shortCode, HandleQrCodeVerification);
        }
        
        private void HandleQrCodeVerification(SimpleJSON.JSONNode data)
        {
            // A missing or empty video value is treated the same as an invalid code.
            var videoURL = data["video"] ?? "";
            if (string.IsNullOrEmpty(videoURL))
            {
                Notification.Show("Code QR invalide.", NotificationType.Error);
                StartCoroutine(NotScanned());
                return;
            }
            PlayerPrefs.SetString("lormelin_pxjr_prof_global_videoURL", videoURL);
            // Both values are written before LoadScene, so they are already stored when the video
            // scene starts.
            PlayerPrefs.SetInt("lormelin_pxjr_prof_global_loadQuiz", 0);
            GameManager.Instance.LoadScene("VideoScene");
        }
        
        private void Scanned()
        {
            _scanningEnabled = false;
            // Both zone images get the same green tint: the first at 0.25 alpha, the second
            // opaque.
            qrZone1.color = new Color(0f, 1f, 0.10f, 0.25f);
            qrZone2.color = new Color(0f, 1f, 0.10f, 1f);
        }
        
        private IEnumerator NotScanned()
        {
            qrZone1.color = new Color(1f, 0f, 0f, 0.25f);
            qrZone2.color = new Color(1f, 0f, 0f, 1f);
            yield return new WaitForSeconds(2f);
            // Scanning resumes only after the two-second red pause, and then the zones return to
            // blue.
            _scanningEnabled = true;
            qrZone1.color = new Color(0f, 0.75f, 1f, 0.25f);
            qrZone2.color = new Color(0f, 0.75f, 1f, 1f);
        }

        private void AdjustAspectRatio()
        {
            if (_webCamTexture != null && cameraFeed != null)
            {
                // Width over height. A 1280×720 feed gives about 1.78, so a parent 720 tall makes
                // the feed 1280 wide.
                float videoRatio = (float)_webCamTexture.width / _webCamTexture.height;
                
                var feedRectTransform = cameraFeed.rectTransform;
                
                // The feed always matches the parent's height, and its width follows from the
                // ratio, so it can be wider or narrower than the parent.
                float feedHeight = feedRectTransform.parent.GetComponent<RectTransform>().rect.height;
                float feedWidth = feedHeight * videoRatio;
                
                feedRectTransform.sizeDelta = new Vector2(feedWidth, feedHeight);
            }
        }

        private void OnDestroy()
        {
            if (_webCamTexture != null)
            {
                // Stops the camera feed when this component is destroyed.
                _webCamTexture.Stop();
            }
        }
    }
}
