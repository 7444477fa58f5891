// Stand-in for Unity's Rendering.GraphicsSettings: the render pipeline asset in use.
namespace UnityEngine.Rendering
{
    public static class GraphicsSettings
    {
        // The player is built for the Universal pipeline; its asset holds the settings the code changes.
        public static ScriptableObject currentRenderPipeline { get; set; } = new Universal.UniversalRenderPipelineAsset();
    }
}
