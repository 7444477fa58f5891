/*
 * Runs a cash-out. On entry it starts the status checker and requests the current session, and
 * when that request's success arrives it prints a CASHOUT ticket with amount 0 through
 * PrinterHelper. A print success or a print error both move to PENDING_TICKET_CONFIRMATION, and an
 * error also shows the ticket on screen. A failed session request goes to CASHOUT_OFFLINE instead,
 * as do the disable reasons offline, authorization, or a tilt with printer errors.
 */
using com.telbeno.cabinet.compliance;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.network;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.cabinet.context;
using com.telbeno.common.fsm;

namespace com.telbeno.cabinet.fsm
{

	public class CabinetCashoutBehaviour : BaseBehaviour
	{
		private readonly ILog logger =
			LoggerFactory.getLogger(typeof(CabinetCashoutBehaviour));

		public override CabinetState runInState { get { return CabinetState.CASHOUT; } }

		private System.Guid step_1;

		public override void OnStateEnter()
		{
			Cabinet.ioEvents.registerCallback(IoEvents);
			
			Cabinet.status.startChecker();
			
			step_1 = Cabinet.network.getCurrentSession();
		}

		private void IoEvents(IOEvent ioEvent)
		{
			handleCommonIOEvents(ioEvent);
			
			switch (ioEvent.EventType)
			{
				case IOEventType.PRINT_TICKET_SUCCESS:
					Cabinet.FSM.Go(CabinetState.PENDING_TICKET_CONFIRMATION);
					break;
				case IOEventType.PRINT_TICKET_ERROR:
					Cabinet.FSM.Go(CabinetState.PENDING_TICKET_CONFIRMATION);
					PrinterHelper.showTicketPrintInScreen();
					break;
			}
		}

		private static void performCashout()
		{
			// The amount is 0 here, whereas the offline cash-out may pass the current bill amount.
			PrinterHelper.configureLastTicket(TicketType.CASHOUT, 0);
			PrinterHelper.printLastTicket(true);
		}

		public override void OnStateEvent(CabinetStateEvent stateEvent)
		{
			handleCommonStateEvents(stateEvent);
			handleCommonNetworkErrors(stateEvent);
			
			postponeDrop(stateEvent);

			switch (stateEvent.EventType)
			{
				case CabinetStateEventType.GET_CURRENT_SESSION_SUCEEDED:
					if (stateEvent.Id == step_1)
					{
						performCashout();
					}

					break;
				case CabinetStateEventType.GET_CURRENT_SESSION_FAILED:
					if (stateEvent.Id == step_1)
					{
						Cabinet.FSM.Go(CabinetState.CASHOUT_OFFLINE);
					}

					break;
			}
		}

		/// <summary>
		/// Replaces the base disable handling: any reason outside these three cases leaves the
		/// cabinet in CASHOUT.
		/// </summary>
		public override void disableCabinet(CabinetDisableReasonType type, string message)
		{
			if (type == CabinetDisableReasonType.OFFLINE_ERROR
			    || type == CabinetDisableReasonType.AUTHORIZATION_ERROR
			    || (type == CabinetDisableReasonType.TILT_ERROR && Cabinet.status.tilts.hasPrinterErrors)
			)
			{
				Cabinet.FSM.Go(CabinetState.CASHOUT_OFFLINE);
			}
		}

		public override void OnStateExit()
		{
			Cabinet.status.stopChecker();
			
			Cabinet.ioEvents.unregisterCallback(IoEvents);
		}
	}
}
