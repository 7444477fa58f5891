// Stand-in for Unity's ImageConversion: textures and pixel arrays to and from JPG/PNG files (through System.Drawing).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static byte[] EncodeToJPG(this Texture2D tex, int quality = 75)
        {
            return Encode(tex.GetPixels32(), tex.width, tex.height, ImageFormat.Jpeg, quality);
        }

        // The texture takes the image's size and pixels; false when the data is no image.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            try
            {
                using (var stream = new MemoryStream(data))
                using (var bitmap = new Bitmap(stream))
                {
                    var pixels = new Color32[bitmap.Width * bitmap.Height];
                    for (int y = 0; y < bitmap.Height; y++)
                        for (int x = 0; x < bitmap.Width; x++)
                        {
                            System.Drawing.Color c = bitmap.GetPixel(x, bitmap.Height - 1 - y);
                            pixels[y * bitmap.Width + x] = new Color32(c.R, c.G, c.B, c.A);
                        }
                    tex.Resize(bitmap.Width, bitmap.Height);
                    tex.SetPixels32(pixels);
                    return true;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        // Pixels of 8-bit RGBA (or BGRA) channels, rows from the bottom up; rowBytes 0 means width * 4.
        public static byte[] EncodeArrayToJPG(byte[] array, GraphicsFormat format, uint width, uint height, uint rowBytes = 0, int quality = 75)
        {
            if (rowBytes == 0) rowBytes = width * 4;
            // Every format other than the two BGRA ones is read as four 8-bit channels in RGBA
            // order, unlike Unity, which reads the bytes according to the given format.
            bool bgra = format == GraphicsFormat.B8G8R8A8_SRGB || format == GraphicsFormat.B8G8R8A8_UNorm;
            var pixels = new Color32[width * height];
            for (uint y = 0; y < height; y++)
                for (uint x = 0; x < width; x++)
                {
                    long o = y * rowBytes + x * 4;
                    pixels[y * width + x] = bgra
                        ? new Color32(array[o + 2], array[o + 1], array[o], array[o + 3])
                        : new Color32(array[o], array[o + 1], array[o + 2], array[o + 3]);
                }
            return Encode(pixels, (int)width, (int)height, ImageFormat.Jpeg, quality);
        }

        internal static byte[] Encode(Color32[] pixels, int width, int height, ImageFormat format, int quality)
        {
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            using (var stream = new MemoryStream())
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = pixels[y * width + x];
                        bitmap.SetPixel(x, height - 1 - y, System.Drawing.Color.FromArgb(c.a, c.r, c.g, c.b));
                    }
                if (format.Equals(ImageFormat.Jpeg))
                {
                    ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == ImageFormat.Jpeg.Guid);
                    var parameters = new EncoderParameters(1);
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Mathf.Clamp(quality, 1, 100));
                    bitmap.Save(stream, codec, parameters);
                }
                else bitmap.Save(stream, format);
                return stream.ToArray();
            }
        }
    }
}
