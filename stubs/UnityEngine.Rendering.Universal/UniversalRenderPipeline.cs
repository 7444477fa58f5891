// Stand-in for Unity URP's UniversalRenderPipeline: renders cameras (nothing is drawn here).
namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipeline
    {
    }
}
