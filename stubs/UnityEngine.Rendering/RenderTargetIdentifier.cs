// Stand-in for Unity's Rendering.RenderTargetIdentifier: names a render target (a built-in one or a texture).
namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
    }
}
