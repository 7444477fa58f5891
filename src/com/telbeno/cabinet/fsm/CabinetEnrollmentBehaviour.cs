/*
 * Drives the enrollment state. On entry it refreshes registry application data, clears the
 * enrollment and session flags, shows the enrollment screen, starts the status checker and takes
 * the ENROLLMENT hardware context with the default operator key handler. Enrollment data from the
 * UI is sent to the server, and a new server URL is applied to the model, the network client and
 * the poller. A successful enroll moves the FSM to ACTIVATION, and a failure disables the cabinet
 * with a reason chosen from the response message.
 */
using System;

using com.telbeno.common.network;

using com.telbeno.cabinet.network;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;

using com.telbeno.common.log;

namespace com.telbeno.cabinet.fsm
{
    public class CabinetEnrollmentBehaviour : BaseBehaviour
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetEnrollmentBehaviour));

        public override CabinetState runInState { get { return CabinetState.ENROLLMENT; } }

        public override void OnStateEnter()
        {
            CabinetUtils.updateRegistryApplicationData();

            // Clearing executeEnrollment means that, on leaving the operator screen, the cabinet
            // goes to ACTIVATION rather than back to ENROLLMENT until the flag is set again.
            Cabinet.model.executeEnrollment = false;
            Cabinet.status.session_active = false;

            Cabinet.gameEvents.registerCallback(OnGameEvent);
            Cabinet.gameEvents.dispatch(GameEventType.GAME_GO_TO_ENROLLMENT);

            Cabinet.status.startChecker();

            Cabinet.hardwareControl.contextEnter(ControlContext.ENROLLMENT, CabinetHelpers.defaultOperatorKeyHandler);
        }

        #region event handlers

        private void OnGameEvent(GameEvent evt)
        {
            switch (evt.EventType)
            {
                case GameEventType.CABINET_ENROLLMENT_DATA:
                    EnrollmentData data = (EnrollmentData)evt.Data;
                    Cabinet.network.enroll(data);
                    break;
                case GameEventType.CABINET_CHANGE_SERVER_URL:
                    string serverUrl = (string)evt.Data;
                    try
                    {
                        // The three steps run in order inside one try. If a later step throws, the
                        // earlier ones stay applied, and the exception is only logged.
                        Cabinet.model.serverUrl.Value = serverUrl;
                        Cabinet.network.changeServerUrl(serverUrl);
                        Cabinet.networkPoll.configure();
                    }
                    catch (Exception e)
                    {
                        logger.EXCEPTION(LogCategory.ENROLL, e, "server url invalid");
                    }
                    break;
                default: break;
            }
        }

        public override void OnStateEvent(CabinetStateEvent stateEvent)
        {
            handleCommonNetworkErrors(stateEvent);

            switch (stateEvent.EventType)
            {
                case CabinetStateEventType.ENROLL_SUCCEEDED:
                    logger.INFO(LogCategory.ENROLL, "ENROLL SUCCEEDED");
                    Cabinet.FSM.Go(CabinetState.ACTIVATION);

                    break;
                case CabinetStateEventType.ENROLL_FAILED:
                    Response response = (Response)stateEvent.Data;
                    // Messages are matched exactly. "Invalid Data." passes the whole response,
                    // "Unknown Error" passes its error_description, and any other message goes to
                    // disableCabinetWithReasonByMessage.
                    if (response.message == "Invalid Data.")
                    {
                        disableCabinet(CabinetDisableReasonType.INVALID_DATA, response);
                        break;
                    }
                    else if (response.message == "Unknown Error")
                    {
                        disableCabinet(CabinetDisableReasonType.INVALID_DATA, response.error_description);
                        break;
                    }

                    disableCabinetWithReasonByMessage((Response)stateEvent.Data);
                    break;
            }
        }

        public override void OnStateExit()
        {
            // Undoes what OnStateEnter set up: the checker, the callback and the ENROLLMENT
            // context.
            Cabinet.status.stopChecker();
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
            Cabinet.hardwareControl.contextExit(ControlContext.ENROLLMENT);
        }
        #endregion

    }
}
