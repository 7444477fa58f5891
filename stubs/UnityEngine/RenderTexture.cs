// Stand-in for Unity's RenderTexture: a texture cameras render into; nothing is drawn in it here.
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> temporary = new List<RenderTexture>();
        bool created;

        public RenderTexture(RenderTextureDescriptor desc)
        {
            descriptor = desc;
            width = desc.width;
            height = desc.height;
        }

        public RenderTextureDescriptor descriptor { get; }

        public GraphicsFormat graphicsFormat => descriptor.graphicsFormat;

        public bool IsCreated()
        {
            return created;
        }

        public bool Create()
        {
            // Only sets the flag, while Unity's Create allocates the texture on the graphics
            // device.
            created = true;
            return true;
        }

        public void Release()
        {
            created = false;
        }

        // A texture from the pool of temporary ones, made when none of that size and format is free.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            var desc = new RenderTextureDescriptor(width, height, format, depthBuffer);
            lock (temporary)
            {
                RenderTexture free = temporary.Find(t => t.width == width && t.height == height && t.descriptor.colorFormat == format && t.descriptor.depthBufferBits == depthBuffer);
                if (free != null)
                {
                    temporary.Remove(free);
                    return free;
                }
            }
            var rt = new RenderTexture(desc);
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            // Released textures stay in this pool with no limit, while Unity destroys pooled ones
            // that stay unused for a few frames.
            lock (temporary)
                if (!temporary.Contains(temp)) temporary.Add(temp);
        }
    }
}
