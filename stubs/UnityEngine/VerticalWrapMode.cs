// Stand-in for Unity's UnityEngine.VerticalWrapMode: whether text is cut at the rectangle's height or runs past it.
namespace UnityEngine
{
    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }
}
