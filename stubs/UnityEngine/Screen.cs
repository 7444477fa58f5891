// Stand-in for Unity's Screen: the player's window size and mode, as values the code sets (1920x1080 to begin with).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static bool fullScreen { get; set; } = true;

        public static FullScreenMode fullScreenMode
        {
            get { return fullScreen ? mode : FullScreenMode.Windowed; }
            set
            {
                mode = value;
                fullScreen = value != FullScreenMode.Windowed;
            }
        }

        static FullScreenMode mode = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
