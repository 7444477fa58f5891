using System;
using System.Linq;

using SystemIO = System.IO;

/// <summary>
/// One folder of the bundle cache. A version folder holds the bundle's __data and an __info file
/// whose lines are the last-used time (Unix seconds) and the data file's name; an __info whose
/// first line is not a number, or a __data with no __info beside it, is corrupted.
/// </summary>
[Serializable]
public class CacheDirectory
{
    public string Path;
    public bool IsRoot;

    public CacheDirectory(string path, bool isRoot = false)
    {
        Path = path;
        IsRoot = isRoot;
    }

    public bool PathExists => SystemIO.Directory.Exists(Path);

    string InfoFilePath => SystemIO.Path.Combine(Path, CacheExtensions.INFO_FILENAME);

    public bool InfoFileExists => SystemIO.File.Exists(InfoFilePath);

    public bool InfoFileCorrupted
    {
        get
        {
            if (!InfoFileExists)
                return SystemIO.File.Exists(SystemIO.Path.Combine(Path, CacheExtensions.DATA_FILENAME));

            var lines = SystemIO.File.ReadAllText(InfoFilePath).Split(CacheExtensions.INFO_FILE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
            return lines.Length == 0 || !long.TryParse(lines[0].Trim(), out _);
        }
    }

    public CacheDirectory[] GetChildren()
    {
        if (!PathExists)
            return null;
        return SystemIO.Directory.GetDirectories(Path).Select(x => new CacheDirectory(x)).ToArray();
    }

    /// <summary>
    /// Writes a fresh __info with the current time, naming __data where the folder holds it.
    /// False when the file could not be written.
    /// </summary>
    public bool RecreateInfoFile()
    {
        try
        {
            var content = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() + CacheExtensions.INFO_FILE_SEPARATOR[0];
            if (SystemIO.File.Exists(SystemIO.Path.Combine(Path, CacheExtensions.DATA_FILENAME)))
                content += CacheExtensions.DATA_FILENAME + CacheExtensions.INFO_FILE_SEPARATOR[0];
            SystemIO.File.WriteAllText(InfoFilePath, content);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public override string ToString()
    {
        return Path;
    }
}
