// Stand-in for the Dropbox Sync asset's DropboxSync: the cabinet has no Dropbox account here, so
// every upload fails as one without access would.
using System;
using System.Threading;
using System.Threading.Tasks;
using DBXSync;

public class DropboxSync
{
    public static DropboxSync Main { get; } = new DropboxSync();

    public Task<Metadata> UploadFileAsync(string localPath, string dropboxPath, IProgress<TransferProgressReport> progressCallback, CancellationToken cancellationToken)
    {
        return Task.FromException<Metadata>(new UnauthorizedAccessException("No Dropbox access token"));
    }
}
