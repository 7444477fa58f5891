// Stand-in for Unity URP's UniversalRenderPipeline: renders a camera at once when asked (nothing is drawn).
namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipeline
    {
        public static void RenderSingleCamera(ScriptableRenderContext context, Camera camera)
        {
        }
    }
}
