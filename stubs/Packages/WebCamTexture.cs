// Stand-in of UnityEngine.WebCamTexture: one camera whose frames are the image file named by UNITY_WEBCAM_IMAGE (no camera when unset).
using System;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing => false;
    }

    public class WebCamTexture : Texture
    {
        static string ImagePath => Environment.GetEnvironmentVariable("UNITY_WEBCAM_IMAGE");

        public static WebCamDevice[] devices =>
            string.IsNullOrEmpty(ImagePath) ? Array.Empty<WebCamDevice>() : new[] { new WebCamDevice { name = "Camera" } };

        Color32[] _pixels;
        int _width = 16, _height = 16, _firstFrame;
        // As on a device, a 16×16 placeholder until the first camera frame, one frame after Play.
        bool Ready => isPlaying && Time.frameCount >= _firstFrame;

        public WebCamTexture() { }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) { this.deviceName = deviceName; }

        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Always 0 here, and the requested size given to the constructor is ignored. On a device,
        /// Unity can report a rotation of 90, 180 or 270.
        /// </summary>
        public int videoRotationAngle => 0;
        public bool didUpdateThisFrame => Ready;
        public override int width { get => Ready ? _width : 16; set { } }
        public override int height { get => Ready ? _height : 16; set { } }

        public void Play()
        {
            if (isPlaying) return;
            if (devices.Length == 0)
            {
                Debug.LogError("Could not start graph: no camera found");
                return;
            }
            var image = ImageResult.FromMemory(File.ReadAllBytes(ImagePath), ColorComponents.RedGreenBlueAlpha);
            _width = image.Width;
            _height = image.Height;
            _pixels = new Color32[_width * _height];
            for (var y = 0; y < _height; y++) // image rows go top-down, Unity's pixel rows bottom-up
            for (var x = 0; x < _width; x++)
            {
                var i = ((_height - 1 - y) * _width + x) * 4;
                var d = image.Data;
                _pixels[y * _width + x] = new Color32(d[i], d[i + 1], d[i + 2], d[i + 3]);
            }
            isPlaying = true;
            _firstFrame = Time.frameCount + 1;
        }

        public void Stop() => isPlaying = false;

        public Color32[] GetPixels32() => Ready ? (Color32[])_pixels.Clone() : new Color32[width * height];
    }
}
