// Stand-in for Unity's ImageConversion: encodes raw 32-bit pixels to JPEG through System.Drawing.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>
        /// Four bytes a pixel, rows bottom-up as Unity lays them out; rowBytes 0 means width * 4.
        /// </summary>
        public static byte[] EncodeArrayToJPG(byte[] array, GraphicsFormat format, uint width, uint height, uint rowBytes = 0, int quality = 75)
        {
            if (rowBytes == 0) rowBytes = width * 4;
            bool bgra = format == GraphicsFormat.B8G8R8A8_UNorm;
            using (var bitmap = new Bitmap((int)width, (int)height, PixelFormat.Format32bppArgb))
            {
                var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, (int)width, (int)height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                var row = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    long src = (height - 1 - y) * rowBytes;
                    for (int x = 0; x < width; x++)
                    {
                        long p = src + x * 4;
                        // GDI+ keeps a pixel as B, G, R, A in memory.
                        row[x * 4] = array[p + (bgra ? 0 : 2)];
                        row[x * 4 + 1] = array[p + 1];
                        row[x * 4 + 2] = array[p + (bgra ? 2 : 0)];
                        row[x * 4 + 3] = array[p + 3];
                    }
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
                bitmap.UnlockBits(data);

                var encoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, encoder, parameters);
                    return stream.ToArray();
                }
            }
        }
    }
}
