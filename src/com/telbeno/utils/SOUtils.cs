using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace com.telbeno.utils
{
    /// <summary>
    /// Operating system queries: memory in KiB, uptime in milliseconds and whether the machine is
    /// connected. Windows answers through kernel32 and WinINet; elsewhere /proc and .NET's network
    /// interfaces answer.
    /// </summary>
    public static partial class SOUtils
    {
        [StructLayout(LayoutKind.Sequential)]
        private class MEMORYSTATUSEX
        {
            public uint dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX buffer);

        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool NativeInternetGetConnectedState(IntPtr description, int reserved);

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Working set of this process, in KiB.
        /// </summary>
        public static double GetProgramMemoryUsage()
        {
            return Process.GetCurrentProcess().WorkingSet64 / 1024.0;
        }

        /// <summary>
        /// Physical memory of the machine, in KiB.
        /// </summary>
        public static double GetSystemMemoryUsage()
        {
            if (IsWindows)
            {
                var status = new MEMORYSTATUSEX();
                return GlobalMemoryStatusEx(status) ? status.ullTotalPhys / 1024.0 : 0;
            }
            return readMemInfo("MemTotal");
        }

        /// <summary>
        /// Physical memory still available, in KiB, as a whole number.
        /// </summary>
        public static string getFreePhysicalMemory()
        {
            if (IsWindows)
            {
                var status = new MEMORYSTATUSEX();
                return (GlobalMemoryStatusEx(status) ? status.ullAvailPhys / 1024 : 0).ToString();
            }
            return ((long)readMemInfo("MemAvailable")).ToString();
        }

        /// <summary>
        /// Milliseconds since the machine started.
        /// </summary>
        public static long GetUpTime()
        {
            if (File.Exists("/proc/uptime"))
            {
                string seconds = File.ReadAllText("/proc/uptime").Split(' ')[0];
                return (long)(double.Parse(seconds, System.Globalization.CultureInfo.InvariantCulture) * 1000);
            }
            return (uint)Environment.TickCount;
        }

        /// <summary>
        /// WinINet's answer on Windows; elsewhere whether any network interface is up.
        /// </summary>
        public static bool InternetGetConnectedState(IntPtr description, int reserved)
        {
            if (IsWindows)
            {
                return NativeInternetGetConnectedState(description, reserved);
            }
            return NetworkInterface.GetIsNetworkAvailable();
        }

        private static double readMemInfo(string key)
        {
            if (!File.Exists("/proc/meminfo"))
            {
                return 0;
            }
            foreach (string line in File.ReadAllLines("/proc/meminfo"))
            {
                if (line.StartsWith(key + ":"))
                {
                    return double.Parse(line.Substring(key.Length + 1).Trim().Split(' ')[0]);
                }
            }
            return 0;
        }
    }
}
