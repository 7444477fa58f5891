// Stand-in for Unity's Cursor: whether the mouse cursor shows.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
