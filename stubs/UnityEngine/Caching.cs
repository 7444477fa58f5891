// Stand-in for Unity's Caching: the bundle caches, by default a folder under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Caching
    {
        static readonly List<Cache> caches = new List<Cache>();
        static Cache? writing;

        public static bool ready { get { return true; } }

        public static Cache defaultCache
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "UnityCache");
                Directory.CreateDirectory(path);
                return new Cache { path = path };
            }
        }

        public static Cache currentCacheForWriting
        {
            get { return writing ?? defaultCache; }
            set { writing = value; }
        }

        public static Cache AddCache(string cachePath)
        {
            var cache = new Cache { path = cachePath };
            if (cache.valid && !caches.Contains(cache)) caches.Add(cache);
            return cache;
        }

        /// <summary>An added cache for the path; a cache that is not valid when none was added.</summary>
        public static Cache GetCacheByPath(string cachePath)
        {
            foreach (var cache in caches)
                if (cache.path == cachePath) return cache;
            return new Cache();
        }

        public static bool IsVersionCached(CachedAssetBundle cachedBundle)
        {
            return Directory.Exists(VersionPath(cachedBundle));
        }

        /// <summary>Refreshes the cached version's last-used time.</summary>
        public static bool MarkAsUsed(CachedAssetBundle cachedBundle)
        {
            if (!IsVersionCached(cachedBundle)) return false;
            Directory.SetLastWriteTimeUtc(VersionPath(cachedBundle), System.DateTime.UtcNow);
            return true;
        }

        static string VersionPath(CachedAssetBundle cachedBundle)
        {
            return Path.Combine(currentCacheForWriting.path, cachedBundle.name ?? "", cachedBundle.hash.ToString());
        }
    }
}
