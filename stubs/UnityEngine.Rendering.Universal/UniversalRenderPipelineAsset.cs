// Stand-in for Unity URP's UniversalRenderPipelineAsset: the pipeline's settings.
namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : ScriptableObject
    {
        public float shadowDistance { get; set; } = 50f;
    }
}
