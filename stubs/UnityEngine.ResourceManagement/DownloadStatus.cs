// Stand-in for Unity Addressables' DownloadStatus: how many bytes of an operation's downloads are done.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;

        /// <summary>The share of the bytes downloaded, 0 to 1; 1 once done, and 0 before that when there is nothing to download.</summary>
        public float Percent
        {
            get { return IsDone ? 1f : TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : 0f; }
        }
    }
}
