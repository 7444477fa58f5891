/*
 * A singleton background worker that, every five minutes, prunes the log directory by file date.
 * It also trims the game recall directory to its 25 newest subdirectories, sparing those that
 * screenshot jobs still use. Start creates the thread only when it is not already running; Stop
 * only clears the flag, so the loop ends after its current sleep.
 */
using com.telbeno.common.log;
using com.telbeno.cabinet.thread;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace com.telbeno.cabinet.fsm
{
    public class FileEraserThread
    {
        /// <summary>
        /// Counts days that have files, not calendar days: with files from ten distinct dates, the
        /// files of the three oldest dates are deleted.
        /// </summary>
        private const int NUMBER_OF_OPERATION_DAYS_TO_KEEP_LOG = 7;
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(FileEraserThread));
        private bool running = false;
        public static FileEraserThread instance = new FileEraserThread();
        Thread eraserThread;
        /// <summary>
        /// 5 * 60 * 1000 = 300000 ms, so there are five minutes between passes.
        /// </summary>
        private int TIME_TO_SLEEP = 5 * 60 * 1000;

        private FileEraserThread()
        {
        }

        public void Start()
        {
            if (!running)
            {
                running = true;
                eraserThread = new Thread(Run);
                eraserThread.IsBackground = true;
                eraserThread.Start();
            }
        }

        public void Stop()
        {
            running = false;
        }

        private void Run()
        {
            while (running)
            {
                deleteLogs(LoggerFactory.logDirectory);
                clearGameRecall(CabinetEventLog.gameRecallDirectory);
                Thread.Sleep(TIME_TO_SLEEP);
            }
        }

        private void clearGameRecall(string gamerecallDirectory)
        {
            try
            {
                if (!Directory.Exists(gamerecallDirectory))
                    Directory.CreateDirectory(gamerecallDirectory);

                string[] userDirectories, screenshotsInUse;
                // The in-use list and the directory listing are both read under
                // GAMERECALL_GLOBAL_LOCK, so they describe the same moment.
                lock (ScreenSaveToFileThread.GAMERECALL_GLOBAL_LOCK)
                {
                    // Each queued or in-progress screenshot path is reduced to its parent
                    // directory, which marks that recall directory as in use.
                    screenshotsInUse = (from x in ScreenSaveToFileThread.Instance.screenshotsInQueueAndBeingProcessedByJobs() select new FileInfo(x).Directory.FullName).ToArray();
                    userDirectories = Directory.GetDirectories(gamerecallDirectory);
                }

                // Both sides are normalized with Path.GetFullPath so Except can match them, and
                // in-use directories never count toward the 25 kept. For example, 30 directories
                // with 2 in use leaves 28 candidates, and the 3 oldest by LastWriteTime are
                // deleted.
                foreach (
                    var recallDir in
                    (from p in userDirectories.Select(x => Path.GetFullPath(x)).Except(screenshotsInUse.Select(x => Path.GetFullPath(x))).ToArray() select new DirectoryInfo(p))
                        .OrderByDescending(d => d.LastWriteTime).Skip(25))
                {
                    try
                    {
                        // The delete is recursive; a failure is ignored, and the directory is
                        // tried again on the next pass.
                        recallDir.Delete(true);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception exception)
            {
                logger.EXCEPTION(LogCategory.SCREEN_CAPTURE, exception, "Failed to remove old gamerecalls");
            }
        }

        private void deleteLogs(string logDirectory)
        {
            if (!Directory.Exists(logDirectory))
                Directory.CreateDirectory(logDirectory);

            //Delete all files until dates older than the limit, this way regardless of rebouts the log retention won't be impacted
            foreach (var grouping in (
                from p in Directory.GetFiles(logDirectory).Select(p => new FileInfo(p)) group p by p.LastWriteTime.Date into g orderby g.Key.Date descending select g)
                .Skip(NUMBER_OF_OPERATION_DAYS_TO_KEEP_LOG))
            {
                foreach (var file in grouping)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
