// Stand-in for Unity's ScreenCapture: screenshots of the player's screen.
namespace UnityEngine
{
    public static class ScreenCapture
    {
    }
}
