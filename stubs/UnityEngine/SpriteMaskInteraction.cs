// Stand-in for Unity's SpriteMaskInteraction: how a sprite shows against sprite masks.
namespace UnityEngine
{
    public enum SpriteMaskInteraction
    {
        None = 0,
        VisibleInsideMask = 1,
        VisibleOutsideMask = 2
    }
}
