// Stand-in for Unity's Cache: a folder that holds downloaded bundles, one subfolder per name and version.
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Cache
    {
        public string path { get; internal set; }

        public bool valid { get { return path != null && Directory.Exists(path); } }

        public long spaceOccupied
        {
            get { return valid ? new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0; }
        }

        /// <summary>Deletes everything in the folder; false when some entries could not be deleted.</summary>
        public bool ClearCache()
        {
            if (!valid) return false;
            var cleared = true;
            foreach (var entry in new DirectoryInfo(path).GetFileSystemInfos())
            {
                try
                {
                    if (entry is DirectoryInfo dir) dir.Delete(true);
                    else entry.Delete();
                }
                catch (IOException) { cleared = false; }
                catch (System.UnauthorizedAccessException) { cleared = false; }
            }
            return cleared;
        }
    }
}
