// Stand-in for Unity's Texture2D: a texture whose pixels the code reads and writes (kept in memory).
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
        }

        public TextureFormat format { get; }

        internal void Resize(int w, int h)
        {
            base.width = w;
            base.height = h;
            pixels = new Color32[w * h];
        }

        public override int width
        {
            get { return base.width; }
            set { throw new InvalidOperationException("Texture2D width can't be set; it is fixed when the texture is made."); }
        }

        public override int height
        {
            get { return base.height; }
            set { throw new InvalidOperationException("Texture2D height can't be set; it is fixed when the texture is made."); }
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        // Rows from the bottom up, as many as the texture holds.
        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("SetPixels32: " + colors.Length + " pixels given, the texture holds " + pixels.Length + ".");
            Array.Copy(colors, pixels, pixels.Length);
        }

        // Coordinates outside the texture are clamped to its edge.
        public Color GetPixel(int x, int y)
        {
            if (pixels.Length == 0) return Color.clear;
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        // Pixel bytes in the texture's own format (Alpha8: one byte of alpha; RGB24, RGBA32, ARGB32: bytes in that order).
        public void LoadRawTextureData(byte[] data)
        {
            int size = format == TextureFormat.Alpha8 ? 1 : format == TextureFormat.RGB24 ? 3 : 4;
            if (data.Length < pixels.Length * size) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0, o = 0; i < pixels.Length; i++, o += size)
            {
                switch (format)
                {
                    case TextureFormat.Alpha8: pixels[i] = new Color32(255, 255, 255, data[o]); break;
                    case TextureFormat.RGB24: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.ARGB32: pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    default: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                }
            }
        }

        // Reads from the screen or the active render texture; nothing is drawn there, so the pixels read are clear.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (destX + x < width && destY + y < height) pixels[(destY + y) * width + destX + x] = new Color32(0, 0, 0, 0);
        }

        // Uploads the pixels to the GPU, which there is none of.
        public void Apply(bool updateMipmaps = true)
        {
        }
    }
}
