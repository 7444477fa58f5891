// Stand-in for Unity's Experimental.Rendering.GraphicsFormat: pixel formats of textures (the 8-bit ones the player reads back).
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_SRGB = 8,
        R8G8B8A8_UNorm = 4,
        B8G8R8A8_SRGB = 58,
        B8G8R8A8_UNorm = 56
    }
}
