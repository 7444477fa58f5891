/*
 * Runs the cabinet's JACKPOT_LOCKED state. On entry it checks that the last stored play is a
 * jackpot. It then either starts a drop-driven automatic flow, or requests site status and marks
 * the jackpot as confirmed. The CABINET_JACKPOT_CONFIRMED_BY_USER game event prints a jackpot
 * ticket, and a PRINT or PRINT_FAILED IO event ends the jackpot and moves the FSM to
 * PENDING_TICKET_CONFIRMATION. State events can confirm wins automatically when the site is
 * closed, and they decide whether a drop request is postponed or taken at once. The callbacks
 * registered on entry are removed on exit.
 */
using Packages.telbeno_common.Runtime.Utils;
using com.telbeno.cabinet;
using com.telbeno.cabinet.compliance;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.log;
using com.telbeno.cabinet.network;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.meters;
using com.telbeno.common.model;
using com.telbeno.common.utils;

namespace Packages.telbeno_cabinet.Runtime.FSM.StateBehaviours
{
    public class CabinetJackpotLockBehavior : BaseBehaviour
    {
        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetJackpotLockBehavior));

        private bool jackpotGameWarningDispatched;
        /// <summary>
        /// Id of the site status request sent on entry. Only a GET_SITE_STATUS_SUCCEEDED event
        /// carrying this id can trigger automatic confirmation. It is not set when site status was
        /// already cached.
        /// </summary>
        private System.Guid siteStatusGuid;

        public override CabinetState runInState => CabinetState.JACKPOT_LOCKED;

        public override void OnStateEnter()
        {
            logger.WARNING(LogCategory.JACKPOT_LOGIC, "ENTERED JACKPOT LOCKED STATE");
            logger.PLAYER_WARNING(LogCategory.JACKPOT_LOGIC, "ENTERED JACKPOT LOCKED STATE");

            // Safety check to avoid crash
            if (Cabinet.model.lastPlaySummary == null ||
                Cabinet.model.lastPlaySummary.Value == null ||
                !Cabinet.model.lastPlaySummary.Value.Jackpot)
            {
                // Entering without a stored jackpot play sends the cabinet to the
                // secure-storage-corrupted state. The method then returns before any callback is
                // registered or the status checker starts.
                logger.ERROR(LogCategory.JACKPOT_LOGIC, "Invalid Last Stored Play. A jackpot is due but the play correspoding is missing");
                ComplianceChecks.goToSecureStorageCorruptedState("Invalid Last Stored Play. A jackpot is due but the play correspoding is missing");
                return;
            }
            
            // These are registered before any dispatch below, so the handler is in place for the
            // confirmation event this method raises itself.
            Cabinet.ioEvents.registerCallback(IoEvents);
            Cabinet.gameEvents.registerCallback(OnGameEvent);
            
            Cabinet.status.startChecker();
            // With a drop pending, the jackpot is processed automatically: no site status is
            // requested and no confirmation event is dispatched from here.
            if (Cabinet.model.dropRequested)
            {
                // We need to ensure we don't go to idle on game finishes
                Cabinet.model.isJackpotProcessingAutomatically = true;
                Cabinet.gameEvents.dispatch(GameEventType.GAME_JACKPOT_LOCK_WITH_DROP);
            }
            else
            {
                // Site status is requested only when none is cached; OnStateEvent matches the
                // returned id.
                if (Cabinet.model.siteStatus == null || Cabinet.model.siteStatus.siteStatus == null)
                    siteStatusGuid = Cabinet.network.getSiteStatus(); //Get site status
                
                Cabinet.gameEvents.dispatch(GameEventType.GAME_JACKPOT_LOCK);
                
                // The flag is set before the event, so a later drop notification is postponed. The
                // event is handled by OnGameEvent, which prints the ticket.
                Cabinet.model.isJackpotConfirmedByUser = true;
                Cabinet.gameEvents.dispatch(GameEventType.CABINET_JACKPOT_CONFIRMED_BY_USER);
            }
        }
        
        private void OnGameEvent(GameEvent gameEvent)
        {
            if (gameEvent.EventType == GameEventType.CABINET_JACKPOT_CONFIRMED_BY_USER)
            {
                performJackpotPrint();
            }
        }
        
        /// <summary>
        /// PRINT and PRINT_FAILED both end the jackpot; on failure the ticket is also shown on
        /// screen.
        /// </summary>
        private void IoEvents(IOEvent ioEvent)
        {
            handleCommonIOEvents(ioEvent);

            switch (ioEvent.EventType)
            {
                case IOEventType.PRINT:
                    {
                        endJackpot();
                        break;
                    }
                case IOEventType.PRINT_FAILED:
                    {
                        endJackpot();
                        PrinterHelper.showTicketPrintInScreen();
                        break;
                    }
                default:
                    break;
            }
        }

        private static void endJackpot()
        {
            // The FSM leaves this state first; then the lock flag is cleared and the game FSM is
            // told the jackpot finished.
            Cabinet.FSM.Go(CabinetState.PENDING_TICKET_CONFIRMATION);
            Cabinet.model.jackpotLocked = false;
            Cabinet.gameFSM.DispatchEventInStates(GameEventType.GAME_JACKPOT_FINISHED);
        }

        private void performJackpotPrint()
        {
            // Configures the last ticket as a JACKPOT ticket, with 0 as the second argument, and
            // prints it. The outcome arrives later as a PRINT or PRINT_FAILED IO event.
            PrinterHelper.configureLastTicket(TicketType.JACKPOT, 0);
            PrinterHelper.printLastTicket();
        }

        public override void OnStateEvent(CabinetStateEvent stateEvent)
        {
            handleCommonStateEvents(stateEvent);
            handleCommonNetworkErrors(stateEvent);

            // All three conditions must hold: a successful reply, this state's own request id, and
            // open equal to 0.
            if (stateEvent.EventType == CabinetStateEventType.GET_SITE_STATUS_SUCCEEDED &&
                stateEvent.Id == siteStatusGuid && Cabinet.model.siteStatus.siteStatus.open == 0)
            {
                Cabinet.gameFSM.DispatchEventInStates(GameEventType.GAME_JACKPOT_LOCK_CONFIRM_AUTOMATICALLY); //Confirm wins automatically
            }

            if (isStartDropNotification(stateEvent))
            {
                // Once the jackpot is confirmed or running automatically, a drop is postponed;
                // otherwise it is taken at once.
                if (Cabinet.model.isJackpotConfirmedByUser ||
                    Cabinet.model.isJackpotProcessingAutomatically)
                {
                    postponeDrop(stateEvent);
                }
                else
                {
                    handleDropDirectly(stateEvent);
                }
            }
        }

        /// <summary>
        /// Switches the jackpot to the drop flow by setting both flags. dropRequested also makes
        /// OnStateExit send the drop-finish event.
        /// </summary>
        private void handleDropDirectly(CabinetStateEvent stateEvent)
        {
            if (isStartDropNotification(stateEvent))
            {
                Cabinet.model.dropRequested = true;
                Cabinet.model.isJackpotProcessingAutomatically = true;
                Cabinet.gameEvents.dispatch(GameEventType.GAME_JACKPOT_LOCK_WITH_DROP);
            }
        }

        /// <summary>
        /// Empty override: disable requests have no effect while in this state.
        /// </summary>
        public override void disableCabinet(CabinetDisableReasonType type, string message)
        {
            return;
        }

        public override void OnStateExit()
        {
            // The drop-finish event is sent only when a drop was requested. The automatic flag is
            // cleared on every exit.
            if (Cabinet.model.dropRequested == true)
            {
                Cabinet.gameEvents.dispatch(GameEventType.GAME_JACKPOT_LOCK_WITH_DROP_FINISH);
            }
            Cabinet.model.isJackpotProcessingAutomatically = false;

            Cabinet.status.stopChecker();
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
            Cabinet.ioEvents.unregisterCallback(IoEvents);
        }
    }
}
