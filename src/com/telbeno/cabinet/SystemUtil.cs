using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace com.telbeno.cabinet
{
    /// <summary>
    /// The manufacturer serial of the machine's first hard disk, which ties an enrolled cabinet
    /// to its hardware.
    /// </summary>
    public static class SystemUtil
    {
        /// <summary>
        /// Empty when no disk reports a serial.
        /// </summary>
        public static string getHardDiskSerial()
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    var info = new ProcessStartInfo("wmic", "diskdrive get SerialNumber")
                    {
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };
                    using (var process = Process.Start(info))
                    {
                        string[] lines = process.StandardOutput.ReadToEnd()
                            .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        return lines.Skip(1).Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? "";
                    }
                }

                // Linux names each disk after its model and serial, e.g. ata-MODEL_SERIAL.
                const string byId = "/dev/disk/by-id";
                if (!Directory.Exists(byId))
                {
                    return "";
                }
                string disk = Directory.GetFileSystemEntries(byId)
                    .Select(Path.GetFileName)
                    .Where(n => (n.StartsWith("ata-") || n.StartsWith("nvme-") || n.StartsWith("scsi-")) && !n.Contains("-part"))
                    .OrderBy(n => n, StringComparer.Ordinal)
                    .FirstOrDefault();
                return disk == null ? "" : disk.Substring(disk.LastIndexOf('_') + 1);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
