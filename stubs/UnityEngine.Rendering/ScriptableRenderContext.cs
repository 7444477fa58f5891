// Stand-in for Unity's Rendering.ScriptableRenderContext: the context a render pipeline renders in.
namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext
    {
    }
}
