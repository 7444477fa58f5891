// Stand-in for Unity's RenderTextureDescriptor: what a render texture is made of (size, format, depth).
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0)
        {
        }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat) : this(width, height, colorFormat, 0)
        {
        }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            autoGenerateMips = true;
        }

        public int width { get; set; }

        public int height { get; set; }

        public RenderTextureFormat colorFormat { get; set; }

        public int depthBufferBits { get; set; }

        public bool autoGenerateMips { get; set; }

        // 8 bits a channel, as the player reads its screen back.
        public GraphicsFormat graphicsFormat => GraphicsFormat.R8G8B8A8_UNorm;
    }
}
