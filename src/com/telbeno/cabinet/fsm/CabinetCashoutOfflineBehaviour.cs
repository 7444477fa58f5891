/*
 * Prints a cash-out ticket as soon as the state is entered. The ticket uses the current bill
 * amount when TiltsHelper reports a stack confirmation is awaited, and 0 otherwise. Either print
 * result resets the credits meter and moves to CABINET_DISABLED. Only success dispatches
 * GAME_CASHOUT_SUCCEEDED, while an error shows the ticket on screen. State events are ignored in
 * this state.
 */
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.model;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.cabinet.context;
using com.telbeno.common.fsm;

namespace com.telbeno.cabinet.fsm
{

	public class CabinetCashoutOfflineBehaviour : BaseBehaviour
	{
		private readonly ILog logger =
			LoggerFactory.getLogger(typeof(CabinetCashoutOfflineBehaviour));

		public override CabinetState runInState { get { return CabinetState.CASHOUT_OFFLINE; } }

		public override void OnStateEnter()
		{
			Cabinet.ioEvents.registerCallback(IoEvents);
			
			Cabinet.status.startChecker();

			if (TiltsHelper.isWaitingStackConfirmation())
			{
				PrinterHelper.configureLastTicket(TicketType.CASHOUT, Cabinet.model.currentBillState.Value.amount);

				TicketInfo lastTicketPrinted = Cabinet.model.lastTicketPrinted.Value;
				// When a bill amount is used, the game is also sent the last printed ticket as a
				// credits update.
				Cabinet.gameFSM.DispatchEventInStates(GameEventType.GAME_CREDITS_UPDATED, lastTicketPrinted);
			}
			else
			{
				PrinterHelper.configureLastTicket(TicketType.CASHOUT, 0);
			}

			PrinterHelper.printLastTicket(true);
		}

		private void IoEvents(IOEvent ioEvent)
		{
			handleCommonIOEvents(ioEvent);
			
			switch (ioEvent.EventType)
			{
				case IOEventType.PRINT_TICKET_SUCCESS:
					resetCreditsMeter();
					logger.ERROR(LogCategory.CASH_OUT,
						"Ticket printer SUCCEDED, dispatch and Go to state disabled ");
					Cabinet.gameEvents.dispatch(GameEventType.GAME_CASHOUT_SUCCEEDED, null);
					Cabinet.FSM.Go(CabinetState.CABINET_DISABLED);
					break;
				case IOEventType.PRINT_TICKET_ERROR:
					PrinterHelper.showTicketPrintInScreen();
					logger.ERROR(LogCategory.CASH_OUT,
						"Ticket printer FAILED, dispatch and Go to state disabled ");
					resetCreditsMeter();
					Cabinet.FSM.Go(CabinetState.CABINET_DISABLED);
					break;
			}
		}

		public override void OnStateEvent(CabinetStateEvent stateEvent)
		{
		}

		public override void OnStateExit()
		{
			// Leaves the PROCESSING_CASHOUT hardware context on exit, then stops the status
			// checker started in OnStateEnter.
			Cabinet.hardwareControl.contextExit(ControlContext.PROCESSING_CASHOUT);
			
			Cabinet.status.stopChecker();

			Cabinet.ioEvents.unregisterCallback(IoEvents);
		}
	}
}
