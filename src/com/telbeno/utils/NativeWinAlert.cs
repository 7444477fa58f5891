/*
 * Shows a message box owned by the active window through user32; the call blocks until the box is
 * closed, and any exception, such as user32 being unavailable, is ignored.
 */
using System;
using System.Runtime.InteropServices;

namespace com.telbeno.utils
{
    public static class NativeWinAlert 
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll", SetLastError = true)]
        static extern int MessageBox(IntPtr hwnd, String lpText, String lpCaption, uint uType);

        public static IntPtr GetWindowHandle()
        {
            return GetActiveWindow();
        }

        public static void ShowMessage(string text, string caption)
        {
            try
            {
                MessageBox(GetWindowHandle(), text, caption, 0x10);
            }
            catch (Exception)
            { }
        }
    }
}
