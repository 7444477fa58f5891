/*
 * Drives a bill acceptor through ID003Wrapper native calls on a background worker thread, turning
 * device status codes into BillAcceptorStatus values and IOEventManager dispatches. attach starts
 * the thread in recovery mode, so the first loop pass opens a link by trying each configured
 * acceptor until one passes the status, version and boot-version checks. The public command
 * methods (reset, returnBill, acceptEscrow, holdBill, enable) only set fields, and the worker loop
 * acts on them before it syncs the inhibit setting and polls status about every 50 ms. Most
 * wrapper calls run inside lock(this), so the worker and the isEnabled getter do not interleave on
 * the handle. A failed poll, or a rejection that lasts over 5 s, sends the loop back into recovery
 * mode.
 */
using System;
using com.telbeno.common;
using com.telbeno.common.log;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.billacceptor;
using System.Threading;
using System.Text;
using UnityEngine.Profiling;

namespace com.telbeno.hardware.billacceptor
{
    /// <summary>
    /// One instance owns one native handle and one worker thread. The event manager and the
    /// reported status are static, so all instances share them.
    /// </summary>
    public class AdvantechBillAcceptor : IBillAcceptor
    {
        private static ILog logger = LoggerFactory.getLogger(typeof(AdvantechBillAcceptor));

        /// <summary>
        /// Raw result that internalGetStatus answers with a device reset and up to three more
        /// status attempts.
        /// </summary>
        private const int STATUS_TIMEOUT_RESULT = 0x10000006;

        private CommonBillacceptor.BillAcceptorConfig _config;
        /// <summary>
        /// Loop condition for OnHandle. attach sets it and detach clears it.
        /// </summary>
        bool running = true;
        /// <summary>
        /// Static, so calling initialize on any instance replaces the dispatch target for every
        /// instance.
        /// </summary>
        static IOEventManager _eventManager;
        /// <summary>
        /// Last status dispatched to listeners. status() returns it unless recovery mode is active.
        /// </summary>
        static BillAcceptorStatus currentStatus = BillAcceptorStatus.NONE;
        /// <summary>
        /// Filled by id003_open_link and passed to every later wrapper call, including close_link
        /// in disconnect and detach.
        /// </summary>
        int handle;
        Thread thread;
        /// <summary>
        /// The wrapper fills these buffers with the device version text. tryConnection matches the
        /// boot version against the configured substrings.
        /// </summary>
        private byte[] _version = new byte[1024];
        private byte[] _bootVersion = new byte[1024];
        private bool barcodeSupported = false;
        private CommonBillacceptor.BillAcceptorConfigItem connectedConfig;
        /// <summary>
        /// Reused by every poll in OnHandle and overwritten by internalGetStatus.
        /// </summary>
        private ID003Enums.DG_ID003_STATUS tmpStatus;
        /// <summary>
        /// Set when the device reports escrow, then dispatched again as the stacked amount when
        /// VEND_VALID is acknowledged.
        /// </summary>
        private int currentBillValue;
        /// <summary>
        /// While true, each loop pass only reconnects and resets, and status() reports
        /// ERROR_GENERIC.
        /// </summary>
        private bool isRecoveryMode = false;
        private bool inRejectingState = false;
        /// <summary>
        /// Start of the current REJECTING or RETURNING state. If the status code then stays
        /// unchanged for over 5000 ms, the loop enters recovery mode.
        /// </summary>
        private DateTime rejectingStartTime;
        /// <summary>
        /// Written by internalGetStatus. It is true when the polled status code differs from
        /// lastInternalStatus.
        /// </summary>
        private bool statusChanged = false;
        private ID003Enums.DG_ID003_STATUS lastInternalStatus;
        /// <summary>
        /// Request flags that the public methods set and the worker loop clears before acting.
        /// Several requests between two passes therefore run the action once.
        /// </summary>
        private bool resetRequested = false;
        private bool returnRequested = false;
        private bool acceptEscrowRequested = false;
        private bool holdBillRequested = false;
        private Action<string> _debugStatusCallback;

        /// <summary>
        /// The type that the cfg passed to initialize is cast to.
        /// </summary>
        public Type configClass
        {
            get => typeof(CommonBillacceptor.BillAcceptorConfig);
        }

        public bool isEnabled
        {
            // Reads the inhibit byte from the device under the lock. Any non-zero byte counts as
            // enabled.
            get
            {
                lock (this)
                {
                    try
                    {
                        byte[] inhibitSettings = new byte[] { 0 };
                        ID003Wrapper.id003_get_inhibit_settings(handle, inhibitSettings);
                        return inhibitSettings[0] != 0;
                    }
                    catch (Exception e)
                    {
                        // Any exception, such as during a reset, is reported as disabled instead
                        // of being thrown.
                        logger.WARNING(LogCategory.BILLIO, "Failed to get billacceptor status. Could be resetting or busy, will consider disabled");
                        return false;
                    }
                }
            }
        }

        public string capturePort
        {
            get
            {
                if (connectedConfig == null) return "";
                // Pulls a value out of the connected init string. For example,
                // "x:port=COM3,baud=9600" splits on ':' to "port=COM3,baud=9600", on ',' to
                // "port=COM3", and on '=' to "COM3".
                return connectedConfig.init.Split(':')[1].Split(',')[0].Split('=')[1];
            }
        }

        public bool isBarcodeSupported {get {return barcodeSupported;}}
        /// <summary>
        /// The acceptor entry that tryConnection accepted.
        /// </summary>
        public object selectedConfigItem { get; private set; }

        /// <summary>
        /// Must run before attach, because tryConnection iterates _config.acceptors and the loop
        /// dispatches through _eventManager.
        /// </summary>
        public void initialize(IOEventManager eventManager, object cfg)
        {
            _config = (CommonBillacceptor.BillAcceptorConfig)cfg;
            _eventManager = eventManager;
        }

        /// <summary>
        /// Tries the configured acceptors in order and keeps the first that opens, answers status,
        /// reports both versions and passes the boot-version check. Each failure or exception
        /// closes the link and moves to the next entry. It returns false if none passes, including
        /// an empty list.
        /// </summary>
        private bool tryConnection()
        {

            foreach (var item in _config.acceptors)
            {

                logger.DEBUG(LogCategory.BILLIO, $"Trying to connect to {item.name}");
                try
                {
                    int result = 0;

                    lock (this)
                    {
                        // The entry's init string selects the link, and on success handle points
                        // at it.
                        result = ID003Wrapper.id003_open_link(item.init, out handle);
                    }
                    if (!isSuccess(result))
                    {
                        logger.ERROR(LogCategory.BILLIO, $"Failed to initialize billacceptor. code: {result}");
                        disconnect();
                        continue;
                    }

                    // Short pause between opening the link and the first status query.
                    Thread.Sleep(150);
                    // This local shadows the static currentStatus. The log and the dispatch below
                    // therefore use the device's raw status struct, not the BillAcceptorStatus
                    // field.
                    ID003Enums.DG_ID003_STATUS currentStatus = new ID003Enums.DG_ID003_STATUS();
                    // Besides reading status, this may reset the device on timeout, and it records
                    // lastInternalStatus and statusChanged.
                    result = internalGetStatus(ref currentStatus);


                    if (!isSuccess(result))
                    {
                        logger.ERROR(LogCategory.BILLIO, $"Failed to get billacceptor status. code: {result}");
                        disconnect();
                        continue;
                    }
                    lock (this)
                    {
                        result = ID003Wrapper.id003_get_version(handle, _version, _version.Length);
                    }

                    if (!isSuccess(result))
                    {
                        logger.ERROR(LogCategory.BILLIO, $"Could not get Version");
                        disconnect();
                        continue;
                    }
                    lock (this)
                    {
                        result = ID003Wrapper.id003_get_boot_version(handle, _bootVersion, _bootVersion.Length);
                    }

                    if (!isSuccess(result))
                    {
                        logger.ERROR(LogCategory.BILLIO, $"Could not get Boot Version");
                        disconnect();
                        continue;
                    }

                    bool statusCheck = false;
                    // statuscheck is a comma list with empty entries dropped. For example, "A, B,"
                    // gives "A" and " B", and each is trimmed before matching.
                    string[] allowedSubstrings = item.statuscheck.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (allowedSubstrings.Length == 0)
                    {
                        // No substrings specified, so any version is acceptable
                        statusCheck = true;
                    }
                    else
                    {
                        // NUL padding is not removed here, unlike getBootVersion. Contains still
                        // finds a substring inside the text part.
                        string bootVersion = Encoding.ASCII.GetString(_bootVersion).Trim();
                        if (!string.IsNullOrEmpty(bootVersion))
                        {
                            foreach (var substring in allowedSubstrings)
                            {
                                string trimmedSubstring = substring.Trim();
                                if (bootVersion.Contains(trimmedSubstring))
                                {
                                    statusCheck = true;
                                    break;
                                }
                                logger.DEBUG(LogCategory.HALBBNV, $"string '{trimmedSubstring}' not found in billacceptor version '{bootVersion}'");
                            }
                        }
                    }

                    // Rejected when substrings were configured and none matched, or when the boot
                    // version was empty.
                    if (!statusCheck)
                    {
                        disconnect();
                        continue;
                    }

                    selectedConfigItem = item;
                    logger.DEBUG(LogCategory.HALBBNV, "FOUND BILLACCEPTOR " + item.name);
                    logger.DEBUG(LogCategory.BILLIO, $"Current bill acceptor status: {currentStatus.StatusCode} - Version: {getVersion()} - Boot: {getBootVersion()}");
                    connectedConfig = item;
                    ID003Constants.DGI003_STATUS statusCode = (ID003Constants.DGI003_STATUS)currentStatus.StatusCode;
                    // A bill already stacked or vend-valid at connect time is dispatched at once
                    // with the status data byte.
                    if (statusCode == ID003Constants.DGI003_STATUS.STATUS_VEND_VALID || statusCode == ID003Constants.DGI003_STATUS.POWER_BILL_IN_STACKER)
                    {
                        _eventManager.dispatch(IOEventType.BILLACCEPTOR_BILLINSTACKER, currentStatus.Data);
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // Exceptions from any wrapper call in this attempt end up here, and the loop
                    // moves on to the next entry.
                    logger.EXCEPTION(LogCategory.BILLIO, e, "Failed to connect");
                    disconnect();
                    continue;
                }


            }
            return false;
        }

        public bool isAttached { get => !isRecoveryMode; }

        private void tryToEnableBarcodeSupport()
        {
            // Cleared first, so any failed step below leaves barcodes reported as unsupported.
            barcodeSupported = false;
            ID003Enums.DG_ID003_BARCODE_FORMAT format = new ID003Enums.DG_ID003_BARCODE_FORMAT { Format = 1, Width = 18 };
            // Sets the barcode format, clears the currency inhibit and reads it back. Barcodes
            // count as supported only when all three calls succeed and the barcode inhibit bit is
            // clear in the byte read back.
            int result = ID003Wrapper.id003_set_barcode_format(handle, ref format);
            if (isSuccess(result))
            {
                result = ID003Wrapper.id003_set_currency_inhibit(handle, 0);
                if (isSuccess(result))
                {
                    byte[] currencyInhibits = new byte[] { 0 };
                    result = ID003Wrapper.id003_get_currency_inhibit(handle, currencyInhibits);
                    if (isSuccess(result)) barcodeSupported = (currencyInhibits[0] & ID003Constants.DGID003_FLAG_BARCODE_INHIBIT) == 0;
                    else logger.ERROR(LogCategory.BILLIO, "Failed to get barcode status.");
                }
                else logger.ERROR(LogCategory.BILLIO, "Failed to Enable barcode.");
            }
            else logger.ERROR(LogCategory.BILLIO, "Failed to set barcode format.");

            if (!barcodeSupported) logger.ERROR(LogCategory.BILLIO, "Barcode Unsupported. Will continue.");
        }

        /// <summary>
        /// Closes the link, then probes status to see whether the handle still answers. It repeats
        /// while the probe succeeds, up to three tries.
        /// </summary>
        private void disconnect()
        {
            int result = 0;
            int tries = 0;
            do
            {
                try
                {
                    // Reset on each try, so an exception leaves 0, which isSuccess accepts. Three
                    // tries that all throw therefore loop three times.
                    result = 0;
                    lock (this)
                    {
                        ID003Wrapper.id003_close_link(handle);
                    }
                    Thread.Sleep(80);
                    lock (this)
                    {
                        ID003Enums.DG_ID003_STATUS currentStatus = new ID003Enums.DG_ID003_STATUS();
                        result = ID003Wrapper.id003_get_status(handle, ref currentStatus);
                    }
                }
                catch (Exception)
                {
                }
                tries++;
            } while (isSuccess(result) && tries < 3);
        }

        /// <summary>
        /// Closes any existing link before scanning the acceptor list again.
        /// </summary>
        private bool retryLink()
        {
            disconnect();
            return tryConnection();
        }
        /// <summary>
        /// Worker loop. Each pass runs recovery, then reset, return, escrow accept and hold
        /// requests, then the inhibit sync, then a status poll, then a 50 ms sleep.
        /// </summary>
        void OnHandle()
        {
            var profile = CustomSampler.Create("Advantech Bill Acceptor");
            try
            {
            while (running)
            {
                if (isRecoveryMode)
                {
                    // The reset and the 2.5 s wait run even when reconnecting failed, and the next
                    // pass tries again.
                    if (retryLink())
                    {
                        logger.DEBUG(LogCategory.BILLIO, "Recovery mode finished. will try reset");
                        isRecoveryMode = false;
                    }
                    Thread.Sleep(500);
                    internalReset();
                    Thread.Sleep(2500);
                    continue;
                }

                if (resetRequested)
                {
                    resetRequested = false;
                    internalReset();
                }

                if (returnRequested)
                {
                    returnRequested = false;
                    byte answectBytes = 0x00;
                    int result = 0;
                    lock (this)
                    {
                        result = ID003Wrapper.id003_return(handle, ref answectBytes);
                    }
                    // Success needs both a zero result and an ACK answer byte.
                    if (!isSuccess(result, answectBytes))
                    {
                        _eventManager.dispatch(IOEventType.BILLACCEPTOR_ERROR_RETURNING);
                    }
                }
                if (acceptEscrowRequested)
                {
                    acceptEscrowRequested = false;
                    byte answectBytes = 0x00;
                    int result = 0;
                    lock (this)
                    {
                        result = ID003Wrapper.id003_stack_1(handle, ref answectBytes);
                    }
                    // Either outcome of the stack command is dispatched, so listeners hear whether
                    // the escrowed bill was accepted.
                    if (isSuccess(result, answectBytes))
                    {
                        _eventManager.dispatch(IOEventType.BILLACCEPTOR_ESCROW_ACCEPTED);
                    }
                    else
                    {
                        _eventManager.dispatch(IOEventType.BILLACCEPTOR_ERROR_ESCROW_ACCEPT);
                    }
                }
                if (holdBillRequested)
                {
                    holdBillRequested = false;
                    byte answectBytes = 0x00;
                    int result = 0;
                    lock (this)
                    {
                        result = ID003Wrapper.id003_hold(handle, ref answectBytes);
                    }
                    if(!isSuccess(result, answectBytes))logger.DEBUG(LogCategory.BILLIO, "Hold Bill Failed");
                }

                // Runs before the poll so that enable(true/false) reaches the device within one
                // pass, subject to its 1000 ms throttle.
                CheckIfShouldBeEnabledOrDisabled();

                int getStatusResult = internalGetStatus(ref tmpStatus);


                if (isSuccess(getStatusResult))
                {
                    // Status codes are mapped only when they change. An unchanged code just checks
                    // the reject timeout below.
                    if (statusChanged)
                    {
                        // Cleared on every change. Only REJECTING and RETURNING set it again,
                        // which restarts the timer.
                        inRejectingState = false;
                        BillAcceptorStatus newStatus = BillAcceptorStatus.NONE;
                        logger.DEBUG(LogCategory.BILLIO, "Statuscode: " + tmpStatus.StatusCode.ToString("X2") + " - " + statusName(tmpStatus.StatusCode));
                        // States where the device accepts or holds bills set
                        // enabledConsistentState true. The rest set it false, so the next pass
                        // re-sends inhibit if shouldBeEnabled is true.
                        switch ((ID003Constants.DGI003_STATUS)tmpStatus.StatusCode)
                        {
                            case ID003Constants.DGI003_STATUS.ERROR_FAILURE:
                                logger.ERROR(LogCategory.BILLIO, "FAILURE: ", statusName(tmpStatus.Data));
                                newStatus = BillAcceptorStatus.ERROR_GENERIC;
                                enabledConsistentState = false;
                                break;

                            case ID003Constants.DGI003_STATUS.ERROR_CHEATED:
                            case ID003Constants.DGI003_STATUS.ERROR_COMMUNICATION_ERROR:
                                newStatus = BillAcceptorStatus.ERROR_GENERIC;
                                enabledConsistentState = false;
                                break;

                            case ID003Constants.DGI003_STATUS.ERROR_STACKER_OPEN:
                                newStatus = BillAcceptorStatus.ERROR_STACKER_OPEN;
                                enabledConsistentState = false;
                                break;

                            case ID003Constants.DGI003_STATUS.ERROR_STACKER_FULL:
                                newStatus = BillAcceptorStatus.ERROR_STACKER_FULL;
                                enabledConsistentState = false;
                                break;

                            case ID003Constants.DGI003_STATUS.ERROR_JAM_IN_ACCEPTOR:
                            case ID003Constants.DGI003_STATUS.ERROR_JAM_IN_STACKER:
                            case ID003Constants.DGI003_STATUS.ERROR_PAUSE:
                                enabledConsistentState = false;
                                newStatus = BillAcceptorStatus.ERROR_JAM;
                                break;

                            case ID003Constants.DGI003_STATUS.STATUS_REJECTING:
                                enabledConsistentState = false;
                                newStatus = BillAcceptorStatus.REJECTING;
                                inRejectingState = true;
                                rejectingStartTime = DateTime.Now;
                                break;
                            case ID003Constants.DGI003_STATUS.STATUS_RETURNING:
                                enabledConsistentState = false;
                                newStatus = BillAcceptorStatus.RETURNING;
                                inRejectingState = true;
                                rejectingStartTime = DateTime.Now;
                                break;
                            case ID003Constants.DGI003_STATUS.POWER_BILL_IN_STACKER:
                                // The status data byte is passed along with the bill-in-stacker
                                // event.
                                _eventManager.dispatch(IOEventType.BILLACCEPTOR_BILLINSTACKER, tmpStatus.Data);
                                enabledConsistentState = false;
                                newStatus = BillAcceptorStatus.NONE;
                                break;

                            case ID003Constants.DGI003_STATUS.STATUS_INITIALISING:
                            case ID003Constants.DGI003_STATUS.POWER_UP:
                            case ID003Constants.DGI003_STATUS.POWER_BILL_IN_ACCEPTOR:
                                enabledConsistentState = false;
                                newStatus = BillAcceptorStatus.NONE;
                                break;

                            case ID003Constants.DGI003_STATUS.STATUS_ENABLED:
                                enabledConsistentState = true;
                                newStatus = BillAcceptorStatus.ENABLED;
                                break;

                            case ID003Constants.DGI003_STATUS.STATUS_DISABLED:
                                enabledConsistentState = false;
                                newStatus = BillAcceptorStatus.DISABLED;
                                break;

                            case ID003Constants.DGI003_STATUS.STATUS_ACCEPTING:
                                enabledConsistentState = true;
                                newStatus = BillAcceptorStatus.ACCEPTING;
                                _eventManager.dispatch(IOEventType.BILLACCEPTOR_ACCEPTING);
                                break;

                            case ID003Constants.DGI003_STATUS.STATUS_HOLDING:
                                enabledConsistentState = true;
                                newStatus = BillAcceptorStatus.ESCROW;
                                break;

                            case ID003Constants.DGI003_STATUS.STATUS_ESCROW:

                                newStatus = BillAcceptorStatus.ESCROW;
                                // The low nibble of the data byte indexes the configured bill
                                // table. For example, data 0x23 gives index 3.
                                currentBillValue = toBillValue(tmpStatus.Data);
                                _eventManager.dispatch(IOEventType.BILLACCEPTOR_BILLINESCROW, currentBillValue);
                                enabledConsistentState = true;
                                break;

                            case ID003Constants.DGI003_STATUS.STATUS_VEND_VALID:
                                newStatus = BillAcceptorStatus.BUSY;
                                int ackResult = 0;
                                lock (this)
                                {
                                    // VEND_VALID must be acknowledged. On success the amount saved
                                    // at escrow is reported as stacked; otherwise the device is
                                    // reset.
                                    ackResult = ID003Wrapper.id003_ack(handle);
                                }
                                if (isSuccess(ackResult))
                                {
                                    _eventManager.dispatch(IOEventType.BILLACCEPTOR_BILLSTACKED, currentBillValue);
                                    enabledConsistentState = true;
                                }
                                else
                                {
                                    byte answerByte = 0x00;
                                    lock (this)
                                    {
                                        ID003Wrapper.id003_reset(handle, ref answerByte);
                                    }
                                    enabledConsistentState = false;
                                }
                                break;

                            default:
                                logger.ERROR(LogCategory.BILLIO, "Unmapped billacceptor state ", (tmpStatus.StatusCode).ToString("X2"));
                                newStatus = BillAcceptorStatus.BUSY;
                                enabledConsistentState = false;
                                break;
                        }

                        // Leaving REJECTING or RETURNING dispatches VEND_REJECT or VEND_RETURN
                        // instead of a STATUS event. For example, REJECTING to DISABLED sends
                        // VEND_REJECT only, and DISABLED is just stored.
                        if (newStatus != currentStatus)
                        {
                            if(currentStatus == BillAcceptorStatus.REJECTING)_eventManager.dispatch(IOEventType.BILLACCEPTOR_VEND_REJECT);
                            else if(currentStatus == BillAcceptorStatus.RETURNING)_eventManager.dispatch(IOEventType.BILLACCEPTOR_VEND_RETURN);
                            else _eventManager.dispatch(IOEventType.BILLACCEPTOR_STATUS, newStatus);
                            currentStatus = newStatus;
                        }
                    }
                    else
                    {
                        if(inRejectingState)
                        {
                            // The timer is started only on entering REJECTING or RETURNING and
                            // cleared by any later status change.
                            if((DateTime.Now - rejectingStartTime).TotalMilliseconds > 5000)
                            {
                                inRejectingState = false;
                                logger.ERROR(LogCategory.BILLIO, "It is in rejecting state for more than 5 seconds, will enter recovery mode");
                                goToRecoveryMode(BillAcceptorStatus.ERROR_JAM);
                            }
                        }
                    }



                }
                else
                {
                    logger.ERROR(LogCategory.BILLIO, "Connection to bill acceptor failed, will enter recovery mode: Status " + getStatusResult);
                    // Any failed poll, after internalGetStatus's own timeout retries, drops the
                    // link into recovery on the next pass.
                    goToRecoveryMode(BillAcceptorStatus.ERROR_GENERIC);
                }


                Thread.Sleep(50);

            }
            }
            catch (ThreadInterruptedException)
            {
                // Detach interrupts the thread to end the loop.
            }
            Profiler.EndThreadProfiling();
        }


        /// <summary>
        /// Polls status under the lock. On a timeout result it resets the device and retries up to
        /// three times, 150 ms apart. For example, timeout, reset OK, timeout, OK returns OK after
        /// two retries. statusChanged and lastInternalStatus are updated only when the final result
        /// succeeds.
        /// </summary>
        private int internalGetStatus(ref ID003Enums.DG_ID003_STATUS tmpStatus)
        {
            int result = 0;
            lock (this)
            {
                result = ID003Wrapper.id003_get_status(handle, ref tmpStatus);
                // SOMETIMES WE GET TIMEOUT ID003_GET_STATUS EVEN THOUGH THE STATUS IS RESTORED ONCE WE PERFORM AN ID003_RESET
                // Timeout means we should reset
                if (result == STATUS_TIMEOUT_RESULT)
                {
                    logger.WARNING(LogCategory.BILLIO, "get_status failed timeout, will reset and retry.");
                    byte answerByte = 0x00;
                    int resetResult = ID003Wrapper.id003_reset(handle, ref answerByte);
                    if (isSuccess(resetResult))
                    {
                        int recoveryAttempt = 0;
                        do
                        {
                            Thread.Sleep(150);
                            logger.WARNING(LogCategory.BILLIO, $"get_status recovery attempt({recoveryAttempt + 1})");
                            result = ID003Wrapper.id003_get_status(handle, ref tmpStatus);
                            recoveryAttempt++;
                        } while (result == STATUS_TIMEOUT_RESULT && recoveryAttempt < 3);
                    }
                }
                
                if (isSuccess(result))
                {
                    // goToRecoveryMode resets lastInternalStatus to its default, so the first
                    // status read after recovery whose code differs from that default counts as a
                    // change.
                    statusChanged = lastInternalStatus.StatusCode != tmpStatus.StatusCode;

                    if (statusChanged)
                    {
                        switch ((ID003Constants.DGI003_STATUS)tmpStatus.StatusCode)
                        {
                            // The callback receives a text for each status change. ERROR_FAILURE
                            // also includes the data byte's name.
                            case ID003Constants.DGI003_STATUS.ERROR_PAUSE:
                                _debugStatusCallback?.Invoke("ERROR_JAM_REJECTING");
                                break;
                            case ID003Constants.DGI003_STATUS.ERROR_FAILURE:
                                _debugStatusCallback?.Invoke(statusName(tmpStatus.StatusCode) + " - " + statusName(tmpStatus.Data));
                                break;
                            default:
                                _debugStatusCallback?.Invoke(statusName(tmpStatus.StatusCode));
                                break;
                        }
                        
                    }
                    lastInternalStatus = tmpStatus;
                }
            }
            return result;
        }
        

        private string statusName(byte statusCode)
        {
            // Returns the enum member name for the byte. If 0xAB had no member, the result would
            // be "undefined(AB)".
            string name = Enum.GetName(typeof(ID003Constants.DGI003_STATUS), ((ID003Constants.DGI003_STATUS)statusCode));
            return name != null ? name : "undefined(" + statusCode.ToString("X2") + ")";
        }

        /// <summary>
        /// Reports the error at once and marks inhibit as unsynced. Clearing the last status makes
        /// the first post-recovery poll count as a change, and the flag makes the next pass
        /// reconnect.
        /// </summary>
        private void goToRecoveryMode(BillAcceptorStatus errorStatus)
        {
            currentStatus = errorStatus;
            _eventManager.dispatch(IOEventType.BILLACCEPTOR_STATUS, currentStatus);
            enabledConsistentState = false;
            lastInternalStatus = new ID003Enums.DG_ID003_STATUS(); //default internal status
            isRecoveryMode = true;
        }

        private int toBillValue(byte value)
        {
            // Only the low 4 bits are used, so the index is 0 to 15 and must lie within
            // connectedConfig.bills.
            int bill = value & 0x0F;
            return connectedConfig.bills[bill];
        }

        private bool isSuccess(int result)
        {
            // Only the low 16 bits decide success. For example, 0x00010000 passes, while
            // 0x10000006 fails.
            return (result & 0xFFFF) == 0;
        }

        /// <summary>
        /// Sends a reset under the lock right away. reset() only queues one for the worker.
        /// </summary>
        public void internalReset()
        {
            lock (this)
            {
                byte answectBytes = 0x00;
                int result = ID003Wrapper.id003_reset(handle, ref answectBytes);
                isSuccess(result, answectBytes);
            }
        }
        public void reset()
        {
            // Queued and handled at the start of the next worker pass.
            resetRequested = true;
        }
        
        public void acceptEscrow()
        {
            acceptEscrowRequested = true;
        }
        
        private bool isSuccess(int result, byte answer)
        {
            // Commands that return an answer byte count as successful only when the device replied
            // with ACK.
            return isSuccess(result) && answer == ID003Constants.DGI003_REPLY_ACK;
        }
        public void returnBill()
        {
            returnRequested = true;
        }
        public BillAcceptorStatus status()
        {
            // Recovery mode hides the stored status, so callers see an error until the link is
            // back.
            if (isRecoveryMode) return BillAcceptorStatus.ERROR_GENERIC;
            return currentStatus;
        }

        public void attach()
        {
            running = true;

            // Starting in recovery makes the first pass connect through retryLink.
            isRecoveryMode = true;

            thread = new Thread(OnHandle);
            // A background thread does not keep the process alive.
            thread.IsBackground = true;
            thread.Start();

        }

        public void detach(bool waitForDispose = false)
        {
            // Clearing recovery mode keeps status() from reporting ERROR_GENERIC after detach.
            running = false;
            isRecoveryMode = false;
            // Interrupting wakes the thread from Thread.Sleep, and OnHandle catches the resulting
            // exception to leave the loop. Join is skipped when detach runs on the worker itself,
            // since a thread cannot wait for itself.
            if (thread !=null) thread.Interrupt();
            if (thread != null && thread != Thread.CurrentThread) thread.Join();
            thread = null;

            lock (this)
            {
                ID003Wrapper.id003_close_link(handle);
            }
        }

        public void enable(bool value)
        {
            // Only records the wanted state. The worker applies it in
            // CheckIfShouldBeEnabledOrDisabled.
            shouldBeEnabled = value;
        }

        public bool shouldBeEnabled = false;
        /// <summary>
        /// True when the device's last known enable state matches shouldBeEnabled. Status changes
        /// in OnHandle and goToRecoveryMode also write it.
        /// </summary>
        public bool enabledConsistentState = false;
        bool warnLogged = false;
        public void CheckIfShouldBeEnabledOrDisabled()
        {
            // Inhibit is re-sent at most once every 1000 ms. An exception or a failed call result
            // stops the state from being marked consistent.
            if (enabledConsistentState != shouldBeEnabled)
            {
                var now = DateTime.Now;
                if ((now - last).TotalMilliseconds > 1000)
                {
                    try
                    {
                        // Sends the enabled flag or zero, then reruns barcode setup on every
                        // attempt.
                        int inhibitResult = ID003Wrapper.id003_set_inhibit_settings(handle, shouldBeEnabled ? ID003Constants.DGID003_FLAG_ACCEPTOR_ENABLED : (byte)0x00);
                        tryToEnableBarcodeSupport();
                        if (isSuccess(inhibitResult)) enabledConsistentState = shouldBeEnabled;
                        warnLogged = false;
                    }
                    catch (Exception e)
                    {
                        if (!warnLogged)
                        {
                            warnLogged = true;
                        }
                    }
                    // Updated even after a failure. For example, if enable(true) fails at t=0, the
                    // next attempt waits until more than 1000 ms have passed.
                    last = now;

                }
            }
        }

        /// <summary>
        /// Starts one minute in the past, so the first mismatch is sent without waiting.
        /// </summary>
        DateTime last = DateTime.Now.Subtract(TimeSpan.FromMinutes(1));

        // Method holds bill in escrow
        public void holdBill()
        {
            // Only queues the request. The worker sends the hold command and logs a debug line if
            // the result or answer is not ACK.
            holdBillRequested = true;
        }

        public string getVersion()
        {
            string version = "";
            try
            {
                // Strips the NUL padding from the 1024-byte buffer. Any exception yields an empty
                // string.
                version = Encoding.ASCII.GetString(_version).Trim().Replace("\0", string.Empty);
            }
            catch(Exception)
            {
            }
            return version;
        }

        public string getBootVersion()
        {
            string version = "";
            try
            {
                version = Encoding.ASCII.GetString(_bootVersion).Trim().Replace("\0", string.Empty);
            }
            catch (Exception)
            {
            }
            return version;
        }

        public void setDebugStatusCallback(Action<string> action)
        {
            // Called under the lock on the worker thread, from internalGetStatus, whenever the
            // polled status code changes.
            _debugStatusCallback = action;
        }
    }

    /// <summary>
    /// Error codes and a pointer struct for the native library.
    /// </summary>
    public class DpxConstants
    {

        public enum DGERROR : int
        {
            DGERROR_OK = 0,
            DGERROR_INVALID_PARAMETER = 1,
            DGERROR_LINK_UNAVAILABLE = 2,
            DGERROR_LINK_OPEN = 2,
            DGERROR_LINK_CONFIG = 3,
            DGERROR_WRITE_FAIL = 4,
            DGERROR_READ_FAIL = 5,
            DGERROR_TIMEOUT = 6,
            DGERROR_UNSPECIFIED = 7,
            DGERROR_NORESOURCES = 8, /* Out of Memory */
            DGERROR_NOLINK = 9, /* link must be opened first */
            DGERROR_BUFFER_TOO_SMALL = 10,
            DGERROR_INVALID_DATA = 11,
            DGERROR_COMMUNICATION_ERROR = 12,
            DGERROR_COMMAND_NOT_ALLOWED = 13,
            DGERROR_COMMAND_FAILED = 14,
            DGERROR_NODEVICES = 15,
            DGERROR_NOTSUPPORTED = 16,
            DGERROR_DEVICEENABLED = 17,
            DGERROR_DEVICELINKINUSE = 18,
            DGERROR_DEVICE_WRONG_STATE = 19,
            DGERROR_INTERNAL_ERROR = 20,
            DGERROR_INVALID_EVENT = 21
        }

        /// <summary>
        /// Sequential with Pack = 1, so the four pointers are laid out in declared order with no
        /// padding between them.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct DG_LIB_VERSION
        {
            private IntPtr pVersion;
            private IntPtr pName;
            private IntPtr pRevision;
            private IntPtr pDate;
        }

    }
}
