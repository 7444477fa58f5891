// Stand-in for Unity's Rendering.BuiltinRenderTextureType: the engine's own render targets.
namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType
    {
        None = 0,
        CurrentActive = 1,
        CameraTarget = 2
    }
}
