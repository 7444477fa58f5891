// Stand-in for Unity's Display: the monitors the player draws on; the player has one, the main display, the size of the Screen.
namespace UnityEngine
{
    public class Display
    {
        int? width, height;

        public static Display[] displays { get; } = { new Display() };

        public bool active { get; private set; } = true;

        public int renderingWidth => width ?? Screen.width;

        public int renderingHeight => height ?? Screen.height;

        public void Activate()
        {
            active = true;
        }

        public void Activate(int width, int height, int refreshRate)
        {
            this.width = width;
            this.height = height;
            active = true;
        }

        // Size and place of the display's window.
        public void SetParams(int width, int height, int x, int y)
        {
            this.width = width;
            this.height = height;
        }
    }
}
