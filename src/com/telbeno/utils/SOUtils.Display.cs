using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace com.telbeno.utils
{
    /// <summary>
    /// Window placement, monitor count and system volume. Windows answers through user32 and
    /// winmm; elsewhere there are no native windows to find, the monitors are those the player
    /// reports, and the volume is the player's master volume.
    /// </summary>
    public static partial class SOUtils
    {
        public enum VolumeUnit
        {
            /// <summary>0 (silent) to 1 (full).</summary>
            NORMALIZED
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private static bool IsWindowsHost => Environment.OSVersion.Platform == PlatformID.Win32NT;

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
        private static extern IntPtr NativeFindWindow(string className, string windowName);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        private static extern bool NativeGetWindowRect(IntPtr window, out RECT rect);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool NativeSetWindowPos(IntPtr window, int insertAfter, int x, int y, int cx, int cy, int flags);

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        private static extern int NativeGetSystemMetrics(int index);

        [DllImport("winmm.dll")]
        private static extern int waveOutGetVolume(IntPtr device, out uint volume);

        [DllImport("winmm.dll")]
        private static extern int waveOutSetVolume(IntPtr device, uint volume);

        /// <summary>
        /// The top-level window with this title; IntPtr.Zero when there is none.
        /// </summary>
        public static IntPtr FindWindow(string className, string windowName)
        {
            return IsWindowsHost ? NativeFindWindow(className, windowName) : IntPtr.Zero;
        }

        public static bool GetWindowRect(IntPtr window, out RECT rect)
        {
            rect = default;
            return IsWindowsHost && window != IntPtr.Zero && NativeGetWindowRect(window, out rect);
        }

        public static bool SetWindowPos(IntPtr window, int insertAfter, int x, int y, int cx, int cy, int flags)
        {
            return IsWindowsHost && window != IntPtr.Zero && NativeSetWindowPos(window, insertAfter, x, y, cx, cy, flags);
        }

        /// <summary>
        /// Windows' system metric; elsewhere only SM_CMONITORS (80) is answered, with the player's
        /// display count.
        /// </summary>
        public static int GetSystemMetrics(int index)
        {
            if (IsWindowsHost)
            {
                return NativeGetSystemMetrics(index);
            }
            return index == 80 ? Display.displays.Length : 0;
        }

        public static float GetSystemVolume(VolumeUnit unit)
        {
            if (IsWindowsHost && waveOutGetVolume(IntPtr.Zero, out uint volume) == 0)
            {
                // The low word holds the left channel, 0 to 0xFFFF.
                return (volume & 0xFFFF) / (float)0xFFFF;
            }
            return AudioListener.volume;
        }

        public static void SetSystemVolume(float value, VolumeUnit unit)
        {
            value = Mathf.Clamp01(value);
            if (IsWindowsHost)
            {
                uint channel = (uint)(value * 0xFFFF);
                waveOutSetVolume(IntPtr.Zero, channel | (channel << 16));
                return;
            }
            AudioListener.volume = value;
        }
    }
}
