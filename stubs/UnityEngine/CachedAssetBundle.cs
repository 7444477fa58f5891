// Stand-in for Unity's CachedAssetBundle: a bundle's name and version hash in the cache.
namespace UnityEngine
{
    public struct CachedAssetBundle
    {
        public string name { get; set; }
        public Hash128 hash { get; set; }

        public CachedAssetBundle(string name, Hash128 hash)
        {
            this.name = name;
            this.hash = hash;
        }
    }
}
