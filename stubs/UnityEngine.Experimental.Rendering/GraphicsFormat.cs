// Stand-in for Unity's Experimental.Rendering.GraphicsFormat: the pixel formats of raw frames.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_UNorm = 8,
        B8G8R8A8_UNorm = 88
    }
}
