/*
 * Drives a bill acceptor over the ID003 native wrapper from one background worker thread. attach
 * starts OnHandle in recovery mode, so the first pass walks the configured acceptors in
 * tryConnection until one opens a link, answers status and version requests and passes its
 * boot-version check. The public calls reset, returnBill, acceptEscrow, holdBill and enable only
 * set fields. The worker reads and clears those fields on its next pass, sends the matching
 * command, then polls status and turns each status change into IOEventManager events and a
 * BillAcceptorStatus. Ten-plus status poll timeouts, or a reject or return that lasts over five
 * seconds, send the loop back to recovery mode, where it reconnects and resets the device.
 */
using System;
using System.Linq;
using System.Threading;
using static com.telbeno.hardware.CommonBillacceptor;
using UnityEngine;

namespace com.telbeno.hardware.billacceptor
{
    public class ID003BillAcceptor : com.telbeno.common.billacceptor.IBillAcceptor, com.telbeno.common.hal.HALSerialInterface, com.telbeno.common.hal.HALInterface
    {
        /// <summary>
        /// Matches the cast in initialize, which requires cfg to be a BillAcceptorConfig.
        /// </summary>
        public Type configClass => typeof(BillAcceptorConfig);

        /// <summary>
        /// Reports the state requested through enable, not what the device last reported.
        /// </summary>
        public bool isEnabled => shouldBeEnabled;
        /// <summary>
        /// Set by tryConnection to the item that passed every check. It is cleared to null at the
        /// start of each attempt, so it stays null after an attempt that finds no acceptor.
        /// </summary>
        public object selectedConfigItem { get; private set; } = null;
        /// <summary>
        /// Takes the init text after the first ':', up to the first ',', then after the first '=';
        /// for init "x:port=COM3,baud=9600" it gives "COM3". Before any connection it is empty.
        /// </summary>
        public string capturePort => connectedConfig == null ? "" : connectedConfig.init.Split(':')[1].Split(',')[0].Split('=')[1];
        public bool isBarcodeSupported => barcodeSupported;
        private BillAcceptorConfig _config;
        /// <summary>
        /// Static, so every instance shares the event sink from the most recent initialize call.
        /// </summary>
        private static com.telbeno.common.io.IOEventManager _eventManager = null;

        /// <summary>
        /// Must run before attach, because tryConnection reads _config.acceptors and every event
        /// goes through _eventManager.
        /// </summary>
        public void initialize(com.telbeno.common.io.IOEventManager eventManager, object cfg)
        {
            _config = (BillAcceptorConfig)cfg;
            _eventManager = eventManager;
        }
        /// <summary>
        /// False while recovery mode is on, which includes the time from attach until the first
        /// connection succeeds.
        /// </summary>
        public bool isAttached => !isRecoveryMode;

        // Connection info.    
        private int handle = 0;

        // The thread that handles the bill acceptor.
        Thread thread = null;

        /// <summary>
        /// Set to true by the worker's finally block when OnHandle exits; detach(true) polls it.
        /// </summary>
        private bool disposed = false;

        // Determine if Barcode is supported or not.
        private bool barcodeSupported = false;

        // Holds the config of the current connected billacceptor.
        private BillAcceptorConfigItem connectedConfig = null;

        // The temporary status
        private ID003Enums.DG_ID003_STATUS tmpStatus;

        // Holds the current bill value.
        private int currentBillValue;

        // Holds the current barcode value.
        private long currentBarcode;

        // Holds if there is a bill with a barcode format stacked.
        private bool isProcessingBarcode;

        // If the statuscode is "Connection Error", the system enter in recovery mode.
        private bool isRecoveryMode = false;
        /// <summary>
        /// Set to true on a change into REJECTING or RETURNING. If the status then stays unchanged
        /// for over 5000 ms, the loop enters recovery mode.
        /// </summary>
        private bool inRejectingState = false;
        /// <summary>
        /// Time of that change, compared with DateTime.Now on each later poll that shows no change.
        /// </summary>
        private DateTime rejectingStartTime;

        /// <summary>
        /// Static, so shared by all instances. It holds the last mapped status sent in events, and
        /// status() returns it unless recovery mode is on.
        /// </summary>
        private static com.telbeno.common.io.BillAcceptorStatus currentStatus = com.telbeno.common.io.BillAcceptorStatus.INITIALIZING;
        private static com.telbeno.common.log.ILog logger = com.telbeno.common.log.LoggerFactory.getLogger(typeof(ID003BillAcceptor));
        /// <summary>
        /// Returned by internalGetStatus after repeated poll timeouts. Its low 16 bits are nonzero
        /// (-999999 is 0xFFF0BDC1), so isSuccess treats it as a failure and OnHandle can test for
        /// it separately.
        /// </summary>
        private const int CONNECTION_ERROR = -999999;

        /// <summary>
        /// Counts status results equal to 0x10000006 since the last successful poll; more than 10
        /// gives CONNECTION_ERROR.
        /// </summary>
        private int statusattempts = 0;
        /// <summary>
        /// Set by each successful internalGetStatus to whether the status code differs from the
        /// previous successful one.
        /// </summary>
        private bool statusChanged = false;
        /// <summary>
        /// Starts as a zeroed struct (StatusCode 0), so the first successful poll counts as a
        /// change. goToRecoveryMode zeroes it again for the same effect.
        /// </summary>
        private ID003Enums.DG_ID003_STATUS lastInternalStatus;

        // Action's requested by the system.
        private bool resetRequested = false;
        /// <summary>
        /// These flags, like resetRequested, are set from caller threads and cleared by the worker
        /// before it sends the command. A request made while a command is running therefore stays
        /// set for the next pass.
        /// </summary>
        private bool returnRequested = false;
        private bool acceptEscrowRequested = false;
        private bool holdBillRequested = false;

        /// <summary>
        /// Cleared by detach to end the worker loop; attach sets it again.
        /// </summary>
        private bool running = true;
        /// <summary>
        /// Filled by id003_get_version and id003_get_boot_version during tryConnection. getVersion
        /// strips the NUL characters left in the unused space.
        /// </summary>
        private byte[] _version = new byte[1024];
        private byte[] _bootVersion = new byte[1024];
        /// <summary>
        /// Desired enable state, compared with the device status by
        /// CheckIfShouldBeEnabledOrDisabled on every normal pass.
        /// </summary>
        public bool shouldBeEnabled = false;
        private bool warnLogged = false;
        /// <summary>
        /// Optional sink for readable status text, invoked from the worker thread on each status
        /// change.
        /// </summary>
        private Action<string> _debugStatusCallback = null;

        /// <summary>
        /// Tries each configured acceptor in order and keeps the first one that opens a link,
        /// answers a status request, returns version and boot version, and passes its statuscheck.
        /// Any failed step or exception disconnects and moves on to the next item. Returns false if
        /// no item passes.
        /// </summary>
        private bool tryConnection()
        {
            bool found = false;
            selectedConfigItem = null;

            foreach (BillAcceptorConfigItem _item in _config.acceptors)
            {
                logger.DEBUG(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Trying to connect to " + _item.name);

                try
                {
                    int code = 0;
                    commDelay();
                    // Opens the link with the item's init string; handle receives the connection
                    // used by every later call.
                    code = ID003Wrapper.id003_open_link(_item.init, out handle);
                    if (!isSuccess(code))
                    {
                        logger.ERROR(com.telbeno.common.log.LogCategory.CABINET_HARDWARE,
                            string.Format("Failed to initialize billacceptor. code: {0}", code));
                        disconnect();
                        continue;
                    }

                    var status = new ID003Enums.DG_ID003_STATUS();
                    // Goes through internalGetStatus, so it also updates lastInternalStatus and
                    // may fire the debug callback.
                    code = internalGetStatus(ref status);
                    if (!isSuccess(code))
                    {
                        logger.ERROR(com.telbeno.common.log.LogCategory.CABINET_HARDWARE,
                            string.Format("Failed to get billacceptor status. code: {0}", code));
                        disconnect();
                        continue;
                    }

                    commDelay();
                    code = ID003Wrapper.id003_get_version(handle, _version, _version.Length);
                    if (!isSuccess(code))
                    {
                        logger.ERROR(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Could not get Version");
                        disconnect();
                        continue;
                    }

                    commDelay();
                    code = ID003Wrapper.id003_get_boot_version(handle, _bootVersion, _bootVersion.Length);
                    if (!isSuccess(code))
                    {
                        logger.ERROR(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Could not get Boot Version");
                        disconnect();
                        continue;
                    }

                    bool statusCheckPassed = false;
                    // statuscheck is a comma-separated list of substrings; empty entries are
                    // dropped, and an empty list accepts any boot version. One match is enough:
                    // "K1, K2" passes when the boot version contains K1 or K2.
                    string[] keys = _item.statuscheck.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (keys.Length == 0)
                    {
                        statusCheckPassed = true;
                    }
                    else
                    {
                        // Decoded from the whole 1024-byte buffer, and Trim does not remove NUL
                        // characters, so trailing NULs remain; Contains still finds a key in the
                        // text before them.
                        string foundValue = System.Text.Encoding.ASCII.GetString(_bootVersion).Trim();

                        if (!string.IsNullOrEmpty(foundValue))
                        {
                            foreach (var key in keys)
                            {
                                var keyTrimmed = key.Trim();
                                if (foundValue.Contains(keyTrimmed))
                                {
                                    statusCheckPassed = true;
                                    break;
                                }
                                logger.DEBUG(com.telbeno.common.log.LogCategory.IO,
                                    "string '" + keyTrimmed + "' not found in billacceptor version '" + foundValue + "'");
                            }
                        }
                    }

                    if (!statusCheckPassed)
                    {
                        disconnect();
                        continue;
                    }

                    // Both fields are set only after every check passes; toBillValue and
                    // capturePort read connectedConfig.
                    selectedConfigItem = _item;

                    logger.DEBUG(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Found " + _item.name + " Version: " + getVersion() + " - Boot: " + getBootVersion());
                    logger.DEBUG(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Current bill acceptor status: " + status.StatusCode.ToString("X2") + " - " + statusName(status.StatusCode));

                    connectedConfig = _item;

                    // We need to dispatch the events already stacked if we had power down in recovery mode.
                    var statusEnum = (ID003Constants.DGI003_STATUS)status.StatusCode;
                    // status.Data is passed raw here, not converted through toBillValue.
                    if (statusEnum == ID003Constants.DGI003_STATUS.STATUS_VEND_VALID || statusEnum == ID003Constants.DGI003_STATUS.POWER_BILL_IN_STACKER)
                    {
                        _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_BILL_CURRENT, status.Data);
                    }

                    found = true;
                    break;
                }
                catch (Exception e)
                {
                    logger.EXCEPTION(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, e, "Failed to connect");
                    disconnect();
                    continue;
                }
            }

            return found;
        }

        /// <summary>
        /// Closes the link, then probes it with a status request, and closes again while that
        /// request still succeeds, at most three times. An exception leaves status at 0, which
        /// counts as success, so it also triggers a retry. Clears barcodeSupported; it stays false
        /// until tryToEnableBarcodeSupport runs on a later enable.
        /// </summary>
        private void disconnect()
        {
            barcodeSupported = false;
            int tries = 0;
            int status = 0;

            do
            {
                try
                {
                    status = 0;
                    commDelay();
                    ID003Wrapper.id003_close_link(handle);
                    commDelay();
                    ID003Enums.DG_ID003_STATUS DG_ID003_STATUS = new ID003Enums.DG_ID003_STATUS();
                    status = ID003Wrapper.id003_get_status(handle, ref DG_ID003_STATUS);
                }
                catch (Exception)
                {
                }
                // Example: close, probe succeeds (tries=1), close again, probe fails; the loop
                // ends after two tries.
                tries++;
            } while (isSuccess(status) && tries < 3);
        }

        /// <summary>
        /// Sets the barcode format, clears the currency inhibit, then reads the inhibit byte back.
        /// Barcode counts as supported only when every call succeeds and bit
        /// DGID003_FLAG_BARCODE_INHIBIT (0x02) of that byte is clear: a read-back of 0x02 gives
        /// false and 0x00 gives true. Any failed step leaves it false and logs.
        /// </summary>
        private void tryToEnableBarcodeSupport()
        {
            barcodeSupported = false;

            var format = new ID003Enums.DG_ID003_BARCODE_FORMAT();
            format.Format = 1;
            format.Width = 18;

            int code = ID003Wrapper.id003_set_barcode_format(handle, ref format);
            if (isSuccess(code))
            {
                code = ID003Wrapper.id003_set_currency_inhibit(handle, 0);
                if (isSuccess(code))
                {
                    byte[] escrow_status = new byte[1];
                    code = ID003Wrapper.id003_get_currency_inhibit(handle, escrow_status);
                    if (isSuccess(code))
                    {
                        barcodeSupported = (escrow_status[0] & ID003Constants.DGID003_FLAG_BARCODE_INHIBIT) == 0x00;
                    }
                    else
                    {
                        logger.ERROR(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Failed to get barcode status.");
                    }
                }
                else
                {
                    logger.ERROR(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Failed to Enable barcode.");
                }
            }
            else
            {
                logger.ERROR(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Failed to set barcode format.");
            }

            if (!barcodeSupported)
            {
                logger.ERROR(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Barcode Unsupported. Will continue.");
            }
        }

        /// <summary>
        /// Disconnects first so the old handle is closed before tryConnection opens a new one.
        /// </summary>
        private bool retryLink()
        {
            disconnect();
            return tryConnection();
        }

        /// <summary>
        /// Worker loop run on the thread started by attach. Each pass either reconnects (recovery
        /// mode) or serves pending requests, syncs the enable state and polls status. It is paced
        /// only by the 100 ms commDelay sleeps inside the device calls.
        /// </summary>
        private void OnHandle()
        {
            UnityEngine.Profiling.CustomSampler.Create("ID003 Bill Acceptor");
            disposed = false;
            try
            {
                while (running)
                {
                    if (isRecoveryMode)
                    {

                        // On success recovery mode ends. The device is reset either way, and a
                        // failed retry is attempted again on the next pass.
                        if (retryLink())
                        {
                            logger.DEBUG(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Recovery mode finished. will try reset");
                            isRecoveryMode = false;
                        }

                        internalReset();
                    }
                    else
                    {
                        // Requests are served in a fixed order each pass: reset, return, accept,
                        // hold. Several requests set at once all run in the same pass.
                        if (resetRequested)
                        {
                            resetRequested = false;
                            internalReset();
                        }

                        if (returnRequested)
                        {
                            returnRequested = false;
                            byte data = 0;
                            int code = 0;
                            code = ID003Wrapper.id003_return(handle, ref data);
                            // Success needs both a good result code and an ACK reply; only a
                            // failed return is reported here.
                            if (!isSuccess(code, data))
                            {
                                _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_RETURN_CURRENT_FAIL, null);
                            }
                        }

                        if (acceptEscrowRequested)
                        {
                            acceptEscrowRequested = false;
                            byte data = 0;
                            int code = 0;
                            code = ID003Wrapper.id003_stack_1(handle, ref data);
                            if (isSuccess(code, data))
                            {
                                _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_ACCEPT_CURRENT_SUCCESS, null);
                            }
                            else
                            {
                                _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_ACCEPT_CURRENT_FAIL, null);
                            }
                        }

                        if (holdBillRequested)
                        {
                            holdBillRequested = false;
                            byte data = 0;
                            int code = 0;
                            code = ID003Wrapper.id003_hold(handle, ref data);
                            // The outcome of the hold command is not reported.
                            isSuccess(code, data);
                        }

                        // Runs before the poll, so an enable change is sent before this pass reads
                        // status.
                        CheckIfShouldBeEnabledOrDisabled();

                        // Polls into the tmpStatus field; the switch below runs only when the
                        // status code differs from the last successful poll.
                        int result = internalGetStatus(ref tmpStatus);
                        if (isSuccess(result))
                        {
                            if (statusChanged)
                            {
                                // Any status change stops the reject timer; REJECTING and
                                // RETURNING start it again below.
                                inRejectingState = false;
                                com.telbeno.common.io.BillAcceptorStatus notifyStatus = com.telbeno.common.io.BillAcceptorStatus.NONE;

                                logger.DEBUG(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, $"Statuscode: {statusName(tmpStatus.StatusCode)} Data: {(int)tmpStatus.Data}");
                                // Maps device codes to BillAcceptorStatus, and some cases also
                                // dispatch events at once. HOLDING and ESCROW both map to ESCROW;
                                // VEND_VALID, STACKING, STACKED and unmapped codes map to BUSY.
                                switch (tmpStatus.StatusCode)
                                {
                                    case (int)ID003Constants.DGI003_STATUS.ERROR_FAILURE:
                                        // For ERROR_FAILURE the Data byte carries the failure
                                        // code, which statusName resolves through the same enum;
                                        // for example 0xA2 names FAILURE_STACK_MOTOR_FAULT.
                                        logger.ERROR(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "FAILURE: ", statusName(tmpStatus.Data));
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.ERROR_GENERIC;
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.ERROR_CHEATED:
                                    case (int)ID003Constants.DGI003_STATUS.ERROR_COMMUNICATION_ERROR:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.ERROR_GENERIC;
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.ERROR_STACKER_OPEN:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.ERROR_STACKER_OPEN;
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.ERROR_STACKER_FULL:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.ERROR_STACKER_FULL;
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.ERROR_JAM_IN_ACCEPTOR:
                                    case (int)ID003Constants.DGI003_STATUS.ERROR_JAM_IN_STACKER:
                                    case (int)ID003Constants.DGI003_STATUS.ERROR_PAUSE:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.ERROR_JAM;
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.STATUS_REJECTING:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.REJECTING;
                                        inRejectingState = true;
                                        rejectingStartTime = DateTime.Now;
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.STATUS_RETURNING:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.RETURNING;
                                        inRejectingState = true;
                                        rejectingStartTime = DateTime.Now;
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.POWER_BILL_IN_STACKER:
                                        _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_BILL_CURRENT, tmpStatus.Data);
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.INITIALIZING;
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.STATUS_INITIALISING:
                                    case (int)ID003Constants.DGI003_STATUS.POWER_UP:
                                    case (int)ID003Constants.DGI003_STATUS.POWER_BILL_IN_ACCEPTOR:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.INITIALIZING;
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.STATUS_ENABLED:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.ENABLED;
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.STATUS_DISABLED:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.DISABLED;
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.STATUS_ACCEPTING:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.ACCEPTING;
                                        _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_ACCEPTING, null);
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.STATUS_HOLDING:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.ESCROW;
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.STATUS_ESCROW:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.ESCROW;

                                        // A Data value of 0x6F marks the escrowed item as a
                                        // barcode; any other value is a bill whose low nibble
                                        // picks the denomination.
                                        isProcessingBarcode = tmpStatus.Data == 0x6F;

                                        if (isProcessingBarcode)
                                        {
                                            // The barcode text is the first x_data_len bytes of
                                            // x_data and must parse as a whole number for
                                            // Convert.ToInt64. The value is kept for the
                                            // VEND_VALID confirmation.
                                            currentBarcode = Convert.ToInt64(System.Text.Encoding.UTF8.GetString(tmpStatus.x_data, 0, tmpStatus.x_data_len).Trim());
                                            _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_BARCODE_ESCROW, currentBarcode);
                                        }
                                        else
                                        {
                                            // Stored so that the VEND_VALID confirmation reports
                                            // the same value.
                                            currentBillValue = toBillValue(tmpStatus.Data);
                                            _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_BILL_ESCROW, currentBillValue);
                                        }

                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.STATUS_VEND_VALID:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.BUSY;

                                        int ackResult = 0;
                                        // The device is acknowledged before any confirmation event
                                        // is sent. The event carries the barcode or bill value
                                        // stored at the last ESCROW, chosen by the
                                        // isProcessingBarcode flag set by that escrow.
                                        ackResult = ID003Wrapper.id003_ack(handle);
                                        if (isSuccess(ackResult))
                                        {
                                            if (isProcessingBarcode)
                                            {
                                                _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_BARCODE_CONFIRMED_ONCE, currentBarcode);
                                            }
                                            else
                                            {
                                                _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_BILL_CONFIRMED, currentBillValue);
                                            }
                                        }
                                        else
                                        {
                                            byte data = 0;
                                            // If the acknowledgement fails, the device is reset
                                            // instead and no confirmation event is sent.
                                            ID003Wrapper.id003_reset(handle, ref data);
                                        }
                                        break;

                                    case (int)ID003Constants.DGI003_STATUS.STATUS_STACKING:
                                    case (int)ID003Constants.DGI003_STATUS.STATUS_STACKED:
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.BUSY;
                                        break;

                                    default:
                                        logger.ERROR(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Unmapped billacceptor state ", statusName(tmpStatus.StatusCode));
                                        notifyStatus = com.telbeno.common.io.BillAcceptorStatus.BUSY;
                                        break;
                                }

                                // Events fire only when the mapped status changes, so two device
                                // codes with the same mapping, such as STACKING then STACKED (both
                                // BUSY), send nothing.
                                if (notifyStatus != currentStatus)
                                {

                                    // Leaving REJECTING or RETURNING sends only the rejected or
                                    // returned event; the new status is not sent as
                                    // IO_BA_STATUS_CHANGED. Example: REJECTING to ENABLED sends
                                    // IO_BA_BILL_REJECTED and then stores ENABLED.
                                    if (currentStatus == com.telbeno.common.io.BillAcceptorStatus.REJECTING)
                                    {
                                        _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_BILL_REJECTED, null);
                                    }
                                    else if (currentStatus == com.telbeno.common.io.BillAcceptorStatus.RETURNING)
                                    {
                                        _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_BILL_RETURNED, null);
                                    }
                                    else
                                    {
                                        _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_STATUS_CHANGED, notifyStatus);
                                    }

                                    currentStatus = notifyStatus;
                                }
                            }
                            else
                            {
                                if (inRejectingState)
                                {
                                    // Example: REJECTING is seen at t=0 and is still reported at
                                    // t=5.1 s, so the 5000 ms limit is passed and the loop
                                    // switches to recovery with ERROR_JAM.
                                    if ((DateTime.Now - rejectingStartTime).TotalMilliseconds > 5000)
                                    {
                                        inRejectingState = false;
                                        logger.ERROR(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "It is in rejecting state for more than 5 seconds, will enter recovery mode");
                                        goToRecoveryMode(com.telbeno.common.io.BillAcceptorStatus.ERROR_JAM);
                                    }
                                }
                            }
                        }
                        else if (result == CONNECTION_ERROR)
                        {
                            // Reached when internalGetStatus has seen more than 10 timeouts; other
                            // failed polls are ignored and the loop polls again.
                            logger.ERROR(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Connection to bill acceptor failed, will enter recovery mode: Status " + result.ToString());
                            goToRecoveryMode(com.telbeno.common.io.BillAcceptorStatus.ERROR_GENERIC);
                        }
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            finally
            {
                // Set whether the loop ended because running was cleared, because detach
                // interrupted the thread, or because of another exception, which is not caught
                // here and leaves the thread.
                disposed = true;
            }
            UnityEngine.Profiling.Profiler.EndThreadProfiling();
        }
        /// <summary>
        /// Polls once after a 100 ms delay and tracks timeouts. A success clears the counter and
        /// each 0x10000006 result adds one; the eleventh such result without a success in between
        /// returns CONNECTION_ERROR and restarts the count. Other failing results change nothing
        /// and are returned as they are. The parameter shadows the tmpStatus field: OnHandle passes
        /// that field and tryConnection passes a local.
        /// </summary>
        private int internalGetStatus(ref ID003Enums.DG_ID003_STATUS tmpStatus)
        {
            int result = 0;
            commDelay();
            result = ID003Wrapper.id003_get_status(handle, ref tmpStatus);
            if (isSuccess(result))
            {
                statusattempts = 0;
            }

            if (result == 0x10000006)
            {
                statusattempts++;
            }

            if (statusattempts > 10)
            {
                statusattempts = 0;
                logger.WARNING(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "get_status failed timeout, will reset and retry.");
                return CONNECTION_ERROR;
            }

            if (isSuccess(result))
            {
                // Only StatusCode is compared, so a change in Data alone, such as a second ESCROW
                // with a different bill, does not count as a change.
                statusChanged = !(lastInternalStatus.StatusCode == tmpStatus.StatusCode);
                //update the debug browser with latest status
                if (statusChanged)
                {
                    // Extra bytes are shown as dash-separated hex; bytes 01 and A2 give " -
                    // 01-A2".
                    string statusData = (tmpStatus.x_data != null) && tmpStatus.x_data_len > 0 ? " - " + BitConverter.ToString(tmpStatus.x_data, 0, tmpStatus.x_data_len) : "";
                    string statusCodeStr = tmpStatus.Data.ToString("x2");
                    string statusDesc = statusName(tmpStatus.StatusCode) + " (" + statusCodeStr + ")";
                    var statusEnum = (ID003Constants.DGI003_STATUS)tmpStatus.StatusCode;
                    switch (statusEnum)
                    {
                        case ID003Constants.DGI003_STATUS.ERROR_PAUSE:
                            _debugStatusCallback?.Invoke("ERROR_JAM_REJECTING"); //handle this specially as we don't know if it is the error or the type of unit but we need to keep it for led update on extra spin
                            break;
                        case ID003Constants.DGI003_STATUS.STATUS_ESCROW:
                            if (tmpStatus.Data == 0x6F)
                            {
                                _debugStatusCallback?.Invoke(statusDesc + " - VOUCHER " + System.Text.Encoding.UTF8.GetString(tmpStatus.x_data, 0, tmpStatus.x_data_len));
                            }
                            else
                            {
                                // Shows the bill's configured value, formatted from cents through
                                // MoneyUtils.
                                _debugStatusCallback?.Invoke(statusDesc + " - BILL " + com.telbeno.common.utils.MoneyUtils.centsToDollarString(toBillValue(tmpStatus.Data)) + " ");
                            }
                            break;
                        default:
                            if (statusEnum == ID003Constants.DGI003_STATUS.ERROR_FAILURE)
                            {
                                _debugStatusCallback?.Invoke(statusDesc + " - " + statusName(tmpStatus.Data) + " " + statusData); //handle full status
                            }
                            else
                            {
                                _debugStatusCallback?.Invoke(statusDesc + " " + statusData);
                            }
                            break;
                    }
                }

                lastInternalStatus = tmpStatus;
            }

            return result;
        }

        /// <summary>
        /// Formats a code with its enum name; 0x13 gives "(13) - STATUS_ESCROW". Codes not in
        /// DGI003_STATUS give text that starts with "undefined(" followed by the hex code.
        /// </summary>
        private string statusName(byte statusCode)
        {
            string statusName = Enum.GetName(typeof(ID003Constants.DGI003_STATUS), (ID003Constants.DGI003_STATUS)statusCode);
            if (statusName != null)
            {
                return "(" + statusCode.ToString("X2") + ") - " + statusName;
            }
            return "undefined(" + statusCode.ToString("X2");
        }

        /// <summary>
        /// Publishes the error status at once and zeroes lastInternalStatus so the next successful
        /// poll counts as a change. It then sets the flag the worker checks at the top of its next
        /// pass.
        /// </summary>
        private void goToRecoveryMode(com.telbeno.common.io.BillAcceptorStatus errorStatus)
        {
            currentStatus = errorStatus;
            _eventManager.dispatch(com.telbeno.common.io.IOEventType.IO_BA_STATUS_CHANGED, currentStatus);
            lastInternalStatus = new ID003Enums.DG_ID003_STATUS();
            isRecoveryMode = true;
        }

        /// <summary>
        /// Uses only the low 4 bits of Data as an index into connectedConfig.bills; 0x63 gives
        /// index 3. connectedConfig must be set, and bills needs an entry for every index the
        /// device reports.
        /// </summary>
        private int toBillValue(byte value)
        {
            int bill = value & 0x0F;

            return connectedConfig.bills[bill];
        }

        /// <summary>
        /// Only the low 16 bits decide success: 0 and 0x10000000 both pass, while 0x10000006 fails.
        /// </summary>
        private bool isSuccess(int result)
        {
            return (result & 0xFFFF) == 0;
        }

        /// <summary>
        /// Each device call is preceded by this 100 ms sleep, which paces traffic. A worker blocked
        /// here receives detach's Thread.Interrupt as a ThreadInterruptedException.
        /// </summary>
        private void commDelay()
        {
            Thread.Sleep(100);
        }

        /// <summary>
        /// Sends the reset at once on the calling thread, unlike reset(), which only asks the
        /// worker; the reply is not checked. OnHandle calls it after each recovery attempt and for
        /// queued resets.
        /// </summary>
        public void internalReset()
        {
            // Need to guarantee the bill acceptor in a known state.
            commDelay();

            logger.DEBUG(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "BillAcceptor RESET");
            byte data = 0;
            int result = ID003Wrapper.id003_reset(handle, ref data);
            isSuccess(result, data);
        }

        /// <summary>
        /// Only flags the request. The worker sends it on its next normal pass, so it waits while
        /// recovery mode is on.
        /// </summary>
        public void reset()
        {
            resetRequested = true;
        }
        public void acceptEscrow()
        {
            acceptEscrowRequested = true;
        }


        /// <summary>
        /// A command counts as successful only with a good result code and an ACK reply byte
        /// (0x50).
        /// </summary>
        private bool isSuccess(int result, byte answer)
        {
            return isSuccess(result) && answer == ID003Constants.DGI003_REPLY_ACK;
        }

        public void returnBill()
        {
            returnRequested = true;
        }

        /// <summary>
        /// Reports ERROR_GENERIC during recovery, whatever status was last stored.
        /// </summary>
        public com.telbeno.common.io.BillAcceptorStatus status()
        {
            if (isRecoveryMode)
            {
                return com.telbeno.common.io.BillAcceptorStatus.ERROR_GENERIC;
            }

            return currentStatus;
        }

        /// <summary>
        /// Starts in recovery mode so that the worker's first pass connects through retryLink. As a
        /// background thread, it does not keep the process alive.
        /// </summary>
        public void attach()
        {
            running = true;
            isRecoveryMode = true;
            thread = new Thread(this.OnHandle);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Stops the loop, interrupts the worker and closes the link from the calling thread. With
        /// waitForDispose it polls every 10 ms until the worker's finally block has run.
        /// </summary>
        public void detach(bool waitForDispose = false)
        {
            logger.DEBUG(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Disposing...");

            running = false;
            if (thread != null)
            {
                thread.Interrupt();
                thread = null;
            }
            disconnect();

            if (waitForDispose)
            {
                while (!disposed)
                {
                    Thread.Sleep(10);
                }
            }
            logger.DEBUG(com.telbeno.common.log.LogCategory.CABINET_HARDWARE, "Disposed");
        }

        /// <summary>
        /// Takes effect on the worker's next pass through CheckIfShouldBeEnabledOrDisabled.
        /// </summary>
        public void enable(bool value)
        {
            shouldBeEnabled = value;
        }

        /// <summary>
        /// Reads status directly, without commDelay and without touching lastInternalStatus, and
        /// writes inhibit settings only when the device is in the opposite steady state. It enables
        /// from DISABLED, which also renegotiates barcode support, and disables from ENABLED. In
        /// any other state, such as ESCROW, nothing is sent and the check repeats on the next pass.
        /// </summary>
        public void CheckIfShouldBeEnabledOrDisabled()
        {
            try
            {
                var internalStatus = new ID003Enums.DG_ID003_STATUS();
                int res = ID003Wrapper.id003_get_status(handle, ref internalStatus);

                if (isSuccess(res))
                {
                    var status = (ID003Constants.DGI003_STATUS)internalStatus.StatusCode;

                    if (shouldBeEnabled)
                    {
                        if (status == ID003Constants.DGI003_STATUS.STATUS_DISABLED)
                        {
                            ID003Wrapper.id003_set_inhibit_settings(handle, ID003Constants.DGID003_FLAG_ACCEPTOR_ENABLED);
                            tryToEnableBarcodeSupport();
                        }
                    }
                    else
                    {
                        if (status == ID003Constants.DGI003_STATUS.STATUS_ENABLED)
                        {
                            ID003Wrapper.id003_set_inhibit_settings(handle, 0);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions are swallowed, so the status poll in the same pass still runs.
                if (!warnLogged)
                {
                    warnLogged = true;
                }
            }
        }

        public void holdBill()
        {
            holdBillRequested = true;
        }

        /// <summary>
        /// Decodes the buffer filled by id003_get_version during tryConnection and removes NUL
        /// characters; a decoding error yields an empty string.
        /// </summary>
        public string getVersion()
        {
            string version = "";
            try
            {
                version = System.Text.Encoding.ASCII.GetString(_version).Trim().Replace("\0", string.Empty);
            }
            catch (Exception)
            {
            }
            return version;
        }

        /// <summary>
        /// Works like getVersion, on the boot version buffer that the statuscheck keys are matched
        /// against.
        /// </summary>
        public string getBootVersion()
        {
            string version = "";
            try
            {
                version = System.Text.Encoding.ASCII.GetString(_bootVersion).Trim().Replace("\0", string.Empty);
            }
            catch (Exception)
            {
            }
            return version;
        }

        /// <summary>
        /// The callback runs on the worker thread.
        /// </summary>
        public void setDebugStatusCallback(Action<string> action)
        {
            _debugStatusCallback = action;
        }
    }
}
