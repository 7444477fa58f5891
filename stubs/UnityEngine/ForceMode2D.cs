// Stand-in for Unity's ForceMode2D: a force applied over time or at once.
namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }
}
