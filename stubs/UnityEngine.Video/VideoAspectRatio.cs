// Stand-in for Unity's UnityEngine.Video.VideoAspectRatio: how a VideoPlayer would fit its frames to the target.
namespace UnityEngine.Video
{
    public enum VideoAspectRatio
    {
        NoScaling,
        FitVertically,
        FitHorizontally,
        FitInside,
        FitOutside,
        Stretch
    }
}
