// Stand-in for Unity's UnityEngine.HorizontalWrapMode: whether text wraps at the rectangle's width or runs past it.
namespace UnityEngine
{
    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }
}
