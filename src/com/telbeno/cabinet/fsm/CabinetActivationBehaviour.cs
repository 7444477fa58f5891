/*
 * Drives a cabinet through activation. On entry, a cabinet that is not enrolled is sent to
 * ENROLLMENT; otherwise a chain of network requests runs in order: activate, site config, current
 * session, then next voucher tokens. Each request returns a Guid kept in a step field, and
 * OnStateEvent advances only when a success event carries the Id of the current step, so replies
 * to other requests are ignored. Any failure event clears the session flag and disables the
 * cabinet using the response. Finishing dispatches GAME_CABINET_ACTIVATED, and the state then
 * waits for the game's CABINET_GAME_READY_TO_ENABLE before moving to PREPARE_TO_ENABLE.
 */
using System;

namespace com.telbeno.cabinet.fsm
{
    using common.log;
    using events;
	using model;
	using common.network;
    using network;
	using common.utils;
	using cabinet.context;
	using common.fsm;
	using common.clock;
	using common.io;
	using common.model;

	public class CabinetActivationBehaviour : BaseBehaviour
    {
        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetActivationBehaviour));
        
		public override CabinetState runInState { get { return CabinetState.ACTIVATION; } }

        public override void OnStateEnter()
        {
            // OnStateExit unregisters both callbacks, so these handlers listen only while this
            // state is active.
            Cabinet.gameEvents.registerCallback(OnGameEvent);
            Cabinet.ioEvents.registerCallback(IoEvents);

            startAuthentication();
        }

        /// <summary>
        /// Ids returned by the network calls are compared with CabinetStateEvent.Id, so only the
        /// reply to the request this state issued moves the chain forward.
        /// </summary>
        private Guid step_1;
        private Guid step_2;
        private Guid step_3;
        private Guid step_4;
        private Guid step_5;


        private void IoEvents(IOEvent ioEvent)
        {
            handleCommonIOEvents(ioEvent);
        }

        public override void OnStateExit()
        {
            base.OnStateExit();

            Cabinet.ioEvents.unregisterCallback(IoEvents);
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
            Cabinet.hardwareControl.contextExit(ControlContext.ACTIVATION);
        }

        private void OnGameEvent(GameEvent gameEvent)
        {
            // Activation's last step reports the cabinet ready, so it moves on to PREPARE_TO_ENABLE.
            if (gameEvent.EventType == GameEventType.CABINET_GAME_READY_TO_ENABLE)
            {
                Cabinet.FSM.Go(CabinetState.PREPARE_TO_ENABLE);
            }
        }

        private void startAuthentication()
        {
            // With enrolled false, the FSM leaves for ENROLLMENT before any hardware context is
            // entered or any network call is made.
            if (!Cabinet.model.enrolled.Value)
            {
                Cabinet.FSM.Go(CabinetState.ENROLLMENT);
                return;
            }

            startActivation();
        }

        private void startActivation()
        {
            // The ACTIVATION hardware context is entered before the first request, and OnStateExit
            // leaves it.
            Cabinet.hardwareControl.contextEnter(ControlContext.ACTIVATION, CabinetHelpers.defaultOperatorKeyHandler);
            step_1 = Cabinet.network.activate();
        }

        public override void OnStateEvent(CabinetStateEvent stateEvent)
        {
	        handleCommonNetworkErrors(stateEvent);

	        switch (stateEvent.EventType)
			{
				case CabinetStateEventType.ACTIVATE_SUCCEEDED:
					if (stateEvent.Id == step_1)
					{
						Cabinet.status.session_active = true;

						step_2 = Cabinet.network.getSiteConfig();
						GlobalClock.syncronizeRealtimeClockWithSystemTime(GlobalClock.TimeChangeReason.ACTIVATION);
					}
					break;
				case CabinetStateEventType.ACTIVATE_FAILED:
					// Failure cases do not compare the step id, so any failure event of these
					// types reaches handleError.
					handleError((Response)stateEvent.Data);
					break;
				case CabinetStateEventType.SITE_CONFIG_UPDATE_SUCCEEDED:
					if (stateEvent.Id == step_2)
					{
						// The answer is stored both in the currentSiteConfig value and in the
						// siteConfig field.
						Cabinet.model.currentSiteConfig.Value = Cabinet.model.siteConfig = (SiteConfigAnswer) stateEvent.Data;
						step_3 = Cabinet.network.getCurrentSession();
					}
					break;
				case CabinetStateEventType.SITE_CONFIG_UPDATE_FAILED:
					handleError((Response) stateEvent.Data);
					break;
				case CabinetStateEventType.GET_CURRENT_SESSION_SUCEEDED:
				{
					if (stateEvent.Id == step_3)
					{
						CabinetSessionAnswer cabinetSession = (CabinetSessionAnswer) stateEvent.Data;
						
						Cabinet.gameEvents.dispatch(GameEventType.GAME_CREDITS_UPDATED, cabinetSession.credit_meter);

						step_4 = Cabinet.network.getNextVoucher();
					}
					break;
				}
				case CabinetStateEventType.GET_CURRENT_SESSION_FAILED:
					handleError((Response) stateEvent.Data);
					break;
				case CabinetStateEventType.GET_NEXT_VOUCHER_SUCEEDED:
				{
					if (stateEvent.Id == step_4)
					{
						// The reply is an array whose first entry becomes the next voucher token
						// and whose second becomes the next jackpot voucher token.
						var vouchersToken = (long[]) stateEvent.Data;
						Cabinet.model.nextVoucherToken.Value = vouchersToken[0];
						Cabinet.model.nextJackpotVoucherToken.Value = vouchersToken[1];
						FinishActivationProcess();
					}
					break;
				}
				case CabinetStateEventType.GET_NEXT_VOUCHER_FAILED:
					handleError((Response) stateEvent.Data);
					break;
				// Ticket confirmation results are accepted here and ignored.
				case CabinetStateEventType.SEND_PRINT_TICKET_CONFIRMATION_SUCCEEDED:
				case CabinetStateEventType.SEND_PRINT_TICKET_CONFIRMATION_FAILED:
					break;
			}
        }
        
        private void handleError(Response resp)
        {
	        // Clears the flag that was set on ACTIVATE_SUCCEEDED before the cabinet is disabled.
	        Cabinet.status.session_active = false;
            disableCabinetWithReasonByMessage(resp);
        }
        
        private void FinishActivationProcess()
        {
			Cabinet.model.completeActivationSucceeded = true;
			Cabinet.gameEvents.dispatch(GameEventType.GAME_CABINET_ACTIVATED, Cabinet.model.completeActivationSucceeded);
        }
    }
}
