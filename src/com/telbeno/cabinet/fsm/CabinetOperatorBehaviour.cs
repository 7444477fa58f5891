/*
 * Handles the operator screen. On entry it subscribes to IO and game events, shows the operator
 * screen and starts the tilt checker, and on exit it stops the checker and removes both callbacks.
 * When the operator leaves, the next state is chosen from the session, the previous state, the
 * enrollment flag and drop mode. A COMPLETE_DROP notification stamps the drop end time and
 * requests fresh site status.
 */
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.network;
using com.telbeno.cabinet.log;

using com.telbeno.common.clock;
using com.telbeno.common.io;
using com.telbeno.common.log;

namespace com.telbeno.cabinet.fsm
{
    public class CabinetOperatorBehaviour : BaseBehaviour
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetOperatorBehaviour));

        public override CabinetState runInState { get { return CabinetState.OPERATOR; } }

        public override void OnStateEnter()
        {
            Cabinet.ioEvents.registerCallback(OnIOEvent);

            Cabinet.gameEvents.registerCallback(OnGameEvent);
            Cabinet.gameEvents.dispatch(GameEventType.GAME_GO_TO_OPERATOR_SCREEN);

            TiltsHelper.startChecker();
        }

        #region events handlers
        private void OnGameEvent(GameEvent gameEvent)
        {

            switch (gameEvent.EventType)
            {
                // Before switching, polling stops, every queued request is cancelled and the play
                // flags and game vars are cleared, so enrollment starts with no traffic and no
                // play in progress.
                case GameEventType.CABINET_GO_TO_ENROLL:
                    Cabinet.networkPoll.StopPolling();
                    Cabinet.network.networkManager.cancelAllActiveAndScheduledRequests();
                    Cabinet.status.inGame = false;
                    Cabinet.status.playStarted = false;
                    Cabinet.gameModel.resetGameVars();
                    Cabinet.FSM.Go(CabinetState.ENROLLMENT);
                    break;
                case GameEventType.CABINET_EXIT_OPERATOR:
                    // True data marks an automatic exit, which only logs: no logout audit and no
                    // transition. Null or false takes the admin-key logout path.
                    if (gameEvent.Data != null && (bool)gameEvent.Data)
                    {
                        logger.DEBUG(LogCategory.OPERATOR, "Exiting Operator screen, will return automatically");
                    }
                    else
                    {
                        LogHelper.saveAuditLogEvent(EventLog.LogType.SECURITY, EventLog.LogCode.LOGOUT, "ADMIN KEY LOGOUT");

                        // The checks run in order. A valid token with an active session goes to
                        // CASHOUT if that was the previous state, otherwise to PREPARE_TO_ENABLE.
                        // Otherwise, executeEnrollment false leads to ACTIVATION, and drop mode
                        // with executeEnrollment true leads to ENROLLMENT. If none match, the
                        // state stays unchanged.
                        if (!Cabinet.model.isInvalidSessionToken && Cabinet.status.session_active)
                        {
                            if (Cabinet.FSM.previousState == CabinetState.CASHOUT)
                            {
                                Cabinet.FSM.Go(CabinetState.CASHOUT);
                            }
                            else
                            {
                                Cabinet.FSM.Go(CabinetState.PREPARE_TO_ENABLE);
                            }
                        }
                        else if (!Cabinet.model.executeEnrollment)
                        {
                            Cabinet.FSM.Go(CabinetState.ACTIVATION);
                        }
                        else if (Cabinet.status.isInDropMode() && Cabinet.model.executeEnrollment)
                        {
                            Cabinet.FSM.Go(CabinetState.ENROLLMENT);
                        }

                        // Dispatched on every logout path, including one where no transition was
                        // made.
                        Cabinet.gameFSM.DispatchEventInStates(GameEventType.GAME_EXIT_OPERATOR, null);
                    }
                    break;
            }
        }


        public override void OnStateEvent(CabinetStateEvent stateEvent)
        {
            handleCommonStateEvents(stateEvent);

            if (stateEvent.EventType == CabinetStateEventType.GENERIC_NOTIFICATION)
            {
                // nameEnum is nullable, and only COMPLETE_DROP is acted on.
                GenericNotificationType? genericType = ((GenericNotification)stateEvent.Data).nameEnum;
                if (genericType == GenericNotificationType.COMPLETE_DROP)
                {
                    // The drop end is stamped locally before the site status is refreshed from the
                    // server.
                    Cabinet.model.siteStatus.dropStatus.end_timestamp = GlobalClock.NowAsTimestamp();
                    Cabinet.network.getSiteStatus();
                }
            }
        }


        private void OnIOEvent(IOEvent ioEvent)
        {
            handleCommonIOEvents(ioEvent);
        }


        public override void OnStateExit()
        {
            TiltsHelper.stopChecker();
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
            Cabinet.ioEvents.unregisterCallback(OnIOEvent);
        }

        #endregion
    }
}
