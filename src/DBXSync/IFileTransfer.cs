using System;
using System.Threading;
using System.Threading.Tasks;

namespace DBXSync
{
    /// <summary>
    /// Interface used to determine a file is being transfered.
    /// </summary>
    public interface IFileTransfer
    {
        /// <summary>
        /// The path to the file on Dropbox.
        /// </summary>
        string DropboxPath { get; }
        /// <summary>
        /// The path to the file on local disk.
        /// </summary>
        string LocalPath { get; }
        /// <summary>
        /// The time/date that this transfer started.
        /// </summary>
        DateTime StartDateTime { get; }
        /// <summary>
        /// The time/date that this transfer ended.
        /// </summary>
        DateTime EndDateTime { get; }
        /// <summary>
        /// The transfer progress information.
        /// </summary>
        TransferProgressReport Progress { get; }
        /// <summary>
        /// The callback to report progress to.
        /// </summary>
        Progress<TransferProgressReport> ProgressCallback { get; }
        /// <summary>
        /// The completion status for this transfer.
        /// </summary>
        TaskCompletionSource<Metadata> CompletionSource { get; }
        /// <summary>
        /// The cancellation token used to cancel the transfer.
        /// </summary>
        CancellationToken CancellationToken { get; }

        /// <summary>
        /// Executes the file transfer.
        /// </summary>
        /// <returns>Returns the metadata for the transfered file.</returns>
        Task<Metadata> ExecuteAsync();
        /// <summary>
        /// Cancels the transfer.
        /// </summary>
        void Cancel();
        /// <summary>
        /// Sets the end date time for this transfer.
        /// </summary>
        /// <param name="dateTime">The date and time to set.</param>
        void SetEndDateTime(DateTime dateTime);
    }
}
