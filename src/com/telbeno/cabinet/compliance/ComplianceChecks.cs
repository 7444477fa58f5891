/*
 * Sends the cabinet into its invalid state when secure storage is corrupted or the application
 * files fail their checksum check, and runs the check that decides this. performeChecksumCheck
 * either reports a made-up pass, in debug or hacks-enabled builds with the audio-check setting or
 * the --localbundles argument, or hands the checksum file beside the data folder to HashUtils. The
 * corrupted-storage path records an error first, while the checksum path opens storage just long
 * enough to audit-log the mismatch. Both end by moving the cabinet FSM, dispatching
 * GAME_INVALID_STATE with a screen message and transitioning the game FSM, in that order.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.log;
using com.telbeno.common.hal;
using com.telbeno.common.log;
using com.telbeno.common.storage;
using com.telbeno.common.utils;
using com.telbeno.utils;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace com.telbeno.cabinet.compliance
{
    public class ComplianceChecks
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(ComplianceChecks));

        /// <summary>
        /// One-element buffer shared by every log call in this class, so each call overwrites slot
        /// 0 just before logging.
        /// </summary>
        private static object[] logSingleArg = new object[1];

        public static void markSecureStorageAsCorrupted(string reason, string overrideScreenMessage = "Persistent Memory Not Compliant")
        {
            // The error is recorded before the state change, so the reason is logged even though
            // the cabinet then stops in the invalid state.
            CabinetEventLog.addSecureStorageError(new SecureStorageError(reason));
            goToSecureStorageCorruptedState(overrideScreenMessage);
        }

        public static void goToSecureStorageCorruptedState(string screenMessage)
        {
            Cabinet.FSM.Go(CabinetState.CABINET_INVALID_STATE);
            Cabinet.gameEvents.dispatch<string>(GameEventType.GAME_INVALID_STATE, screenMessage);
            Cabinet.gameFSM.transition(GameState.INVALID_STATE);
        }

        /// <summary>
        /// Reports success through a task started with Task.Factory.StartNew, so onPass arrives
        /// asynchronously, as it would from a real check; onFail is never called on this path.
        /// </summary>
        private static void checksumBypass(Action<HashUtils.ChecksumResult> onPass)
        {
            Task.Factory.StartNew(delegate
            {
                HashUtils.ChecksumResult result = new HashUtils.ChecksumResult
                {
                    success = true
                };
                onPass?.Invoke(result);
            });
        }

        public static void performeChecksumCheck(Action<HashUtils.ChecksumResult> onPass, Action<HashUtils.ChecksumResult> onFail)
        {
            // Stores false when the setting has no value yet, so the read of audioCheck.Value
            // below has a defined value.
            if (!Cabinet.model.audioCheck.exists())
            {
                Cabinet.model.audioCheck.Value = false;
            }

            // All three conditions are required: for example, a debug build with audioCheck set to
            // false skips this branch and goes on to the command-line test.
            if (CabinetMain.Instance != null && (CabinetMain.Instance.gameBuildSettings.hacksEnabled || Debug.isDebugBuild) && Cabinet.model.audioCheck.Value)
            {
                logSingleArg[0] = "Audio check setting enabled";
                logger.INFO(LogCategory.COMPLIANCE, logSingleArg);
                checksumBypass(onPass);
            }
            else if ((Debug.isDebugBuild || (CabinetMain.Instance != null && CabinetMain.Instance.gameBuildSettings.hacksEnabled)) && AppUtils.checkCommandLineArgumentPresence("--localbundles"))
            {
                // Second bypass: a debug or hacks-enabled build started with the --localbundles
                // argument.
                logSingleArg[0] = "Running in editor, disabling checksum test";
                logger.INFO(LogCategory.COMPLIANCE, logSingleArg);
                checksumBypass(onPass);
            }
            else
            {
                // Both paths point at the parent of Application.dataPath: checksum.txt is read
                // from there, and that directory is passed as the root.
                string checkSumFile = Application.dataPath + "/../checksum.txt";
                string checkSumRoot = Application.dataPath + "/../";
                HashUtils.performeChecksumCheck(checkSumFile, checkSumRoot, onPass, onFail);
            }
        }

        public static void goToInvalidChecksumState(string expectedChecksum, string fileChecksum)
        {
            InvalidChecksumError error = new InvalidChecksumError(expectedChecksum, fileChecksum);
            // Storage is opened from the HAL config for the current profile only to write this
            // audit entry; any failure here is logged and swallowed, so the invalid-state
            // transition below still runs.
            try
            {
                string storageHALConfigFile = CabinetHAL.halConfigFile(Cabinet.model.profile.Value);
                IStorage storage = (IStorage)HAL.instantiateHalInterfaceFor("storage", storageHALConfigFile, Cabinet.ioEvents);
                storage.open();
                
                AuditLog auditLog = new AuditLog();
                auditLog.initialize(storage);
                auditLog.auditLogInvalidChecksum(error);
                ((HALInterface)storage).detach(false);
            }
            catch (Exception ex)
            {
                logSingleArg[0] = "COULD NOT INNITIALIZE STORAGE TO STORE CHECKSUM FAIL";
                logger.EXCEPTION(LogCategory.AUDIT, ex, logSingleArg);
            }
            // Same three steps as goToSecureStorageCorruptedState, but with a fixed screen
            // message.
            Cabinet.FSM.Go(CabinetState.CABINET_INVALID_STATE);
            Cabinet.gameEvents.dispatch<string>(GameEventType.GAME_INVALID_STATE, "Application Directory Inconsistent");
            Cabinet.gameFSM.transition(GameState.INVALID_STATE);
        }
    }
}
