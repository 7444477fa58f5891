// Stand-in for Unity's RenderTextureFormat: pixel formats of render textures.
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        Default = 7
    }
}
