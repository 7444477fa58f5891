// Stand-in for Unity's Rendering.RenderPipelineManager: events around each rendered frame and camera (none is rendered here, so none is raised).
namespace UnityEngine.Rendering
{
    public static class RenderPipelineManager
    {
    }
}
