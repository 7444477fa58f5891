// Stand-in for Unity's Rendering.CoreUtils (SRP core): helpers for render pipelines.
namespace UnityEngine.Rendering
{
    public static class CoreUtils
    {
    }
}
