/*
 * Runs the cash-box drop procedure in the DROP state as a sequence of phases. The current phase is
 * stored in Cabinet.status.currentDropPhase, so entering the state again resumes where it stopped.
 * processNextState acts on each phase and sends server requests; their Guid ids are kept in the
 * step fields so OnStateEvent can match each reply to the request that asked for it. The flow
 * checks drop mode, cashes out remaining credits with a printed voucher, waits for the stacker to
 * be removed, records the drop time, waits for it to be replaced, and leaves on COMPLETE_DROP or
 * when the drop is cancelled.
 */
using System;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.model;
using com.telbeno.cabinet.network;
using com.telbeno.common.clock;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.network;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;

namespace com.telbeno.cabinet.fsm
{
    public class CabinetDropBehaviour : BaseBehaviour
    {
        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetDropBehaviour));

        /// <summary>
        /// Ensures the stacker-removed report, meter send and receipt steps run only once per entry
        /// into the state.
        /// </summary>
        private bool requestedReceiptPrint;
        /// <summary>
        /// Set from the current tilt on entry and then by bill-acceptor FAILURE states. Once true,
        /// it stays true until the next entry.
        /// </summary>
        private bool stackerWasOpened;
        private bool stackerWasClosed;


        /// <summary>
        /// Each id correlates one request's reply: site status, current session, next voucher, and
        /// the extra site-status check made when resuming.
        /// </summary>
        private Guid step_1;
        private Guid step_2;
        private Guid step_3;
        private Guid step_additional;


        public override CabinetState runInState => CabinetState.DROP;

        public override void OnStateEnter()
        {
            // Clears the drop request flag on entry.
            Cabinet.model.dropRequested = false;

            // Enters the DROP hardware context with the operator key handler; OnStateExit leaves
            // the context again.
            Cabinet.hardwareControl.contextEnter(ControlContext.DROP, CabinetHelpers.defaultOperatorKeyHandler);
            Cabinet.ioEvents.registerCallback(OnIOEvent);
            Cabinet.gameEvents.dispatch(GameEventType.GAME_GO_TO_DROP, null);

            stackerWasClosed = false;
            // Lets a stacker that is already open count as removed.
            stackerWasOpened = Cabinet.status.tilts.billAcceptorStackerOpen;

            requestedReceiptPrint = false;

            Cabinet.status.startChecker();
            // Polling is started only if it is not already running, since the disabled state stops
            // it.
            if (!Cabinet.networkPoll.PoolingEnabled)
            {
                Cabinet.networkPoll.StartPolling("session_token", Cabinet.model.session_token);
            }


            if (Cabinet.status.currentDropPhase == DropPhase.NONE)
            {
                // this means the drop dispatched is starting now, not from saved state
                updateStatus("DROP STARTED");
                // A fresh drop returns here, so the extra site-status request below is sent only
                // when resuming a saved phase.
                this.processNextState(DropPhase.DROP_MODE_CHECK);
                return;
            }
            else
            {
                DropPhase phase = Cabinet.status.currentDropPhase;
                logger.DEBUG(LogCategory.CABINET_STATE, "Drop interruped, continuying from phase: ", phase);
                this.processNextState(phase); // go from where we were
            }
            // This step is just in case we are at another store and the state of the cabinet is now closed. We won't see the LOCATION_CLOSE event if that's the case and might get a deadlock
            step_additional = Cabinet.network.getSiteStatus();  
           
        }

        /// <summary>
        /// Saves the phase first, then performs its step. Some phases move on by calling this
        /// method again, so one call can pass through several phases.
        /// </summary>
        public void processNextState(DropPhase phase)
        {
            // After previous request check, get the backend session details and offer cashout, if credits still available

            Cabinet.status.currentDropPhase = phase;
            logger.DEBUG(LogCategory.CABINET_STATE, "Current phase: ", phase);

            switch (Cabinet.status.currentDropPhase)
            {
                case DropPhase.DROP_MODE_CHECK:
                    step_1 = Cabinet.network.getSiteStatus();
                    break;
                case DropPhase.SESSION_CASHOUT: // Check last session for pending cashout
                    PrinterHelper.configureLastTicket(TicketType.CASHOUT, 0);
                    step_2 = Cabinet.network.getCurrentSession();
                    break;
                // Called again on every bill-acceptor change while in this phase. It prompts until
                // the stacker is seen open, then reports it once.
                case DropPhase.WAIT_STACKER_OPEN:
                    if (!stackerWasOpened)
                    {
                        updateStatus("REMOVE THE STACKER");
                    }
                    else if (!requestedReceiptPrint && stackerWasOpened)
                    {
                        updateStatus("STACKER REMOVED");
                        sendStackerStatusToServer(true);
                        MetersSender.instance.sendMeters(Cabinet.ramManager.Meters, NDConst.MeterReason.DROP);
                        // The nested calls end in WAIT_DROP_END, and the flag is set after they
                        // return; the phase is then WAIT_DROP_END.
                        processNextState(DropPhase.PRINT_RECEIPT);
                        requestedReceiptPrint = true;  // so not to ask more than once
                    }

                    break;

                case DropPhase.PRINT_RECEIPT:
                    // There might be pending credits after meters were sent in the middle an outstanding bill was inserted, so we don't reset them here
                    logger.INFO(LogCategory.CABINET_STATE, "Drop meters reset");
                    // Stores the drop time as text from GlobalClock, then moves straight on to
                    // waiting for the drop to end.
                    Cabinet.model.lastDropTime.Value = GlobalClock.Now().ToString();
                    processNextState(DropPhase.WAIT_DROP_END);
                    break;

                case DropPhase.WAIT_DROP_END:
                    // Once the stacker has been closed, each call here reports it again and sends
                    // tilt status. The drop still ends only on a COMPLETE_DROP notification.
                    if (stackerWasClosed)
                    {
                        updateStatus("STACKER REPLACED. WAITING FOR DROP COMPLETE");
                        sendStackerStatusToServer(false);
                    }

                    break;
            }
        }

        public override void OnStateEvent(CabinetStateEvent stateEvent)
        {
            handleCommonNetworkErrors(stateEvent);
            handleCommonStateEvents(stateEvent);

            // Losing internet connectivity during a drop disables the cabinet.
            disableCabinetIfLostInternetConnectivity(stateEvent);

            switch (stateEvent.EventType)
            {
                case CabinetStateEventType.GET_SITE_STATUS_SUCCEEDED:
                    // Reply to the drop-mode check. If the site is not in drop mode, the drop is
                    // cancelled; credits above 0 lead to cashout; with 0 credits it goes straight
                    // to stacker removal.
                    if (stateEvent.Id == step_1)
                    {
                        if (!isInDropMode())
                        {
                            updateStatus("DROP CANCELED");
                            exitDrop();
                        }
                        else if (Cabinet.model.credit_meter > 0)
                        {
                            updateStatus("THERE ARE CREDITS, PLEASE WAIT TO REMOVE STACKER");
                            processNextState(DropPhase.SESSION_CASHOUT);
                        }
                        else
                        {
                            logger.DEBUG(LogCategory.CABINET_STATE, "Credits are 0, no need to cashout");
                            processNextState(DropPhase.WAIT_STACKER_OPEN);
                        }
                    }
                    else if (stateEvent.Id == step_additional)
                    {
                        if (!isInDropMode())
                        {
                            // The drop from server got canceled
                            updateStatus("DROP CANCELED");
                            exitDrop();
                        }
                    }
                    break;
                // A site-status failure disables the cabinet whichever request it came from, since
                // the id is not checked.
                case CabinetStateEventType.GET_SITE_STATUS_FAILED:
                    disableCabinetWithReasonByMessage((Response)stateEvent.Data);
                    break;
                case CabinetStateEventType.GET_CURRENT_SESSION_SUCEEDED:
                    if (stateEvent.Id == step_2)
                    {
                        // The session reply is checked again for credits before a voucher is
                        // requested; with 0 it goes on to stacker removal.
                        if (Cabinet.model.credit_meter > 0)
                        {
                            PrinterHelper.configureLastTicket(TicketType.CASHOUT, 0);
                            step_3 = Cabinet.network.getNextVoucher();
                        }
                        else
                        {
                            logger.DEBUG(LogCategory.CABINET_STATE, "Credits are 0, no need to cashout");
                            this.processNextState(DropPhase.WAIT_STACKER_OPEN); // if no credits to cashout, just wait for stacker pull
                        }
                    }
                    break;
                case CabinetStateEventType.GET_CURRENT_SESSION_FAILED:
                    resetCreditsMeter();
                    disableCabinetWithReasonByMessage((Response)stateEvent.Data);
                    break;
                case CabinetStateEventType.GET_NEXT_VOUCHER_SUCEEDED:
                    if (stateEvent.Id == step_3)
                    {
                        long[] vouchers = (long[])stateEvent.Data;
                        // The reply is a long array: index 0 becomes the next cashout voucher
                        // token and index 1 the next jackpot voucher token.
                        Cabinet.model.nextVoucherToken.Value = vouchers[0];
                        Cabinet.model.nextJackpotVoucherToken.Value = vouchers[1];
                        PrinterHelper.configureLastTicket(TicketType.CASHOUT, 0);
                        // Printer results arrive as IO events in OnIOEvent.
                        PrinterHelper.printLastTicket(true);
                    }
                    break;
                case CabinetStateEventType.GET_NEXT_VOUCHER_FAILED:
                    // Without a voucher, credits are reset and no ticket is printed; the drop goes
                    // on to stacker removal.
                    resetCreditsMeter();
                    this.processNextState(DropPhase.WAIT_STACKER_OPEN); // don't print jackpot
                    break;
                case CabinetStateEventType.SEND_PRINT_TICKET_CONFIRMATION_SUCCEEDED:
                    PrinterHelper.confirmLastPrintedTicket();
                    Cabinet.gameEvents.dispatch(GameEventType.GAME_TICKET_CONFIRMED_AT_SERVER, Cabinet.model.lastTicketPrinted.Value);
                    Cabinet.gameFSM.DispatchEventInStates(GameEventType.GAME_REQUEST_LOBBY, null);
                    // Stacker removal is allowed only after the server has confirmed the printed
                    // ticket.
                    this.processNextState(DropPhase.WAIT_STACKER_OPEN); // once we have sent the meters, allow pulling stacker
                    break;
                case CabinetStateEventType.SEND_PRINT_TICKET_CONFIRMATION_FAILED:
                    resetCreditsMeter();
                    Response response = (Response)stateEvent.Data;
                    this.updateStatus(response.message);
                    // The server's message is shown first and then replaced by this fixed prompt.
                    updateStatus("PRINT FAILED. REMOVE THE STACKER");
                    this.processNextState(DropPhase.WAIT_STACKER_OPEN); // allow pulling stacker
                    break;

                case CabinetStateEventType.GENERIC_NOTIFICATION:
                    GenericNotification generic = (GenericNotification)stateEvent.Data;
                    if (generic.nameEnum == GenericNotificationType.COMPLETE_DROP)
                    {
                        updateStatus("DROP COMPLETED");
                        exitDrop();
                    }

                    break;
            }
        }

        private void OnIOEvent(IOEvent ioEvent)
        {
            handleCommonIOEvents(ioEvent);
            switch (ioEvent.EventType)
            {
                case IOEventType.TICKET_PRINTER_CONFIRM_TICKET_PRINTED:
                    // Confirms to the server both after a successful print and after a failed
                    // print, once the failure has been shown.
                    PrinterHelper.confirmToServerTicketWasPrinted();
                    break;
                case IOEventType.TICKET_PRINTER_TICKET_PRINTING_FAILED:
                    var status = (TicketPrinterStatus)ioEvent.Data;
                    updateStatus($"Failed to print: {status}");
                    PrinterHelper.confirmToServerTicketWasPrinted();
                    break;
                case IOEventType.ASSET_DATA_BILL_INSERTED:
                case IOEventType.ASSET_DATA_TICKET_INSERTED:
                    // Any bill or ticket inserted during the drop jumps to WAIT_DROP_END from
                    // whatever phase is current.
                    processNextState(DropPhase.WAIT_DROP_END);
                    break;
                case IOEventType.BILL_ACCEPTOR_EVENT_STATE_CHANGE:
                    var state = (BillAcceptorStatus)ioEvent.Data;
                    // A FAILURE state from the bill acceptor counts as the stacker being open.
                    // Once it has been open, any later state other than FAILURE counts as closed.
                    // For example, FAILURE followed by any other state sets both flags.
                    if (!stackerWasOpened)
                        stackerWasOpened = state == BillAcceptorStatus.FAILURE;

                    if (stackerWasOpened && !stackerWasClosed)
                        stackerWasClosed = state != BillAcceptorStatus.FAILURE;

                    // Re-runs the current phase so the new stacker flags take effect; the other
                    // phases ignore these changes.
                    if (Cabinet.status.currentDropPhase == DropPhase.WAIT_STACKER_OPEN)
                        this.processNextState(DropPhase.WAIT_STACKER_OPEN); // to take into account last state (from onStateEnter)
                    if (Cabinet.status.currentDropPhase == DropPhase.WAIT_DROP_END)
                    {
                        this.processNextState(DropPhase.WAIT_DROP_END); // to take into account last state (from onStateEnter)
                    }
                    break;
            }
        }

        /// <summary>
        /// Marks the drop as ended if it has not ended yet, resets the phase to NONE so the next
        /// entry starts fresh, moves the game FSM to PREPARE_BUNDLES and the cabinet to
        /// PREPARE_TO_ENABLE.
        /// </summary>
        private void exitDrop()
        {
            //  When cancelling the drop we need to set the ending timestamp of drop so the site is no longer considered on drop
            if (Cabinet.model.siteStatus.dropStatus != null)
            {
                if (Cabinet.model.siteStatus.dropStatus.end_timestamp == null)
                {
                    Cabinet.model.siteStatus.dropStatus.end_timestamp = GlobalClock.NowAsTimestamp();
                }
            }
            Cabinet.status.currentDropPhase = DropPhase.NONE;
            Cabinet.gameFSM.transition(GameState.PREPARE_BUNDLES);
            Cabinet.FSM.Go(CabinetState.PREPARE_TO_ENABLE);
        }

        /// <summary>
        /// Writes a stacker audit entry and then sends the current tilt status.
        /// </summary>
        void sendStackerStatusToServer(bool open)
        {
            LogHelper.saveBillValidatorStackerAuditLog(open);
            GameTiltStatusSender.instance.sendTiltStatus();
        }

        /// <summary>
        /// Drop progress messages reach the game only through this event.
        /// </summary>
        private void updateStatus(string message)
        {
            Cabinet.gameEvents.dispatch(GameEventType.GAME_DROP_STATUS_UPDATED, message);
        }

        /// <summary>
        /// Undoes what OnStateEnter set up: the status checker, the IO callback and the DROP
        /// hardware context. currentDropPhase is kept, so a later entry can resume.
        /// </summary>
        public override void OnStateExit()
        {
            Cabinet.status.stopChecker();
            Cabinet.ioEvents.unregisterCallback(OnIOEvent);
            Cabinet.hardwareControl.contextExit(ControlContext.DROP);
        }
    }
}
