// Stand-in for Unity Addressables' AssetBundleRequestOptions: a bundle location's name and hash.
namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public class AssetBundleRequestOptions
    {
        public string BundleName { get; set; }
        public string Hash { get; set; }
    }
}
