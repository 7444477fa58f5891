// Stand-in for Unity's Rendering.AsyncGPUReadback: reads a texture's pixels back; nothing is drawn, so they are clear, and the callback comes at once.
using System;

namespace UnityEngine.Rendering
{
    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback = null)
        {
            int size = dstFormat == TextureFormat.Alpha8 ? 1 : dstFormat == TextureFormat.RGB24 ? 3 : 4;
            int w = Math.Max(1, src.width >> mipIndex), h = Math.Max(1, src.height >> mipIndex);
            var request = new AsyncGPUReadbackRequest(new[] { new byte[w * h * size] }, w, h);
            callback?.Invoke(request);
            return request;
        }

        // Every request is done when it is made.
        public static void WaitAllRequests()
        {
        }
    }
}
