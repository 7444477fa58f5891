// Stand-in for Unity's SystemInfo: what the machine is, as far as .NET and the system's files tell; no graphics device is in use.
using System;
using System.IO;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static DeviceType deviceType => DeviceType.Desktop;

        public static string deviceModel => ReadLine("/sys/class/dmi/id/product_name") ?? Environment.MachineName;

        public static string operatingSystem => Environment.OSVersion.ToString();

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Win32NT: return OperatingSystemFamily.Windows;
                    case PlatformID.MacOSX: return OperatingSystemFamily.MacOSX;
                    case PlatformID.Unix: return OperatingSystemFamily.Linux;
                    default: return OperatingSystemFamily.Other;
                }
            }
        }

        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;

        public static string graphicsDeviceVendor => "";

        public static int graphicsMemorySize => 0;

        // No battery is known: -1 and Unknown, as Unity reports on a desktop.
        public static float batteryLevel => -1f;

        public static BatteryStatus batteryStatus => BatteryStatus.Unknown;

        public static string processorType =>
            Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER")
            ?? Field("/proc/cpuinfo", "model name")
            ?? "";

        public static int processorCount => Environment.ProcessorCount;

        // In megabytes; 0 where the system doesn't tell.
        public static int systemMemorySize
        {
            get
            {
                string total = Field("/proc/meminfo", "MemTotal");
                return total != null && long.TryParse(total.Split(' ')[0], out long kb) ? (int)(kb / 1024) : 0;
            }
        }

        static string ReadLine(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllLines(path).FirstOrDefault()?.Trim() : null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        // The value of the first "key : value" line of a system file.
        static string Field(string path, string key)
        {
            if (!File.Exists(path)) return null;
            string line = File.ReadLines(path).FirstOrDefault(l => l.StartsWith(key));
            return line?.Substring(line.IndexOf(':') + 1).Trim();
        }
    }
}
