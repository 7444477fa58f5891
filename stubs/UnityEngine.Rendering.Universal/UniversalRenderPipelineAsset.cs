// Stand-in for Unity URP's UniversalRenderPipelineAsset: the pipeline's settings.
namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : ScriptableObject
    {
    }
}
