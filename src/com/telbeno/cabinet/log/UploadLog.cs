/*
 * Gathers the cabinet's diagnostic files into one zip archive and uploads it to a remote folder.
 * While it runs it reports progress through one shared UploadLogProgress object. uploadLogs runs
 * the phases in order: it creates the temporary folder, runs an external event-log exporter, then
 * zips the files on a worker thread. It then uploads the zip with up to three attempts and deletes
 * the temporary folder. The zip step collects the log directory, the ramclear data, the player
 * logs and zipped crash dumps. Progress raised off the main thread is queued to the Unity main
 * thread before the callback runs.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using UnityEngine;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using DBXSync;
using System.Collections.Generic;
using com.telbeno.common.log;
using com.telbeno.cabinet.model;
using System.Linq;

namespace com.telbeno.cabinet.log
{
/// <summary>
/// One instance is created per upload and changed in place, so every callback receives the same
/// object with its current values.
/// </summary>
public class UploadLogProgress
{
    public enum UploadLogPhase
    {
        STARTING,
        GENERATING_WINDOWS_EVENT_LOGS,
        COMPRESSING_FILES,
        UPLOADING,
        FINISHED,
        CLEANING,
    }
    public UploadLogPhase phase;
    /// <summary>
    /// Starts as an empty report so readers see zero progress before any upload report arrives.
    /// </summary>
    private TransferProgressReport _progressReport = new TransferProgressReport(0, 0);
    public String ProgressMessage { get; internal set; }
    public String Error { get; internal set; }
    public TransferProgressReport ProgressReport { get => _progressReport; internal set => _progressReport = value; }
    public bool Finished { get; internal set; }

    /// <summary>
    /// ProgressMessage becomes "Error" even when errorMessage is null. The upload loop calls it
    /// with null only to clear Error before each attempt.
    /// </summary>
    public void setupError(string errorMessage)
    {
        ProgressMessage = "Error";
        Error = errorMessage;
    }
}

public class UploadLog : MonoBehaviour
{
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(UploadLog));

    /// <summary>
    /// Zips every file found recursively under the existing directories, then each extra file that
    /// exists. Entry names are taken relative to basePath. Any exception is logged and not
    /// rethrown, so a caller cannot tell a failed zip from a good one. Empty or missing paths are
    /// skipped because Directory.Exists and File.Exists return false for them.
    /// </summary>
    static void compressDirectory(string basePath, string[] directoryPaths, string OutputFilePath, int CompressionLevel = 9, string[] extraFilenames = null, Action<String> callback = null)
    {
        try
        {
            var filenames = new System.Collections.Generic.List<string>();
            foreach(var directoryPath in directoryPaths) {
                if(Directory.Exists(directoryPath)) {
                    filenames.AddRange(Directory.GetFiles(directoryPath, "*.*", SearchOption.AllDirectories));
                }
            }
            // File.Create overwrites any zip that already has this name.
            using (ZipOutputStream OutputStream = new ZipOutputStream(File.Create(OutputFilePath)))
            {
                OutputStream.SetLevel(CompressionLevel);
                byte[] buffer = new byte[4096];
                int i=0;
                foreach (string file in filenames)
                {
                    i++;
                    // The counter over filenames.Count drives both the log line and the callback.
                    // For example, with 12 files the third message is "Zipping FILES (3/12)".
                    logger.DEBUG(LogCategory.CABINET_SCRIPT, $"Zipping FILES ({i}/{filenames.Count})");
                    logger.INFO(LogCategory.CABINET_SCRIPT, "Compressing: " + file);
                    callback?.Invoke($"Zipping FILES ({i}/{filenames.Count})");
                    compressFile(basePath, OutputStream, buffer, file);
                }
                i=0;
                if (extraFilenames != null)
                {
                    foreach (string file in extraFilenames)
                    {
                        if (File.Exists(file))
                        {
                            // This counter counts only extra files that exist, but it is shown
                            // against the full array length. The callback is not invoked for extra
                            // files.
                            i++;
                            logger.DEBUG(LogCategory.CABINET_SCRIPT, $"Zipping EXTRAFILES ({i}/{extraFilenames.Length})");
                            logger.INFO(LogCategory.CABINET_SCRIPT, "Compressing: " + file);
                            compressFile(basePath, OutputStream, buffer, file);
                        }
                    }
                }

                // Finish writes the zip's central directory. Without it the archive cannot be
                // read.
                OutputStream.Finish();
                OutputStream.Close();
                logger.INFO(LogCategory.CABINET_SCRIPT, "Files successfully compressed");
            }
        }
        catch (Exception ex)
        {
            logger.EXCEPTION(LogCategory.CABINET_SCRIPT, ex);
        }

    }
    /// <summary>
    /// The entry name is whatever follows basePath in the file's full path. For example, base
    /// "C:\app" and file "C:\app\logs\a.log" give "\logs\a.log". This assumes the file lies under
    /// basePath.
    /// </summary>
    static void compressFile(string basePath, ZipOutputStream OutputStream, byte[] buffer, string file)
    {
        basePath = System.IO.Path.GetFullPath(basePath);
        file = System.IO.Path.GetFullPath(file);
        ZipEntry Entry = new ZipEntry(file.Substring(basePath.Length));
        // Every entry is stamped with the time of zipping, not the file's own modification time.
        Entry.DateTime = DateTime.Now;
        OutputStream.PutNextEntry(Entry);
        // FileShare.ReadWrite lets files that are still being written, such as active logs, be
        // opened and copied.
        using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (BinaryReader Reader = new BinaryReader(fs))
        {
            int count;
            // Copies in chunks of the buffer's size until Read returns 0.
            do
            {
                count = Reader.Read(buffer, 0, buffer.Length);
                OutputStream.Write(buffer, 0, count);
            } while (count > 0);
        }
    }


    /// <summary>
    /// Holds only the local zip. cleanupAndRestartLogging deletes it with all its contents.
    /// </summary>
    private static string tmpDirectory {
        get {
            return Application.persistentDataPath + "/tmp";
        }
    }

    /// <summary>
    /// Returns false when the temporary folder cannot be created or when zipping throws; both paths
    /// clean up first. Otherwise it returns true after cleanup. The progress callback is invoked
    /// directly from this method, and through the main-thread dispatcher from inside the worker
    /// task.
    /// </summary>
    public static async Task<bool> uploadLogs(Action<UploadLogProgress> progressCallback = null)
    {
        var progress = new UploadLogProgress ();
        progress.phase = UploadLogProgress.UploadLogPhase.STARTING;
        progress.ProgressMessage = "Starting upload";
        progressCallback?.Invoke(progress);

        logger.INFO(LogCategory.CABINET_SCRIPT, "Started Uploading");

        if(!Directory.Exists(tmpDirectory)) {
            Directory.CreateDirectory (tmpDirectory);
            // The folder is checked again after creation, so a failed create stops the upload
            // before any work is done.
            if(!Directory.Exists(tmpDirectory)) {
                UnityEngine.Debug.LogError("Failed create temp folder " + tmpDirectory);
                cleanupAndRestartLogging ();
                return false;
            }
        }

        progress.phase = UploadLogProgress.UploadLogPhase.GENERATING_WINDOWS_EVENT_LOGS;
        // The pattern uses dots in the time part, so the timestamp is safe to use in a file name.
        // The same stamp names both the local zip and the remote zip.
        string timeStampString = DateTime.Now.ToString ("yyyy-MM-dd-HH.mm.ss");

        logger.INFO (LogCategory.CABINET_SCRIPT, "Exporting event logs");
        progress.ProgressMessage = "exporting event logs";
        // This runs synchronously and waits for the exporter to exit. Its failures are only
        // logged, so the upload goes on without the event logs.
        executeEventlogsExporter (Path.Combine(LoggerFactory.logDirectory, "eventlogs"));

        progress.phase = UploadLogProgress.UploadLogPhase.COMPRESSING_FILES;
        logger.INFO (LogCategory.CABINET_SCRIPT, "Zipping");
        // The remote name is prefixed with the cabinet serial number, so uploads from different
        // cabinets do not collide in the shared folder.
        var zipfileName = Cabinet.model.serial_number.Value + '-' + timeStampString + ".zip";
        var zipLocalFileName = tmpDirectory + '/' + timeStampString + ".zip";

        var cabinetAppDataDirectory = Application.persistentDataPath ?? "";

        // Zipping runs on a thread-pool thread, so callbacks from inside it are queued to the
        // Unity main thread instead of being called directly. A false result means the catch below
        // has already reported the error and cleaned up.
        if(! await Task.Run( () => {
            try {
                progress.ProgressMessage = "compressing log directory";

                UnityMainThreadDispatcher.Instance().Enqueue(() => {
                    progressCallback?.Invoke(progress);
                });

                // The crash folder is reached by going up one level from the ApplicationData
                // special folder into the local Temp folder.
                string crashpaddir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "../Local/Temp/TelbeNo/cabinet/Crashes");
                var zippedCrashesDir = Path.Combine(cabinetAppDataDirectory, "crashes.zip");
                if(Directory.Exists(crashpaddir)) {
                    // Crash dumps are zipped recursively into crashes.zip in the app data folder,
                    // outside tmp. That zip is then added as an extra file.
                    new FastZip().CreateZip(zippedCrashesDir, crashpaddir, true, null);
                }

                // If there is no ramclear folder or no file in it, this becomes an empty string,
                // which the zip step skips.
                var lastramclearlog = getLastRamClearLog(cabinetAppDataDirectory) ?? "";

                string[] extraFilenames = {
                    cabinetAppDataDirectory + "/Player.log",
                    cabinetAppDataDirectory + "/Player-prev.log",
                    zippedCrashesDir,
                    lastramclearlog,
                };
                var lastramclear = getLastRamClearDirectory(cabinetAppDataDirectory) ?? "";
                // Empty strings in this array stand for missing folders and are skipped by
                // compressDirectory.
                string[] paths = {
                    LoggerFactory.logDirectory,
                    lastramclear,
                    Directory.Exists(Path.Combine(cabinetAppDataDirectory, "ramclear")) ? Path.Combine(cabinetAppDataDirectory, "ramclear") : "",
                };
                // Using the app data folder as the base keeps entry names relative to it.
                compressDirectory(cabinetAppDataDirectory, paths, zipLocalFileName, extraFilenames: extraFilenames, callback: (string message) => {
                    progress.ProgressMessage = message;
                    UnityMainThreadDispatcher.Instance().Enqueue(() => {
                        progressCallback?.Invoke(progress);
                    });
                });
            } catch( Exception e)
            {
                progress.setupError ("Failed zip file");
                UnityMainThreadDispatcher.Instance ().Enqueue (() => {
                    progressCallback?.Invoke(progress);
                });
                logger.EXCEPTION (LogCategory.CABINET_SCRIPT, e, "Error zipping file");
                cleanupAndRestartLogging ();
                return false;
            }

            return true;
        })) {
            return false;
        }

        progress.phase = UploadLogProgress.UploadLogPhase.UPLOADING;
        string uploadFolder = "/Cabinet-Debug-logs";
        logger.WARNING(LogCategory.CABINET_SCRIPT, "Uploading to " + uploadFolder + "/" + zipfileName);
        // With 2 retries the upload runs at most three times. Attempt 1 fails, so retriesLeft
        // drops to 1 and the loop waits 10 s. Attempt 2 fails, so it drops to 0 and the loop waits
        // again. When attempt 3 fails, finished is set to true and the loop ends.
        int retriesLeft = 2;
        bool finished = false;
        do
        {
            // Clears the previous attempt's error before the next try.
            progress.setupError(null);
            finished = await sendLogsToDropbox(progressCallback, progress, zipfileName, zipLocalFileName, uploadFolder);
            if(!finished)
            {
                // After the last failed attempt the loop still ends, so control goes on to cleanup
                // while the error stays in progress.Error.
                finished = retriesLeft == 0;
                if (!finished)
                {
                    progress.setupError("Error sending logs. Retrying");
                    UnityMainThreadDispatcher.Instance().Enqueue(() => {
                        progressCallback?.Invoke(progress);
                    });
                    retriesLeft--;
                    logger.WARNING(LogCategory.CABINET_SCRIPT, "retrying upload logs to dropbox", uploadFolder, "/", zipfileName);
                    await Task.Delay(10000);
                }
            }
        } while (!finished);
        
        progress.phase = UploadLogProgress.UploadLogPhase.CLEANING;
        progress.ProgressMessage = "Cleaning up temporary files";
        progressCallback?.Invoke(progress);

        cleanupAndRestartLogging ();
        progress.phase = UploadLogProgress.UploadLogPhase.FINISHED;
        progress.ProgressMessage = "Finished";
        progress.Finished = true;
        progressCallback?.Invoke(progress);

        return true;
    }

    /// <summary>
    /// Returns true once the upload call completes. Any exception is logged and also recorded in
    /// progress, where a cancellation is kept apart from other errors, and the method returns false
    /// so the caller can retry.
    /// </summary>
    private static async Task<bool> sendLogsToDropbox(Action<UploadLogProgress> progressCallback, UploadLogProgress progress, string zipfileName, string zipLocalFileName, string uploadFolder)
    {
        try
        {
            var cancellation = new System.Threading.CancellationTokenSource();
            // Progress reports are logged and copied into the shared progress object, and only
            // while the application is playing.
            var result = await DropboxSync.Main.UploadFileAsync(zipLocalFileName, uploadFolder + "/" + zipfileName, new Progress<DBXSync.TransferProgressReport>((DBXSync.TransferProgressReport report) => {
                if(Application.isPlaying) {
                    logger.INFO(LogCategory.CABINET_SCRIPT, "Uploading file ", report.progress, "% ", report.bytesPerSecondFormatted);
                    progress.ProgressMessage = "Uploading file";
                    progress.ProgressReport = report;
                    progressCallback?.Invoke(progress);
                }
            }), cancellation.Token);
            logger.WARNING (LogCategory.CABINET_SCRIPT, "Upload completed: ", result);
            cancellation = null;
        }
        catch(Exception e)
        {
            if (e is OperationCanceledException) {
                logger.ERROR(LogCategory.CABINET_SCRIPT, "Upload cancelled");
                progress.setupError("Upload cancelled");
                progressCallback?.Invoke(progress);
            } else {
                logger.EXCEPTION(LogCategory.CABINET_SCRIPT, e);
                progress.setupError("An unexpected error has ocurred");
                progressCallback?.Invoke(progress);
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the newest file directly inside ramclear, judged by creation time. It returns null
    /// when the folder is missing or empty.
    /// </summary>
    static string getLastRamClearLog(string cabinetAppDataDirectory) {
        var ramClearDir = Path.Combine(cabinetAppDataDirectory, "ramclear");
        if (!Directory.Exists(ramClearDir)) {
            return null;
        }

        var files = Directory.GetFiles(ramClearDir);
        return files.OrderBy(file => File.GetCreationTime(file)).LastOrDefault();
    }

    /// <summary>
    /// Returns the newest subdirectory of ramclear, judged by creation time. It returns null when
    /// the folder is missing or has no subdirectories.
    /// </summary>
    static string getLastRamClearDirectory(string cabinetAppDataDirectory) {
        var ramClearDir = Path.Combine(cabinetAppDataDirectory, "ramclear");

        if (!System.IO.Directory.Exists(ramClearDir)) {
            return null;
        }

        var directories = Directory.GetDirectories(ramClearDir);

        return directories.OrderBy(dir => Directory.GetCreationTime(dir)).LastOrDefault();
    }

    /// <summary>
    /// Called on every exit path after the temporary folder check. A failed delete is logged and
    /// does not stop the caller.
    /// </summary>
    static void cleanupAndRestartLogging() {
        try {
            if (System.IO.Directory.Exists (tmpDirectory)) {
                System.IO.Directory.Delete (tmpDirectory, true);
            }
        } catch (Exception) {
            logger.ERROR(LogCategory.CABINET_SCRIPT, "Failed to remove tmp folder");
        }

        GC.Collect ();
    }

    static void executeEventlogsExporter (string path)
    {
        try {
            // The exporter receives the output folder as its only argument and runs hidden, with
            // no console window.
            Process process = new Process () { StartInfo = {
                FileName = Application.streamingAssetsPath + "\\Tools\\eventlogs-exporter\\netcoreapp3.1\\EventLogsExporter.exe",
                Arguments = path,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
                }
            };
            process.Start ();
            process.WaitForExit();
        } catch (Exception e) {
            logger.ERROR (LogCategory.CABINET_SCRIPT, "Failed to run eventlogs exporter");
            logger.ERROR (LogCategory.CABINET_SCRIPT, e.Message);
            logger.ERROR (LogCategory.CABINET_SCRIPT, e.StackTrace);
        }
    }
}

}
