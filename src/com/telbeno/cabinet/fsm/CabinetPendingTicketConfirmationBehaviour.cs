/*
 * Waits for the server to confirm the last printed ticket. On first entry for a pending session it
 * sets a flag, and a withdrawal ticket while offline sends the cabinet to CABINET_DISABLED without
 * asking for confirmation. Otherwise it asks PrinterHelper to confirm the ticket to the server. A
 * success or "already processed" reply clears the pending ticket, raises the confirmation event
 * and moves to DROP if one was requested, else to PREPARE_TO_ENABLE. "Not found." clears the
 * ticket without that event, and any other failure disables the cabinet.
 */
using com.telbeno.cabinet.context;

using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.common.network;

using com.telbeno.cabinet.events;

namespace com.telbeno.cabinet.fsm
{
    public class CabinetPendingTicketConfirmationBehaviour : BaseBehaviour
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetPrepareToEnableBehaviour));

        public override CabinetState runInState { get { return CabinetState.PENDING_TICKET_CONFIRMATION; } }

        public override void OnStateEnter()
        {
            // The flag is set only on first entry. On later entries with the flag already true,
            // the offline check is skipped and confirmation is sent at once.
            if (!Cabinet.model.pendingSessionPostTicketConfirmation.ThreadSafeValue)
            {
                Cabinet.model.pendingSessionPostTicketConfirmation.ThreadSafeValue = true;

                // lastTicketPrinted.Value must be non-null here, or the type check throws.
                if (Cabinet.model.lastTicketPrinted.Value.type == TicketType.WITHDRAWAL)
                {
                    int ticketAmountInCents = Cabinet.model.lastTicketPrinted.Value.amountInCents;
                    // The flag stays true on this early return, so the next entry skips straight
                    // to confirmation.
                    if (Cabinet.status.Offline)
                    {
                        Cabinet.FSM.Go(CabinetState.CABINET_DISABLED);
                        return;
                    }
                }
            }
             PrinterHelper.confirmToServerTicketWasPrinted();
        }

        public override void OnStateEvent(CabinetStateEvent stateEvent)
        {
            handleCommonStateEvents(stateEvent);
            handleCommonNetworkErrors(stateEvent);

            // Drop notifications are postponed for every event while confirmation is pending.
            postponeDrop(stateEvent);

            switch (stateEvent.EventType)
            {
                case CabinetStateEventType.SEND_PRINT_TICKET_CONFIRMATION_SUCCEEDED:
                    clearPendingTicketAndGoToPrepareToEnable();
                    // The event is dispatched after the state change has been requested and after
                    // clearPendingTicket has run.
                    Cabinet.gameEvents.dispatch(GameEventType.GAME_TICKET_CONFIRMED_AT_SERVER, Cabinet.model.lastTicketPrinted.Value);
                    break;
                case CabinetStateEventType.SEND_PRINT_TICKET_CONFIRMATION_FAILED:
                    Response ticketResponse = (Response)stateEvent.Data;
                    logger.ERROR(LogCategory.PRINTERS_VOUCHER_BLE, "PENDING Failed to confirm pending Ticket. REASON: ", ticketResponse.message);
                    logger.ERROR(LogCategory.PRINTERS_VOUCHER_BLE, "PENDING Failed Pending Ticket: ", Cabinet.model.lastTicketPrinted.Value);

                    // Messages are matched exactly; any unlisted message disables the cabinet.
                    switch (ticketResponse.message)
                    {
                        case "Transaction has already been processed":
                            clearPendingTicketAndGoToPrepareToEnable();
                            Cabinet.gameEvents.dispatch(GameEventType.GAME_TICKET_CONFIRMED_AT_SERVER, Cabinet.model.lastTicketPrinted.Value);
                            break;
                        case "Not found.":
                            clearPendingTicketAndGoToPrepareToEnable();
                            break;
                        default:
                            disableCabinetWithReasonByMessage((Response)stateEvent.Data);
                            break;
                    }
                    break;
            }
        }

        // clear pending ticket property in model
        // confirm last printed ticket to clean printer hal details
        private void clearPendingTicket()
        {
            Cabinet.model.pendingSession.Value = "";
            PrinterHelper.confirmLastPrintedTicket();
            // Once the ticket is settled, any end-of-day cashout counts as finished and
            // GAME_CASHOUT_SUCCEEDED is raised.
            Cabinet.model.performingEndOfDayCashout = false;
            Cabinet.gameEvents.dispatch(GameEventType.GAME_CASHOUT_SUCCEEDED);
        }

        // clear pending ticket and change state to PREPARE_TO_ENABLE
        private void clearPendingTicketAndGoToPrepareToEnable()
        {
            clearPendingTicket();
            // A requested drop takes priority over returning to PREPARE_TO_ENABLE.
            if (Cabinet.model.dropRequested)
            {
                Cabinet.FSM.Go(CabinetState.DROP);
            }
            else
            {
                Cabinet.FSM.Go(CabinetState.PREPARE_TO_ENABLE);
            }
        }

        public override void OnStateExit()
        {
            // This state never calls contextEnter; it only releases PROCESSING_CASHOUT here.
            Cabinet.hardwareControl.contextExit(ControlContext.PROCESSING_CASHOUT);
        }
    }
}
