// Stand-in for Unity's UnityEngine.Video.VideoRenderMode: where a VideoPlayer would draw its frames.
namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        CameraFarPlane,
        CameraNearPlane,
        RenderTexture,
        MaterialOverride,
        APIOnly
    }
}
