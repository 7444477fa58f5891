// Stand-in for Unity URP's CameraRenderType: a base camera or an overlay stacked on one.
namespace UnityEngine.Rendering.Universal
{
    public enum CameraRenderType
    {
        Base = 0,
        Overlay = 1
    }
}
