/*
 * Static maintenance and session actions for the cabinet: resetting devices, wiping logs, game
 * recalls, secure storage and persisted model values, switching profile, entering the operator
 * menu, and uploading screenshots and game-recall archives. clearAll runs the wipe steps in a
 * fixed order, and the log, recall, storage and persister steps each catch and log their own
 * exceptions so one failure does not stop the rest. Unenrolling resets session status and
 * non-identity model values at once. It then queues game-recall removal and the registered
 * unenroll actions onto the Unity main thread, running each action once. Uploads build their URLs
 * from the stored server URL and the current session token.
 */
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.log;
using com.telbeno.cabinet.log;
using com.telbeno.cabinet.model;
using com.telbeno.cabinet.network;
using com.telbeno.cabinet.thread;
using com.telbeno.common.model;
using com.telbeno.common.utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using com.telbeno.hardware;

namespace com.telbeno.cabinet
{
    public static class CabinetHelpers
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetHelpers));
        /// <summary>
        /// Callbacks registered by title and run once on the next clearUnenrollData; titles must be
        /// unique because Dictionary.Add throws on a duplicate key.
        /// </summary>
        private static Dictionary<string, Action> unenrollActions = new();

        public static void resetPrinter()
        {
            Cabinet.HAL.ticketprinter.reset();
        }

        public static void resetBillAcceptor() {
            Cabinet.HAL.billacceptor.reset();
        }

        public static Task<bool> sendDebugLogs(Action<UploadLogProgress> progressCallback = null)
        {
            return UploadLog.uploadLogs(progressCallback);
        }

        public static void changeCabinetLight(CabinetLightEnum lightColor)
        {

        }

        /// <summary>
        /// Order is logs, then game recalls, then secure storage, and last the registry with
        /// ramclear true, so identity and server settings are removed too.
        /// </summary>
        public static void clearAll()
        {
            clearAllLogs();
            clearGameRecall();
            try
            {
                logger.INFO(LogCategory.DATA, "!!!!!!!!!!!!!! CLEARING SECURE STORAGE");
                Cabinet.HAL.storage.clear();
            }
            catch (Exception e)
            {
                logger.EXCEPTION(LogCategory.DATA, e, "FAILED TO CLEAR STORAGE");
            }
            clearRegistry(true);
        }

        public static void clearAllLogs()
        {
            try
            {
                logger.INFO(LogCategory.DATA, "!!!!!!!!!!!!!! CLEARING LOGS - will start new log file " + LoggerFactory.logDirectory);
                // Logging is stopped before its folder is removed, and the finally block restarts
                // it and writes a fresh header even when removal throws, so logging resumes in a
                // new file either way.
                LoggerFactory.stopLogging();
                try
                {
                    FileUtils.removeDirectory(LoggerFactory.logDirectory);
                }
                finally
                {
                    CabinetMain.startUnityLog();
                    CabinetMain.logHeader();
                }
            }
            catch (Exception e)
            {
                logger.EXCEPTION(LogCategory.DATA, e, "FAILED TO CLEAR LOGS");
            }
        }

        public static void clearGameRecall()
        {
            try
            {
                logger.INFO(LogCategory.GAMEPLAY, "!!!!!!!!!!!!!! CLEARING GAME RECALLS");
                // Same folder as CabinetEventLog.gameRecallDirectory, here built by string
                // concatenation.
                FileUtils.removeDirectory(Application.persistentDataPath + "/gamerecall");
            }
            catch (Exception e)
            {
                logger.ERROR(LogCategory.GAMEPLAY, e, "FAILED TO CLEAR GAME RECALLS");
            }
        }

        /// <summary>
        /// The SECURITY audit entry is written before the state change, so the login is recorded
        /// even if entering OPERATOR throws.
        /// </summary>
        public static void goToOperatorMenu()
        {
            LogHelper.saveAuditLogEvent(EventLog.LogType.SECURITY, EventLog.LogCode.LOGIN, "ADMIN KEY LOGIN");
            Cabinet.FSM.Go(CabinetState.OPERATOR);
        }

        public static void defaultOperatorKeyHandler(ControlEvent ctEvt)
        {
            // Only KEY_ON opens the operator menu; any other event type is ignored.
            if (ctEvt.type == ControlEventType.KEY_ON)
            {
                goToOperatorMenu();
            }
        }

        /// <summary>
        /// Always removes enrollment, pending session and ticket confirmation state, voucher
        /// tokens, the security key, the meter flag and site config. With ramclear true it also
        /// removes identity, server and bundle settings plus app name, version and deploy, and
        /// clears the persister; the unenroll path passes false so the cabinet keeps its identity
        /// and server URL.
        /// </summary>
        public static void clearRegistry(bool ramclear)
        {
            Cabinet.model.enrolled.remove();
            Cabinet.model.pendingSession.remove();
            Cabinet.model.pendingSessionPostTicketConfirmation.remove();
            Cabinet.model.lastDropTime.remove();
            Cabinet.model.lastTicketPrintedConfirmedInServer.remove();
            Cabinet.model.lastJackpotTicketPrintedConfirmedInServer.remove();
            Cabinet.model.lastCashoutTicketPrintedConfirmedInServer.remove();
            Cabinet.model.pendingJackpotTicketPrint.remove();
            Cabinet.model.nextJackpotVoucherToken.remove();
            Cabinet.model.nextVoucherToken.remove();
            Cabinet.model.security_key.remove();
            Cabinet.model.metersInitialized.remove();
            Cabinet.model.currentSiteConfig.remove();

            if (ramclear)
            {
                Cabinet.model.serial_number.remove();
                Cabinet.model.harddiskManufacturerSerial.remove();
                Cabinet.model.alias.remove();
                Cabinet.model.serverUrl.remove();
                Cabinet.model.bundlesURLSentByServer.remove();
                Cabinet.model.bundlesDownloadURLs.remove();
                Cabinet.model.app_name.remove();
                Cabinet.model.version.remove();
                Cabinet.model.deploy.remove();
                
                try
                {
                    logger.INFO(LogCategory.MODEL, "!!!!!!!!!!!!!! CLEARING REGISTRY");
                    Cabinet.persister.clear();
                }
                catch (Exception e)
                {
                    logger.ERROR(LogCategory.MODEL, e, "FAILED TO CLEAR REGISTRY");
                }
            }
        }

        public static void changeProfile(string profile)
        {
            Cabinet.model.profile.Value = profile;
        }

        public static String getProfile()
        {
            return Cabinet.model.profile.Value;
        }

        public static void addUnenrollAction(string title, Action action)
        {
            unenrollActions.Add(title, action);
        }

        /// <summary>
        /// Status and model changes run on the calling thread; game-recall removal and the unenroll
        /// actions are queued for the Unity main thread, so they run later, after
        /// clearRegistry(false) has finished.
        /// </summary>
        public static void clearUnenrollData()
        {
            Cabinet.status.session_active = false;
            Cabinet.status.inGame = false;
            Cabinet.status.playStarted = false;
            Cabinet.network.networkManager.cancellAllOperations();
            Cabinet.networkPoll.StopPolling();
            Cabinet.model.updateCredits(0);
            Cabinet.model.session_token = null;

            CabinetUtils.UpdateEnrolledFlag();
            clearRegistry(false);

            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                CabinetHelpers.clearGameRecall();
                foreach(var value in unenrollActions.Values)
                {
                    value();
                }
                // Clearing after the loop means each action registered so far runs exactly once;
                // it must be registered again to run on a later unenroll.
                unenrollActions.Clear();
            });
        }

        internal static void uploadScreenshot(string snapshotFilename)
        {
            // CaptureScreenshot writes the file at the end of the frame, not during this call, so
            // a 5-second timer that repeats by default polls until the file exists.
            ScreenCapture.CaptureScreenshot(snapshotFilename);
            logger.DEBUG(LogCategory.GAMEPLAY, "saving game screenshot into ", snapshotFilename);

            var screenSaveTimer = new System.Timers.Timer(5000);

            screenSaveTimer.Elapsed += (sender, e) =>
            {
                // Timer events fire on a thread-pool thread, not the Unity main thread.
                var thisTimer = sender as System.Timers.Timer;
                if (File.Exists(snapshotFilename))
                {
                    // The timer is stopped first so the upload and delete happen only once; the
                    // file is then deleted right after the upload call returns.
                    thisTimer.Stop();
                    // fire and forget naturally
                    NetworkUtils.compressAndUpload(snapshotFilename, Cabinet.model.serverUrl.Value + "/pt/upload_screen_snapshot/" + Cabinet.model.session_token);
                    screenSaveTimer = null;
                    FileUtils.deleteFile(snapshotFilename);
                }
            };

            screenSaveTimer.Start();
        }

        internal static void sendGamePlayResults(Guid guid)
        {
            // The global game-recall lock is also taken by ScreenSaveToFileThread, so zipping here
            // and work done under that lock there never overlap.
            lock (ScreenSaveToFileThread.GAMERECALL_GLOBAL_LOCK)
            {
                try
                {
                    String dir = CabinetEventLog.getGameRecallDirectory(guid);
                    if (dir == null)
                    {
                        logger.ERROR(LogCategory.GAMEPLAY, "Could not find directory for guid ", guid.ToString());
                        return;
                    }
                    // The folder is created if missing so the zip step always has a folder to
                    // compress.
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    // The archive goes to the system temp folder under a guid-based name, e.g.
                    // game_recall_<guid>.zip, and is uploaded to the endpoint keyed by session
                    // token and guid.
                    String playResultFile = Path.Combine(Path.GetTempPath(), "game_recall_" + guid.ToString() + ".zip");
                    ZipUtils.compressDirectory(dir, playResultFile);

                    NetworkUtils.uploadMultipart(Cabinet.model.serverUrl.Value + $"/pt/upload_game_recall/{Cabinet.model.session_token}/{guid}", playResultFile);
                    FileUtils.deleteFile(playResultFile);
                }
                catch (Exception e)
                {
                    // Any failure in building, zipping or uploading is logged and swallowed, so
                    // callers get no error back.
                    logger.EXCEPTION(LogCategory.GAMEPLAY, e);
                }
            }
        }
    }
}
