/*
 * Mutable value snapshot of download progress: item counts, group name, percent and throughput.
 */
namespace com.telbeno.common.bundles
{
    public struct BundlesDownloadProgress
    {
        public int           Count;
        public int           Total;
        public string        Group;
        public int           Percent;
        public long          BytesPerSecond;
    }
}
