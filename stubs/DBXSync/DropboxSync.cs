// Stand-in for the Dropbox Sync asset's DropboxSync: Dropbox can't be reached from here, so every
// upload fails, as one without access would.
using System;
using System.Threading;
using System.Threading.Tasks;
using DBXSync;

public class DropboxSync
{
    public static DropboxSync Main { get; } = new DropboxSync();

    private string accessToken;

    public void configureAcessToken(string token)
    {
        accessToken = token;
    }

    public Task<Metadata> UploadFileAsync(string localPath, string dropboxPath, IProgress<TransferProgressReport> progressCallback, CancellationToken cancellationToken)
    {
        return Task.FromException<Metadata>(accessToken == null
            ? new UnauthorizedAccessException("No Dropbox access token")
            : new System.Net.WebException("Dropbox cannot be reached"));
    }
}
