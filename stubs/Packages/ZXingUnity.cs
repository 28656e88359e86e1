// Stand-in of ZXing.Net's Unity binding: BarcodeReader and a Decode of Unity Color32 pixels, both over the real ZXing.Net.
using UnityEngine;

namespace ZXing
{
    public class BarcodeReader : BarcodeReaderGeneric, IBarcodeReader { }

    public static class Color32BarcodeReaderExtensions
    {
        // Unity pixel rows go bottom-up; ZXing reads rows top-down.
        public static Result Decode(this IBarcodeReader reader, Color32[] rawColor32, int width, int height)
        {
            var rgba = new byte[width * height * 4];
            for (var y = 0; y < height; y++)
            for (var x = 0; x < width; x++)
            {
                var c = rawColor32[(height - 1 - y) * width + x];
                var i = (y * width + x) * 4;
                rgba[i] = c.r; rgba[i + 1] = c.g; rgba[i + 2] = c.b; rgba[i + 3] = c.a;
            }
            return reader.Decode(new RGBLuminanceSource(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
        }
    }
}
