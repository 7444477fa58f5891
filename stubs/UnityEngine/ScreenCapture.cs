// Stand-in for Unity's ScreenCapture: screenshots of the player's screen, on which nothing is drawn (so they are black).
using System.Drawing.Imaging;
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        // A PNG file of the screen's size; a relative name is taken from the working folder.
        public static void CaptureScreenshot(string filename)
        {
            var pixels = new Color32[Screen.width * Screen.height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(0, 0, 0, 255);
            File.WriteAllBytes(filename, ImageConversion.Encode(pixels, Screen.width, Screen.height, ImageFormat.Png, 100));
        }

        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture)
        {
        }
    }
}
