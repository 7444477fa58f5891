// Stand-in for Unity Addressables' DownloadStatus: how many bytes of an operation's downloads are done.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;
    }
}
