// Stand-in for Unity URP's CameraExtensions: a camera's UniversalAdditionalCameraData.
namespace UnityEngine.Rendering.Universal
{
    public static class CameraExtensions
    {
    }
}
