// Stand-in for Unity's Rendering.GraphicsSettings: the render pipeline in use.
namespace UnityEngine.Rendering
{
    public static class GraphicsSettings
    {
    }
}
