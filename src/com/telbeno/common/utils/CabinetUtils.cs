/*
 * Lists profile names taken from hal_*.json files in the profiles folder under streaming assets.
 */
using System.Linq;
using System.IO;
using UnityEngine;

namespace com.telbeno.common.utils
{
    public class CabinetUtils
    {
        public static string[] listProfiles()
        {
            return Directory
                .EnumerateFiles(Application.streamingAssetsPath, "profiles/hal_*.json")
                .Select(f =>
                {
                    var filename = Path.GetFileName(f);
                    // Strips the 4-character "hal_" prefix and the 5-character ".json" suffix, so
                    // "hal_demo.json" yields "demo".
                    return filename.Substring(4, filename.Length - 4 - 5);
                })
                .ToArray();
        }
    }
}
