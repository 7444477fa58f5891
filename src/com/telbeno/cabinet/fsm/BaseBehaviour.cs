/*
 * Shared base for the cabinet's state behaviours: it turns hardware IO events, game events, server
 * responses and notifications into model updates, audit logs, game-side events and cabinet FSM
 * transitions. Every handler works on the static Cabinet members (FSM, gameFSM, model, status,
 * hardwareControl, HAL), so each subclass reads and changes the same state. Most failure paths end
 * in disableCabinet, which records a reason and moves the FSM to CABINET_DISABLED. Cash-in follows
 * a cycle: escrow sets cashinStartTime and enters the CASHIN context, insertion confirmation marks
 * the bill STACKING and accepts escrow, and then stacked confirmation or a rejection clears the
 * timing fields, leaves CASHIN, and either resets the bill state or marks it RETURNED.
 */
using System;
using System.Linq;
using com.telbeno.cabinet.compliance;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.log;
using com.telbeno.cabinet.model;
using com.telbeno.cabinet.network;
using com.telbeno.cabinet.thread;
using com.telbeno.common.clock;
using com.telbeno.common.fsm;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.common.network;
using com.telbeno.common.utils;

namespace com.telbeno.cabinet.fsm
{
    /// <summary>
    /// Generic over CabinetState and CabinetStateEvent; the protected handlers hold behaviour
    /// common to many states, and runInState (inherited) is what gets stored as the state in which
    /// a disable reason arose.
    /// </summary>
    public abstract class BaseBehaviour : FSMStateBehaviour<CabinetState, CabinetStateEvent>
    {
        private static readonly ILog logger = LoggerFactory.getLogger (typeof(BaseBehaviour));
        
        private bool takingScreenshot = false;
        /// <summary>
        /// Static, so one value is shared by every behaviour instance; it holds the cabinet FSM
        /// state seen at the previous bill acceptor status event. It starts null, so a
        /// default-branch status that arrives before any other status event is always audited.
        /// </summary>
        private static CabinetState? lastBillAcceptorEnabledState = null;

        /// <summary>
        /// A 401 maps to AUTHORIZATION_ERROR, which disableCabinet records even while offline; any
        /// other code becomes GENERIC_HTTP_ERROR with a message such as "http error: 500 - "
        /// followed by the response data.
        /// </summary>
        protected void handleHttpError(NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.code == 401)
            {
                disableCabinet(CabinetDisableReasonType.AUTHORIZATION_ERROR, "Unauthorized.  Please reconnect.");
            }
            else
            {
                disableCabinet(CabinetDisableReasonType.GENERIC_HTTP_ERROR, string.Format("http error: {0}", requestResponse.code) + " - " + requestResponse.data);
            }
        }

        /// <summary>
        /// Forwards only resp.message, so resp must not be null.
        /// </summary>
        protected void disableCabinetWithReasonByMessage(Response resp) {
            disableCabinetWithReasonByMessage(resp.message);
        }

        /// <summary>
        /// Matches the server text exactly and case-sensitively, including the trailing period, so
        /// "Invalid version" without a period falls to GENERIC_SERVER_ERROR. A null message also
        /// reaches the default branch, because C# switch sends null strings to default when there
        /// is no null case.
        /// </summary>
        protected void disableCabinetWithReasonByMessage(string message)
        {
          logger.ERROR(LogCategory.GENERAL,  System.Reflection.MethodBase.GetCurrentMethod().Name + " called with message \"" + message + "\"!");
            switch (message) {
                case "Location not open":
                case "Location is Inactive":
                case "Location not found":
                    disableCabinet (CabinetDisableReasonType.LOCATION_NOT_OPEN_ERROR, message);
                    break;
                case "Quarter not open":
                    disableCabinet(CabinetDisableReasonType.QUARTER_NOT_OPEN_ERROR, message);
                    break;
                case "Device is not enrolled":
                    disableCabinet(CabinetDisableReasonType.DEVICE_NOT_ENROLLED, message);
                    break;
                case "Invalid version.":
                    disableCabinet(CabinetDisableReasonType.INVALID_VERSION, message);
                    break;
                case "Pix operation failed.":
                    disableCabinet(CabinetDisableReasonType.PIX_SYNC_ERROR, message);
                    break;
                default:
                    logger.ERROR(LogCategory.GENERAL, "Unknown error =>" + message);
                    disableCabinet(CabinetDisableReasonType.GENERIC_SERVER_ERROR, message);
                    break;
            }
        }

        /// <summary>
        /// The "Invalid Data." message overrides the caller's type with INVALID_DATA and uses
        /// error_description as the text. Every other message keeps the given type and uses
        /// resp.message.
        /// </summary>
        protected void disableCabinet(CabinetDisableReasonType type, Response resp) {
            if (resp.message == "Invalid Data.") {
                disableCabinet (CabinetDisableReasonType.INVALID_DATA, resp.error_description);
                return;
            } 
            disableCabinet (type, resp.message);
        }

        /// <summary>
        /// Location or quarter closures first send the game back to the lobby. When offline, any
        /// type except AUTHORIZATION_ERROR only moves to CABINET_DISABLED if not already there and
        /// leaves currentDisabledReason unchanged, so the earlier reason is kept. Otherwise a new
        /// reason is stored, tagged with runInState, and Go is called without the isInState check.
        /// </summary>
        public virtual void disableCabinet(CabinetDisableReasonType type, string message)
        {
            logger.ERROR(LogCategory.GENERAL, "DISABLE REASON: ", message);

            if(type == CabinetDisableReasonType.LOCATION_NOT_OPEN_ERROR ||
                type == CabinetDisableReasonType.QUARTER_NOT_OPEN_ERROR) {
                Cabinet.gameFSM.DispatchEventInStates(GameEventType.GAME_REQUEST_LOBBY, null);
            }

            if (Cabinet.status.Offline && type != CabinetDisableReasonType.AUTHORIZATION_ERROR) {
                if (!Cabinet.FSM.isInState (CabinetState.CABINET_DISABLED)) {
                    Cabinet.FSM.Go (CabinetState.CABINET_DISABLED);
                }
            } else {
                Cabinet.status.currentDisabledReason = new CabinetDisableReason (type, this.runInState, message);
                Cabinet.FSM.Go (CabinetState.CABINET_DISABLED);
            }

        }

        /// <summary>
        /// Consuming a ticket is refused with a gameplay-forbidden event unless the cabinet is in
        /// CABINET_ENABLED. Ending gameplay clears both the in-game and play-started flags. Other
        /// game events are ignored here.
        /// </summary>
        public void handleCommonGameEvents(GameEvent gameEvent) 
        {                   
            switch (gameEvent.EventType) 
            {
                case GameEventType.CABINET_CONSUME_TICKET: 
                    if (!Cabinet.FSM.isInState (CabinetState.CABINET_ENABLED)) {
                        emitGamePlayForbidden ("Cabinet is not enabled");
                        return;
                    }
                    break;

                case GameEventType.CABINET_END_GAMEPLAY: 
                    Cabinet.status.inGame = false;
                    Cabinet.status.playStarted = false;
                    break;
            } 
        }

        /// <summary>
        /// Handles IO events that every state reacts to the same way. Cash-in entry, bill acceptor
        /// tilts and printer result statistics are all driven from here.
        /// </summary>
        public void handleCommonIOEvents(IOEvent ioEvent) 
        {         
            switch (ioEvent.EventType) 
            { 
                case IOEventType.BILLACCEPTOR_ESCROWED: 
                    // Setting cashinStartTime marks an active cash-in; the REJECTING check in the
                    // default status branch depends on it being set.
                    Cabinet.model.cashinStartTime = DateTime.Now;
                    Cabinet.hardwareControl.contextEnter (ControlContext.CASHIN);
                    Cabinet.gameFSM.DispatchEventInStates (GameEventType.GAME_STARTED_PROCESSING_BILL);
                    LogHelper.addBillOrVoucherInsertedLog ();
                    break; 
                case IOEventType.SECURE_STORAGE_CORRUPTED: 
                    // ioEvent.Data must be a string here, or the cast throws.
                    ComplianceChecks.markSecureStorageAsCorrupted((string)ioEvent.Data, "Persistent Memory Not Compliant"); 
                    break;
                case IOEventType.PROGRESSIVE_JACKPOT_HALT_UPDATED:
                case IOEventType.PROGRESSIVE_JACKPOT_TILT_UPDATED:
                    GameTiltStatusSender.instance.sendTiltStatus ();
                    break;
                case IOEventType.BILLACCEPTOR_STATUS: 
                    // The event data must be a BillAcceptorStatus, or the unboxing cast throws.
                    var billAcceptorStatus = (BillAcceptorStatus)ioEvent.Data;
                    switch (billAcceptorStatus) 
                    {
                        case BillAcceptorStatus.FAILURE:
                        case BillAcceptorStatus.COMMUNICATION_ERROR:
                        case BillAcceptorStatus.COMMUNICATION_REESTABLISHED:
                        case BillAcceptorStatus.ERROR_GENERIC:
                        case BillAcceptorStatus.ERROR_JAM:
                            LogHelper.addBillValidatorErrorLog (billAcceptorStatus);
                            GameTiltStatusSender.instance.sendTiltStatus ();
                            break;
                        case BillAcceptorStatus.ERROR_STACKER_OPEN:
                            // While in DROP a stacker-open status logs and sends nothing; outside
                            // DROP it writes an audit entry, a tilt update and meters tagged
                            // STACKER_REMOVED.
                            if(!Cabinet.FSM.isInState(CabinetState.DROP)) {
                                LogHelper.saveBillValidatorStackerAuditLog(open: true);
                                GameTiltStatusSender.instance.sendTiltStatus ();
                                MetersSender.instance.sendMeters (Cabinet.ramManager.Meters, NDConst.MeterReason.STACKER_REMOVED);
                            }
                            break;
                        // These normal statuses do nothing, but they still fall through to update
                        // lastBillAcceptorEnabledState below.
                        case BillAcceptorStatus.INITIALIZING:
                        case BillAcceptorStatus.ENABLED:
                        case BillAcceptorStatus.READY_TO_ENABLE:
                        case BillAcceptorStatus.CONNECTED:
                            break;
                        default:
                            // The audit and tilt run only when the FSM state differs from the one
                            // seen at the previous status event. For example, an ENABLED status
                            // followed by another unlisted status, both in the same FSM state,
                            // leaves the second one unaudited.
                            if (lastBillAcceptorEnabledState != Cabinet.FSM.currentStateName) 
                            {
                                LogHelper.saveBillValidatorAuditLog ("BILLACCEPTOR " + Enum.GetName (typeof(BillAcceptorStatus), billAcceptorStatus));
                                GameTiltStatusSender.instance.sendTiltStatus ();
                            }
                            // REJECTING during an active cash-in ends the cash-in and marks the
                            // bill RETURNED; REJECTING with no cashinStartTime only gets the audit
                            // step above.
                            if (Cabinet.model.cashinStartTime.HasValue && BillAcceptorStatus.REJECTING == billAcceptorStatus) 
                            {
                                getOutCashinBecauseOfRejection ();
                                markBillStateAsReturned ();
                            }
                            break;
                    }
                    // Recorded after every status, including the benign ones that take no action.
                    lastBillAcceptorEnabledState = Cabinet.FSM.currentStateName;
                    break;
                case IOEventType.BILLACCEPTOR_STACKED:
                    this.markBillStateAsStacked ();    
                    break;
                // Bills or vouchers reported as already in the stacker at power-up get the same
                // STACKED marking as a normal stack.
                case IOEventType.BILLACCEPTOR_BILL_IN_STACKER: 
                case IOEventType.BILLACCEPTOR_VOUCHER_IN_STACKER:
                    logger.DEBUG (LogCategory.HAL, "Bill or voucher was stacked during power up");
                    this.markBillStateAsStacked ();
                    break;
                // The drivers report a returned bill with no data (only the simulator sends its
                // amount, which nothing here uses).
                case IOEventType.BILLACCEPTOR_BILL_IN_RETURN:
                    this.markBillStateAsStacked ();    
                    break;
                case IOEventType.TICKETPRINTER_SUCCESS: 
                    PrinterHelper.updateSuccessPrintStats ();
                    break;
                case IOEventType.TICKETPRINTER_ERROR:
                    // The event data must be a TicketPrinterStatus; these statistics are always
                    // counted as online.
                    PrinterHelper.updateFailedPrintStats((TicketPrinterStatus)ioEvent.Data, offline: false);
                    TicketInfo ticketInfo = Cabinet.model.lastTicketPrinted.Value;
                    // Only reprints get a historical log entry; a failure on a first print only
                    // updates the statistics above.
                    if(ticketInfo.reprint) 
                    {
                        LogHelper.saveHistoricalLog (string.Format ("{0} TICKET {1}: ({2}", 
                                                                   (ticketInfo.reprint) ?"FAILED TO REPRINT" : "FAILED TO PRINT", 
                                                                    ticketInfo.barcode, 
                                                                    MoneyUtils.centsToDollarString(ticketInfo.amountInCents).ToUpper ()));
                    }
                    break;
            }
        }

        /// <summary>
        /// The bill state is changed and then assigned back through the Value setter, so the model
        /// receives the updated status.
        /// </summary>
        private void markBillStateAsStacked() {
            BillState billState = Cabinet.model.currentBillState.Value;
            billState.status = BillState.BillStateStatus.STACKED;
            Cabinet.model.currentBillState.Value = billState;
        }

        /// <summary>
        /// Called by cash-in states. A return request only tells the hardware to give the bill
        /// back. The later BILL_IN_RETURN event ends the cash-in without changing the bill status.
        /// A cashbox opened or removed does both steps.
        /// </summary>
        protected void handleBillAcceptorCashinExit(IOEvent ioEvent) 
        {            
            switch (ioEvent.EventType) {
                case IOEventType.BILLACCEPTOR_RETURN_ESCROWED_BILL:
                    Cabinet.HAL.billacceptor.returnBill ();
                    break;
                case IOEventType.BILLACCEPTOR_BILL_IN_RETURN: 
                    getOutCashinBecauseOfRejection();
                    break; 
                case IOEventType.BILLACCEPTOR_CASHBOX_OPEN:
                case IOEventType.BILLACCEPTOR_CASHBOX_REMOVED:
                    getOutCashinBecauseOfRejection ();
                    markBillStateAsReturned ();
                    return;
            }
            
        }

        /// <summary>
        /// Clears both cash-in timing fields, leaves the CASHIN context, tells the game that bill
        /// processing is over, and logs the rejection. It does not change the bill status; callers
        /// pair it with markBillStateAsReturned when the bill must be marked.
        /// </summary>
        private void getOutCashinBecauseOfRejection() {
            Cabinet.model.cashinStartTime = null;       
            Cabinet.model.timestampFirstAttempConfirmBillVoucherStackedInServer = null;

            Cabinet.hardwareControl.contextExit (ControlContext.CASHIN);
            Cabinet.gameFSM.DispatchEventInStates(GameEventType.GAME_FINISHED_PROCESSING_BILL);
            LogHelper.addBillOrVoucherRejectedLog ();
        }

        private void updateBillStackedMetrics(int amount) {

            LogHelper.addBillValidatorCashInLog(amount, true);
        }

        /// <summary>
        /// Handles server confirmations and notifications shared by states. The bill and voucher
        /// cases move currentBillState through STACKING, then reset or RETURNED, and keep the
        /// CASHIN context and timing fields in step.
        /// </summary>
        protected void handleCommonStateEvents(CabinetStateEvent stateEvent) 
        {
            switch (stateEvent.EventType) 
            {
                case CabinetStateEventType.BILL_INSERTED_CONFIRMATION_SUCCEEDED: 
                    // On a successful insertion confirmation the bill is stamped STACKING with the
                    // current time before acceptEscrow asks the hardware to stack it.
                    BillState insertedBillState = Cabinet.model.currentBillState.Value; 
                    insertedBillState.status = BillState.BillStateStatus.STACKING; 
                    insertedBillState.timestamp = DateTime.Now; 
                    
                    Cabinet.model.currentBillState.Value = insertedBillState; 
                    Cabinet.HAL.billacceptor.acceptEscrow(); 
                    break; 
                case CabinetStateEventType.BILL_INSERTED_CONFIRMATION_FAILED: 
                    BillState billState = Cabinet.model.currentBillState.Value; 
                    // stateEvent.Data must be a Response here.
                    Response response = (Response)stateEvent.Data;
                    
                    // Going over the credit limit only shows an alert and returns the bill; the
                    // early return skips both the timeout audit and disabling the cabinet.
                    if(response.message == "Bill inserted takes credit meter over limit.") {
                        Cabinet.gameEvents.dispatch (GameEventType.GAME_ALERT, "A nota inserida excedeu o limite máximo de creditos.");
                        Cabinet.HAL.billacceptor.returnBill (); 
                        return;
                    }

                    // A timeout adds an audit entry with the bill amount before the cabinet is
                    // disabled.
                    if(response.error_description == CabinetErrorReason.TIMEOUT) {
                        LogHelper.saveBillValidatorRejectedByTimeoutAuditLog(billState.amount);
                    }

                    // The cabinet is disabled first, with INVALID_DATA replacing
                    // BILLACCEPTOR_ERROR when the message is "Invalid Data.", and then the bill is
                    // returned.
                    this.disableCabinet (CabinetDisableReasonType.BILLACCEPTOR_ERROR, response);      
                    Cabinet.HAL.billacceptor.returnBill (); 
                    
                    break; 
                case CabinetStateEventType.BILL_STACKED_CONFIRMATION_SUCCEDEED: 
                    // For bills the event data carries the credited amount as an int; the voucher
                    // path instead reads the amount stored on the bill state.
                    int amount = (int)stateEvent.Data;
                    this.cashinWasSuccessfull (amount);

                    Cabinet.model.resetBillState (); 
                    break; 
                case CabinetStateEventType.BILL_STACKED_CONFIRMATION_FAILED: 
                    // Leaves the cash-in but clears only cashinStartTime. The bill is marked
                    // RETURNED only when the server message is one of ErrorConst.billWarnings; the
                    // null check keeps a missing message out of that lookup.
                    Cabinet.model.cashinStartTime = null;
                    Cabinet.hardwareControl.contextExit (ControlContext.CASHIN);
                                            
                    Response billFailedResponse = (Response)stateEvent.Data; 
                    
                    if((billFailedResponse.message != null) && ErrorConst.billWarnings.Contains(billFailedResponse.message)) {
                        this.markBillStateAsReturned();
                    }
                    
                    break;
                case CabinetStateEventType.VOUCHER_INSERTED_CONFIRMATION_SUCCEEDED: 
                    VoucherRecordAnswer voucher = (VoucherRecordAnswer)stateEvent.Data; 
                    BillState voucherState = Cabinet.model.currentBillState.Value;
                    // The voucher value comes from the server answer and is stored on the bill
                    // state, where VOUCHER_STACKED_CONFIRMATION_SUCCEDEED later reads it for
                    // crediting.
                    voucherState.amount = voucher.amount; 
                    voucherState.status = BillState.BillStateStatus.STACKING; 
                    voucherState.timestamp = System.DateTime.Now; 
                    
                    Cabinet.model.currentBillState.Value = voucherState; 
                    Cabinet.HAL.billacceptor.acceptEscrow (); 
                    break; 
                case CabinetStateEventType.VOUCHER_INSERTED_CONFIRMATION_FAILED: 
                    BillState voucherErrorState = Cabinet.model.currentBillState.Value; 
                    Response voucherErrorResponse = (Response)stateEvent.Data; 

                    // Over the credit limit the voucher is returned, the cash-in ends and the
                    // state is marked RETURNED, all without disabling the cabinet.
                    if (voucherErrorResponse.message == "Bill inserted takes credit meter over limit.") {
                        Cabinet.gameEvents.dispatch (GameEventType.GAME_ALERT, "A nota inserida excedeu o limite máximo de creditos.");
                        Cabinet.HAL.billacceptor.returnBill();
                        this.getOutCashinBecauseOfRejection();
                        this.markBillStateAsReturned();
                        return;
                    }

                    // Order: optional timeout audit, disable, physical return, leave cash-in, mark
                    // RETURNED, then show error_description to the game as an alert and log it.
                    if(voucherErrorResponse.error_description == CabinetErrorReason.TIMEOUT) {
                        LogHelper.saveVoucherRejectedByTimeoutAuditLog(voucherErrorState.amount);
                    }
                    this.disableCabinet (CabinetDisableReasonType.BILLACCEPTOR_ERROR, voucherErrorResponse);                    
                    Cabinet.HAL.billacceptor.returnBill (); 
                    this.getOutCashinBecauseOfRejection ();
                    this.markBillStateAsReturned ();
                    
                    Cabinet.gameEvents.dispatch (GameEventType.GAME_ALERT, voucherErrorResponse.error_description);
                    LogHelper.addVoucherNotConfirmedLog (voucherErrorResponse.error_description);
                    break; 
                case CabinetStateEventType.VOUCHER_STACKED_CONFIRMATION_SUCCEDEED: 
                    BillState stackedVoucherState = Cabinet.model.currentBillState.Value;
                    // A stacked confirmation for a bill already marked RETURNED only cleans up:
                    // the timing fields are cleared, CASHIN is left and the state is reset, with
                    // no credit event sent.
                    if (stackedVoucherState.status == BillState.BillStateStatus.RETURNED) 
                    {
                        Cabinet.model.cashinStartTime = null;

                        Cabinet.model.timestampFirstAttempConfirmBillVoucherStackedInServer = null; 
                        
                        Cabinet.hardwareControl.contextExit (ControlContext.CASHIN);
                        Cabinet.model.resetBillState ();
                        break; 
                    }

                    // Otherwise the amount stored at insertion confirmation is credited and
                    // logged, and then the bill state is reset.
                    int stackedVoucherAmount = stackedVoucherState.amount; 
                    this.cashinWasSuccessfull (stackedVoucherAmount);
                    LogHelper.addVoucherStackedLog (stackedVoucherAmount);
                    Cabinet.model.resetBillState ();
                    break; 
                case CabinetStateEventType.VOUCHER_STACKED_CONFIRMATION_FAILED: 
                    Response voucherResponse = (Response)stateEvent.Data;            
                    // Leaves the cash-in and logs the error; markBillStateAsReturned also clears
                    // the first-attempt timestamp.
                    Cabinet.model.cashinStartTime = null; 
                    Cabinet.hardwareControl.contextExit (ControlContext.CASHIN); 
                    LogHelper.addVoucherNotStackedLog (voucherResponse.error_description); 
                    
                    markBillStateAsReturned (); 
                    break; 
                case CabinetStateEventType.SEND_GAME_PIX_GET_BALANCE_RESPONSE_SUCCEDED:
                    PixGetBalanceAnswer res = (PixGetBalanceAnswer)stateEvent.Data; 
                    // The returned balance replaces the credit meter and is forwarded to the game
                    // in the same value.
                    Cabinet.model.updateCredits(res.balance);
                    Cabinet.gameFSM.DispatchEventInStates (GameEventType.PIX_CREDITS_UPDATED, res.balance); 
                    break; 
                case CabinetStateEventType.SEND_GAME_PIX_GET_BALANCE_RESPONSE_FAILED:
                    logger.DEBUG (LogCategory.PIX, "Pix get balance failed"); 
                    Cabinet.gameFSM.DispatchEventInStates (GameEventType.PIX_CREDITS_UPDATED_FAILED); 
                    break; 
                case CabinetStateEventType.PIX_SYNC_BALANCE_RESPONSE_SUCCEDED:
                    Cabinet.gameFSM.DispatchEventInStates(GameEventType.PIX_SYNC_CREDITS_SUCCEDED);
                    break;

                case CabinetStateEventType.PIX_SYNC_BALANCE_RESPONSE_FAILED:
                    logger.DEBUG(LogCategory.PIX, "Pix Sync credits failed");
                    Cabinet.gameFSM.DispatchEventInStates(GameEventType.PIX_SYNC_CREDITS_FAILED);
                    break;
                
                // Pix sync results themselves need no common handling.
                case CabinetStateEventType.PIX_SYNC_RESPONSE_SUCCEDED:
                case CabinetStateEventType.PIX_SYNC_RESPONSE_FAILED: 
                    break;

                case CabinetStateEventType.SEND_GAME_PIX_TRANSACTION_HISTORY_RESPONSE_SUCCEDED:
                    CabinetNetwork.PixHistoryAnswer getTransactionsResponse = (CabinetNetwork.PixHistoryAnswer)stateEvent.Data;
                    Cabinet.gameFSM.DispatchEventInStates(GameEventType.GAME_PIX_HISTORY_TRANSACTION_PAGE_SUCCEDED, getTransactionsResponse);
                    break;
                case CabinetStateEventType.SEND_GAME_PIX_TRANSACTION_HISTORY_RESPONSE_FAILED:
                    logger.DEBUG(LogCategory.PIX, "Pix transaction history failed");
                    Cabinet.gameFSM.DispatchEventInStates(GameEventType.GAME_PIX_HISTORY_TRANSACTION_PAGE_FAILED);
                    break;
                case CabinetStateEventType.REQUEST_SOFTWARE_COMMAND_NOTIFICATION: 
                    RequestSoftwareCommandNotification softwareCommandNotif = (RequestSoftwareCommandNotification)stateEvent.Data;
                    
                    if (softwareCommandNotif.commandEnum == TerminalCommand.TAKE_METER_SNAPSHOT) {
                        // Only the exact text "DAILY" in data1 gives a DAILY snapshot; any other
                        // value, null included, is sent as DEMAND.
                        var reason = (softwareCommandNotif.data1 == "DAILY") ? NDConst.MeterReason.DAILY : NDConst.MeterReason.DEMAND;
                        MetersSender.instance.sendMeters(Cabinet.ramManager.Meters, reason);
                    } else if (softwareCommandNotif.commandEnum == TerminalCommand.UPLOAD_DEBUG_LOGS) {
                        UploadLog.uploadLogs(null);
                    }
                    else if (softwareCommandNotif.commandEnum == TerminalCommand.GAME_PLAY_RESULTS) {
                        // data1 must be a valid Guid string; otherwise the Guid constructor throws
                        // FormatException.
                        CabinetHelpers.sendGamePlayResults(new Guid(softwareCommandNotif.data1));
                    }
                    else if (softwareCommandNotif.commandEnum == TerminalCommand.SCREEN_SNAPSHOT) {
                        // The upload runs while holding GAMERECALL_GLOBAL_LOCK, so it cannot
                        // overlap other code that holds that lock.
                        lock (ScreenSaveToFileThread.GAMERECALL_GLOBAL_LOCK) {
                            // Builds the name from Unix milliseconds, for example "snap" +
                            // "1234567890123" + ".png" in the temp directory, so two snapshots get
                            // different names unless they fall in the same millisecond.
                            string path = System.IO.Path.GetTempPath() + "snap" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString() + ".png";
                            
                            CabinetHelpers.uploadScreenshot(path);
                        }
                    }
                    else
                    {
                        handleSoftwareCommandHardwareRelatedNotification(softwareCommandNotif);
                    }
                    break;
                case CabinetStateEventType.GENERIC_NOTIFICATION: 
                    // stateEvent.Data must be a GenericNotification. Types not listed below are
                    // ignored here.
                    GenericNotification genericNotif = (GenericNotification)stateEvent.Data;

                    if (genericNotif.nameEnum == GenericNotificationType.FORCE_LOGOUT) {
                        Cabinet.gameFSM.DispatchEventInStates (GameEventType.GAME_REQUEST_LOBBY); 
                    } else if (genericNotif.nameEnum == GenericNotificationType.SITE_CLOSED) {
                        // If siteStatus exists but has no siteStatus answer, a placeholder with
                        // zero ids, open set to 0 and current timestamps is created, so the site
                        // is recorded as closed either way.
                        if (Cabinet.model.siteStatus != null) {
                            if (Cabinet.model.siteStatus.siteStatus == null) {
                                Cabinet.model.siteStatus.siteStatus = new SiteStatusAnswer () 
                                {
                                    id_site = 0,
                                    create_timestamp = GlobalClock.NowAsTimestamp (),
                                    id_site_status = 0,
                                    open = 0, 
                                    open_timestamp = GlobalClock.NowAsTimestamp (),
                                    update_timestamp = GlobalClock.NowAsTimestamp ()
                                };
                            }
                            Cabinet.model.siteStatus.siteStatus.open = 0;
                        }
                        // In OPERATOR the closure stops here, which also skips the lobby request
                        // at the end of this branch.
                        if (Cabinet.FSM.isInState (CabinetState.OPERATOR)) {
                            break;
                        }
                        // When the jackpot is locked the FSM is left alone. Otherwise, outside a
                        // game with a JACKPOT context active, the game is told to confirm the
                        // jackpot lock. Failing that, outside CASHOUT, a positive credit meter
                        // leads to CASHOUT with the completion sound pending, and zero credits
                        // lead to PREPARE_TO_ENABLE.
                        if(!Cabinet.model.jackpotLocked) {
                            if(!Cabinet.status.inGame && 
                                    Cabinet.hardwareControl.containsAny(
                                        new ControlContext[] { 
                                            ControlContext.JACKPOT 
                                    })) {
                                
                                Cabinet.gameFSM.DispatchEventInStates (GameEventType.GAME_JACKPOT_LOCK_CONFIRM_AUTOMATICALLY);
                            }
                            else if (!Cabinet.FSM.isInState (CabinetState.CASHOUT)) {

                                if (Cabinet.model.credit_meter > 0) {
                                    Cabinet.model.completeCashoutSoundPendingPlay = true;
                                    Cabinet.FSM.Go (CabinetState.CASHOUT);
                                } else {
                                    Cabinet.FSM.Go (CabinetState.PREPARE_TO_ENABLE); 
                                }
                            }
                        }
                        // Runs for every site closure that got past the OPERATOR check, whatever
                        // happened with the jackpot or cashout.
                        Cabinet.gameFSM.DispatchEventInStates (GameEventType.GAME_REQUEST_LOBBY);
                    } else if (genericNotif.nameEnum == GenericNotificationType.PLAYER_SESSION_CHANGE) {
                        Cabinet.network.getCurrentSession();
                        Cabinet.gameFSM.DispatchEventInStates (GameEventType.GAME_REQUEST_LOBBY); 
                    } else if (genericNotif.nameEnum == GenericNotificationType.GET_LOBBY_INFO) {
                        Cabinet.gameEvents.dispatch(GameEventType.GAME_LOBBY_INFO_CHANGED, null);
                    } else if (genericNotif.nameEnum == GenericNotificationType.COMPLETE_DROP) {
                        Cabinet.gameEvents.dispatch(GameEventType.GAME_DROP_FINISHED, null);
                    } else if (genericNotif.nameEnum == GenericNotificationType.QUARTER_OPENING) {
                        // Unlike the other notifications, the quarter opening forwards both the
                        // raw event data and the event Id to the game.
                        Cabinet.gameEvents.dispatch(GameEventType.GAME_QUARTER_OPENING, stateEvent.Data, stateEvent.Id);
                    }
                    break; 
                case CabinetStateEventType.CONSUME_TICKET_SUCEEDED: 
                    // Ticket results are forwarded only outside CABINET_ENABLED; in that state
                    // this handler drops both the success and the failure.
                    if (!Cabinet.FSM.isInState (CabinetState.CABINET_ENABLED)) { 
                        Cabinet.gameFSM.DispatchEventInStates (GameEventType.GAME_CONSUME_TICKET_SUCCEEDED, stateEvent.Data); 
                    }
                    break; 
                case CabinetStateEventType.CONSUME_TICKET_FAILED: 
                    if (Cabinet.FSM.isInState (CabinetState.CABINET_ENABLED)) {
                        break;
                    }
                    handleConsumeTicketFailed((Response) stateEvent.Data);
                    break; 
                case CabinetStateEventType.AUTOPLAY_ADD_CASH_SUCCEEDED:
                    // Reads the stored autoplay bill and reports it as stacked; the result comes
                    // back as AUTOPLAY_ADD_CASH_STACKED_SUCCEEDED or
                    // AUTOPLAY_ADD_CASH_STACKED_FAILED.
                    BillState data = Cabinet.model.autoplayBillState; 
                    Cabinet.network.autoplayAddCashStacked (data.amount.ToString (), data.guid.ToString ()); 
                    break; 
                case CabinetStateEventType.AUTOPLAY_ADD_CASH_FAILED:
                    Cabinet.gameEvents.dispatch (GameEventType.GAME_AUTOPLAY_ADD_CASH_FAILED); 
                    break; 
                case CabinetStateEventType.AUTOPLAY_ADD_CASH_STACKED_SUCCEEDED:
                    Cabinet.gameEvents.dispatch (GameEventType.GAME_AUTOPLAY_ADD_CASH_SUCCEEDED); 
                    break; 
                case CabinetStateEventType.AUTOPLAY_ADD_CASH_STACKED_FAILED:
                    Cabinet.gameEvents.dispatch (GameEventType.GAME_AUTOPLAY_ADD_CASH_FAILED); 
                    break;
                // No action here; the first three types get their handling in
                // handleCommonNetworkErrors.
                case CabinetStateEventType.NETWORK_HTTP_ERROR: 
                case CabinetStateEventType.NETWORK_FAILED: 
                case CabinetStateEventType.POLL_NETWORK_FAILED: 
                case CabinetStateEventType.TERMINAL_DISABLE_NOTIFICATION:
                    break;
                case CabinetStateEventType.INTERNET_CONNECTIVITY_CHANGED: 
                    bool connectivityStatus = (bool)stateEvent.Data;
                    // Only updates the poller; the loss of connectivity also stops polling, while
                    // disabling the cabinet is left to disableCabinetIfLostInternetConnectivity.
                    Cabinet.networkPoll.Connected = connectivityStatus;
                    
                    if (!connectivityStatus) {
                        Cabinet.networkPoll.StopPolling(); 
                    }
                    break;
            }
        }

        /// <summary>
        /// Does nothing when there is no current bill state. Otherwise it marks the bill RETURNED,
        /// writes it back and clears the first-attempt confirmation timestamp.
        /// </summary>
        private void markBillStateAsReturned() {
            BillState billState = Cabinet.model.currentBillState.Value;

            if(billState != null) {
                billState.status = BillState.BillStateStatus.RETURNED;
                
                Cabinet.model.currentBillState.Value = billState;
                Cabinet.model.timestampFirstAttempConfirmBillVoucherStackedInServer = null;
            }
        }

        /// <summary>
        /// Clears both timing fields, leaves CASHIN and tells the game the amount credited; callers
        /// reset the bill state afterwards.
        /// </summary>
        private void cashinWasSuccessfull(int amount) {
            Cabinet.model.cashinStartTime = null;
                        
            Cabinet.model.timestampFirstAttempConfirmBillVoucherStackedInServer = null;

            Cabinet.hardwareControl.contextExit (ControlContext.CASHIN);
            Cabinet.gameEvents.dispatch (GameEventType.GAME_CASHIN_SUCCESSFULLY, amount);
        }

        /// <summary>
        /// The &amp;&amp; short-circuit makes sure Data is cast to GenericNotification only for
        /// GENERIC_NOTIFICATION events.
        /// </summary>
        protected bool isStartDropNotification (CabinetStateEvent stateEvent)
        {
            return stateEvent.EventType == CabinetStateEventType.GENERIC_NOTIFICATION && 
                ((GenericNotification)stateEvent.Data).nameEnum == GenericNotificationType.START_DROP;
        }

        /// <summary>
        /// dropRequested is set before any check, so the drop stays pending while a game loads. In
        /// a game context the start time is stamped and the game is sent to the lobby, which needs
        /// siteStatus.dropStatus to be non-null. A locked jackpot goes to JACKPOT_LOCKED; otherwise
        /// the cabinet goes straight to DROP.
        /// </summary>
        protected void handleDropImmediately (CabinetStateEvent stateEvent)
        {
            if (isStartDropNotification (stateEvent)) {
                Cabinet.model.dropRequested = true;

                if (Cabinet.status.isGameLoading) {
                    return;
                }
                else if (Cabinet.hardwareControl.isInGameContext ()) {
                    Cabinet.model.siteStatus.dropStatus.start_drop_timestamp = GlobalClock.NowAsTimestamp ();
                    Cabinet.gameFSM.DispatchEventInStates (GameEventType.GAME_REQUEST_LOBBY, null);
                    return;
                }
                else if(Cabinet.model.jackpotLocked) {                    
                    Cabinet.FSM.Go (CabinetState.JACKPOT_LOCKED);
                    return;
                }
                else{
                    Cabinet.FSM.Go (CabinetState.DROP);
                }
                
            }
        }

        /// <summary>
        /// Records the drop request without acting on it, for states that must finish first.
        /// </summary>
        protected void postponeDrop (CabinetStateEvent stateEvent)
        {
            if (isStartDropNotification (stateEvent)) {
                Cabinet.model.dropRequested = true;
            }
        }

        /// <summary>
        /// Clears the pending session to an empty string, confirms the last printed ticket and
        /// clears the end-of-day cashout flag.
        /// </summary>
        protected void pixSyncClearPendingTicket()
        {       
            Cabinet.model.pendingSession.Value = "";
            PrinterHelper.confirmLastPrintedTicket ();
            Cabinet.model.performingEndOfDayCashout = false;
        }

        /// <summary>
        /// A null response is treated as offline: its message and description become "Offline" with
        /// the current time, so none of the follow-up branches match. The balance always comes from
        /// the local credit meter. The game is told of the failure before the cabinet may be
        /// disabled or the session refreshed.
        /// </summary>
        protected void handleConsumeTicketFailed(Response ticketFailedResponse)
        {
            ConsumeTicketFailedResponse ticketFailed = new ConsumeTicketFailedResponse();
            if (ticketFailedResponse != null) {
                ticketFailed.copyResponse (ticketFailedResponse);
            }
            else {
                ticketFailed.current_time = GlobalClock.Now ();
                ticketFailed.error_description = ticketFailed.message= "Offline";
            }
            ticketFailed.balance = Cabinet.model.credit_meter;
            string logMsg = "game play Failed: " + ticketFailed.message + ", " + ticketFailed.error_description;
            logger.INFO (LogCategory.GAME_RECALL, logMsg);

            Cabinet.gameFSM.DispatchEventInStates (GameEventType.GAME_CONSUME_TICKET_FAILED, ticketFailed); 
            if (ticketFailed.message == "Location not open") { 
                this.disableCabinet (CabinetDisableReasonType.LOCATION_NOT_OPEN_ERROR, "Location not open"); 
            } else if (ticketFailed.message == "Pix operation failed.") {
                // The message mapping turns "Pix operation failed." into PIX_SYNC_ERROR; the
                // response here is non-null, because a null one would carry "Offline".
                this.disableCabinetWithReasonByMessage (ticketFailedResponse);
            }
            else if (ticketFailed.message == "Not found.")
            {
                Cabinet.network.getCurrentSession();
            }
        }

        /// <summary>
        /// Builds a failure response that did not come from the server, with the reason in both
        /// message and error_description, so the game handles it like a failed ticket consumption.
        /// </summary>
        protected void emitGamePlayForbidden(string forbidMessage)
        {
            ConsumeTicketFailedResponse ticketForwarded = new ConsumeTicketFailedResponse(); 
            ticketForwarded.balance = Cabinet.model.credit_meter;
            ticketForwarded.current_time = GlobalClock.Now ();
            ticketForwarded.error_description = ticketForwarded.message = forbidMessage; 
            logger.DEBUG (LogCategory.GAME_RECALL, "forbidden: " + forbidMessage);
            logger.PLAYER_DEBUG (LogCategory.GAME_RECALL, "forbidden: " + forbidMessage);
            Cabinet.gameFSM.DispatchEventInStates (GameEventType.GAME_GAMEPLAY_FORBIDDEN, ticketForwarded);
        }

        protected void handleCommonNetworkErrors(CabinetStateEvent stateEvent) 
        {
            switch (stateEvent.EventType) 
            {
                // Data must be the RequestResponse of the failed call.
                case CabinetStateEventType.NETWORK_HTTP_ERROR: 
                    var requestResponse = (NetworkManager.RequestResponse) stateEvent.Data;
                    this.handleHttpError (requestResponse);
                    break; 
                case CabinetStateEventType.NETWORK_FAILED: 
                    // Data holds the event type of the request that failed; its name goes into the
                    // reason, giving "OFFLINE - " followed by that name.
                    var stateEventType = (CabinetStateEventType) stateEvent.Data;
                    this.handleOffline (Enum.GetName (typeof(CabinetStateEventType), stateEventType));
                    break;
                
                case CabinetStateEventType.POLL_NETWORK_FAILED:
                    // Polling stops before the error is looked at, whichever path follows.
                    Cabinet.networkPoll.StopPolling ();
                    try {
                        
                        HttpError httpError = (HttpError)stateEvent.Data;
                        // A network-level error counts as offline, for example "OFFLINE - HTTP
                        // CODE 503". Any other error builds a response with only the code set, so
                        // a 401 still becomes an authorization error and other codes give "http
                        // error: 500 - " with no data.
                        if (httpError.networkError) {
                            this.handleOffline (String.Format ("HTTP CODE {0}", httpError.httpCode));
                        } else {
                            var httpResponse = new NetworkManager.RequestResponse ();
                            httpResponse.code = httpError.httpCode;
                            this.handleHttpError (httpResponse);
                        }
                    } catch (Exception e) { 
                        this.handleOffline (e.Message);
                    }

                    break;
                case CabinetStateEventType.INTERNET_CONNECTIVITY_CHANGED:
                    break;
            }
        }

        /// <summary>
        /// Every offline disable goes through here with the OFFLINE_ERROR type and an "OFFLINE - "
        /// prefix on the reason.
        /// </summary>
        private void handleOffline(string reason)  
        { 
            this.disableCabinet (CabinetDisableReasonType.OFFLINE_ERROR, "OFFLINE - " + reason); 
        }

        /// <summary>
        /// printerError only suppresses the reprint; the printer and bill acceptor resets log an
        /// audit entry before resetting. Other commands are ignored.
        /// </summary>
        protected void handleSoftwareCommandHardwareRelatedNotification(RequestSoftwareCommandNotification notif, bool printerError = false)
        {
            switch (notif.commandEnum) 
            {
                case TerminalCommand.REPRINT_LAST_TICKET:
                    if(!printerError) {
                        PrinterHelper.printLastTicket (true);
                    }
                    break;
                case TerminalCommand.RESET_PRINTER: 
                    LogHelper.savePrinterLog ("PRINTER REMOTE RESET"); 
                    Cabinet.HAL.ticketprinter.reset (); 
                    break;
                case TerminalCommand.RESET_BILLACCEPTOR: 
                    LogHelper.saveBillValidatorAuditLog ("BILLACCEPTOR REMOTE RESET"); 
                    Cabinet.HAL.billacceptor.reset (); 
                    break;
            }
        }

        public bool isInDropMode() {
            return Cabinet.status.isInDropMode ();
        }

        /// <summary>
        /// The game receives a two-element array with the previous status first and the immutable
        /// status second.
        /// </summary>
        public static void sendTiltStatusToGame(TiltStatus previous, TiltStatus immutable) {

            Cabinet.gameEvents.dispatch(GameEventType.GAME_CABINET_TILTS_STATUS, new TiltStatus[] { previous, immutable });
        }

        /// <summary>
        /// Outside CASHOUT and DROP, soft, hard and intermediate statuses all count as errors;
        /// inside those states only hard errors do. Errors update the failed-print statistics,
        /// counted as offline when no session is active; any other status sends tilts and logs the
        /// printer as ready.
        /// </summary>
        public static void handlePrinterStatusChanged(TicketPrinterStatus ticketPrinterStatus) {
            bool isError = TicketPrinterStatusUtils.isSoftOrHardError(ticketPrinterStatus) ||
                           TicketPrinterStatusUtils.isIntermediateState(ticketPrinterStatus);

            if (Cabinet.FSM.isInState(CabinetState.CASHOUT) || Cabinet.FSM.isInState(CabinetState.DROP)) {
                isError = TicketPrinterStatusUtils.isHardError(ticketPrinterStatus);
            }

            if (isError) {
                PrinterHelper.updateFailedPrintStats(ticketPrinterStatus, offline: !Cabinet.status.session_active);
            }
            else {
                GameTiltStatusSender.instance.sendTiltStatus();
                LogHelper.savePrinterLog("PRINTER READY");
            }
        }


        protected void resetCreditsMeter() {
            // Sets the credit meter to zero through the same updateCredits path used for balance
            // updates.
            Cabinet.model.updateCredits(0);
        }

        /// <summary>
        /// Only a change to false disables the cabinet, with reason "LOST CONNECTION"; regaining
        /// connectivity is ignored here.
        /// </summary>
        protected void disableCabinetIfLostInternetConnectivity (CabinetStateEvent stateEvent) 
        {
            if (stateEvent.EventType == CabinetStateEventType.INTERNET_CONNECTIVITY_CHANGED) {
                bool connectivityStatus = (bool)stateEvent.Data;
                if (connectivityStatus == false) {
                    disableCabinet (CabinetDisableReasonType.OFFLINE_ERROR, "LOST CONNECTION");
                }
            }
        }
        
    }
}
