/*
 * Redirects the asset-bundle cache used by Addressables to a chosen directory and repairs the
 * per-directory info files inside it. OverrideAddressablesCacheDirectory resolves the directory,
 * creates it if needed, registers it with Caching and makes it the write cache. It then runs
 * FixCorruptedInfoFiles on that cache and clears the default cache if the new path does not
 * contain it. FixCorruptedInfoFiles builds a CacheHierarchy over the cache, asks each directory
 * reported as corrupted to recreate its info file, and logs one combined report. BytesToString
 * formats the byte counts shown in those logs.
 */
using System;
using System.Linq;
using SystemIO = System.IO;
using Enum = System.Enum;

using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.AddressableAssets;

using com.telbeno.common.log;
using Object = UnityEngine.Object;
using LogCAB = com.telbeno.common.log.LogCategory;

[Preserve]
public static class CacheExtensions
{
    static readonly ILog logger = LoggerFactory.getLogger(typeof(CacheExtensions));

    /// <summary>
    /// Reused as the argument array for the DEBUG calls that log one preformatted message.
    /// </summary>
    static object[] logSingleArg = new object[1];

    /// <summary>
    /// Default location, a "Bundles" folder under Application.persistentDataPath, used when no
    /// directory is passed.
    /// </summary>
    public static string ADDRESSABLES_CACHE_PATH
    {
        get { return SystemIO.Path.Combine(Application.persistentDataPath, "Bundles"); }
    }

    public static readonly char[] INFO_FILE_SEPARATOR = new char[1] { '\n' };

    /// <summary>
    /// Name of the per-directory info file; the repair report joins it onto each directory path it
    /// lists.
    /// </summary>
    public const string INFO_FILENAME = "__info";
    public const string DATA_FILENAME = "__data";

    public static void OverrideAddressablesCacheDirectory(string directory = "")
    {
        if (string.IsNullOrEmpty(directory))
        {
            directory = ADDRESSABLES_CACHE_PATH;
        }

        // A relative directory is resolved against the parent of Application.dataPath, so
        // "MyCache" becomes dataPath/../MyCache.
        if (!SystemIO.Path.IsPathRooted(directory))
        {
            directory = SystemIO.Path.Combine(Application.dataPath, "..\\", directory);
        }

        // Addressables.ResolveInternalId evaluates any bracketed runtime expressions in the path
        // before it is used on disk.
        var cachePath = Addressables.ResolveInternalId(directory);

        if (!SystemIO.Directory.Exists(cachePath))
        {
            SystemIO.Directory.CreateDirectory(cachePath);
        }

        var cache = Caching.GetCacheByPath(cachePath);

        // GetCacheByPath returns an invalid Cache for a path that is not registered yet, so it is
        // added here.
        if (!cache.valid)
        {
            cache = Caching.AddCache(cachePath);
        }
        // Compares against the unresolved directory string, not cachePath; the two messages differ
        // only in whether they name the previous path.
        if (Caching.currentCacheForWriting.path != directory)
        {
            logSingleArg[0] = $"Overriding Addressables cache directory, from '{Caching.currentCacheForWriting.path}'(default) to '{directory}'";
            logger.DEBUG(LogCAB.COMMON, logSingleArg);
        }
        else
        {
            logSingleArg[0] = $"Overriding Addressables cache directory  to '{directory}'";
            logger.DEBUG(LogCAB.COMMON, logSingleArg);
        }

        // Must come before the check below, which reads currentCacheForWriting to decide whether
        // the default cache is still in use.
        Caching.currentCacheForWriting = cache;

        FixCorruptedInfoFiles(cache);

        // Now clears DefaultCache, only if we are not using it
        if (!Caching.currentCacheForWriting.path.Contains(Caching.defaultCache.path))
        {
            SafeClearAll(Caching.defaultCache);
        }
    }

    /// <summary>
    /// Does nothing for an empty cache. A false result from ClearCache is logged as files in use,
    /// and any exception is logged rather than rethrown.
    /// </summary>
    public static void SafeClearAll(this Cache cache)
    {
        try
        {
            if (cache.spaceOccupied <= 0) return;

            logger.DEBUG(LogCAB.COMMON, "Clearing cache from: {0} ({1})", cache.path, BytesToString(cache.spaceOccupied));

            if (!cache.ClearCache())
            {
                logger.WARNING(LogCAB.COMMON, "Couldn't clear everything, some cache files are in use");
            }
        }
        catch (Exception e)
        {
            logger.ERROR(LogCAB.COMMON, "Could not clear this cache: " + e.Message);
        }
    }

    public static CacheHierarchy GetHierarchy(this Cache cache)
    {
        return new CacheHierarchy(cache);
    }

    public static void FixCorruptedInfoFiles(this Cache cache)
    {
        var report = new System.Text.StringBuilder();
        var hierarchy = cache.GetHierarchy();

        // True makes the search include every subdirectory, not only the root.
        var corrupted = hierarchy.GetCorruptedDirectories(true);

        if (corrupted.Length == 0)
        {
            report.Append($"Looking for corrupted cache directories... OK");
        }
        else
        {
            report.AppendLine($"Looking for corrupted cache directories...\n * {hierarchy.RecursiveInfoFileCount} total \n * {corrupted.Length} corrupted");

            foreach (var directory in corrupted)
            {
                if (directory.RecreateInfoFile())
                {
                    report.AppendLine(" *** [FIXED] - " + SystemIO.Path.Combine(directory.Path, CacheExtensions.INFO_FILENAME));
                }
                else
                {
                    report.AppendLine(" *** [ERROR: COULDN'T RECREATE FILE] - " + SystemIO.Path.Combine(directory.Path, CacheExtensions.INFO_FILENAME));
                }
            }

            // Once the corrupted children are handled, the root's info file is also rebuilt if its
            // path exists; that result is not checked.
            var currentDir = hierarchy.CurrentDirectory;
            if (currentDir.PathExists)
            {
                report.AppendLine(" ** Recreating root __info cache - " + SystemIO.Path.Combine(currentDir.Path, CacheExtensions.INFO_FILENAME));
                currentDir.RecreateInfoFile();
            }
        }

        logger.DEBUG(LogCAB.COMMON, report.ToString());
    }

    /// <summary>
    /// Picks the unit from the floor of the base-1024 logarithm, rounds to one decimal, then puts
    /// the sign back. Example: 1536 gives log ≈ 1.06, so place 1, giving 1.5 and "1.5KB"; -2048
    /// gives "-2KB".
    /// </summary>
    public static string BytesToString(long byteCount)
    {
        string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; //Longs run out around EB
        // Zero is handled first because its logarithm would be negative infinity.
        if (byteCount == 0)
            return "0" + suf[0];
        long bytes = Math.Abs(byteCount);
        int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
        double num = Math.Round(bytes / Math.Pow(1024, place), 1);
        return (Math.Sign(byteCount) * num).ToString() + suf[place];
    }
}
