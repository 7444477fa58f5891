/*
 * Shared base for the game state machine's states. On entering a state it registers
 * handleCommonGameEvents on Cabinet.gameEvents, and on exit it removes that callback again. So
 * every subclass that calls the base methods reacts to Pix results and to the global requests for
 * enrollment, the operator menu and the cashier. processInternalEvents forwards the machine's own
 * events onto the same event bus. checkAndGoToLobby and exitGameContexts are helpers that
 * subclasses call to reset the hardware control contexts when leaving play.
 */
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.network;
using com.telbeno.common.fsm;
using com.telbeno.common.log;
using com.telbeno.common.network;
using com.telbeno.common.utils;
using UnityEngine;

namespace com.telbeno.cabinet.gamefsm
{
    public abstract class BaseGameBehavior : State<GameState, GameStateEvent>
    {
        /// <summary>
        /// Read from the GameTerminal singleton on every access, so it always reflects that
        /// object's current screen controller.
        /// </summary>
        protected ScreenController screenController
        {
            get
            {
                return GameTerminal.Instance.screenController;
            }
        }
        /// <summary>
        /// Read from the game controller singleton on each access, not cached per state.
        /// </summary>
        protected bool bypassGameRecall
        {
            get
            {
                return Singleton<AbstractGameController>.Instance.bypassGameRecallInStates;
            }
        }

        protected context.HardwareControl hardwareControl
        {
            get
            {
                return GameTerminal.Instance.hardwareControl;
            }
        }

        private static readonly ILog logger = LoggerFactory.getLogger(typeof(BaseGameBehavior));

        /// <summary>
        /// Both branches dispatch the event type and data unchanged, so every internal event
        /// reaches the game event bus as it is.
        /// </summary>
        public override void processInternalEvents(GameStateEvent eventObj)
        {
            object data = eventObj.Data;

            if (eventObj.EventType == GameEventType.GAME_ERROR)
            {
                Cabinet.gameEvents.dispatch(GameEventType.GAME_ERROR, data);
            }
            else
            {
                Cabinet.gameEvents.dispatch(eventObj.EventType, data);
            }
        }

        /// <summary>
        /// Subclasses that override this must call base.onStateEnter, or the common Pix and
        /// transition handling is never registered. onStateExit removes the same delegate.
        /// </summary>
        public override void onStateEnter()
        {   
            // Shared core game events
            Cabinet.gameEvents.registerCallback(this.handleCommonGameEvents);
        }

        /// <summary>
        /// Logs the response's message and error description, then re-dispatches the whole response
        /// under the caller's event type.
        /// </summary>
        protected void handleGameError(GameEventType type, Response response)
        {
            logger.ERROR(LogCategory.OFFLINEPLAYHANDLER, "Game error: ", response.message, " - ", response.error_description);
            Cabinet.gameEvents.dispatch(type, response);
        }

        /// <summary>
        /// Pix handling runs before the immediate handlers, because the immediate handlers may
        /// transition the state machine.
        /// </summary>
        public void handleCommonGameEvents(GameEvent gameEvent)
        {
            this.handlePixEvents(gameEvent);
            this.handleImmediateGameEvents(gameEvent);
        }

        /// <summary>
        /// Each case casts Data to the payload type it expects. An event of that type that carries
        /// another payload throws InvalidCastException.
        /// </summary>
        public void handlePixEvents(GameEvent gameEvent)
        {
            switch (gameEvent.EventType)
            {
                //Pix In
                case GameEventType.PIX_IN_CREATED:
                    GameTerminal.Instance.screenController.pixQRCodeScreen.Activate();
                    break;

                case GameEventType.PIX_DATA_PIX_IN_SUCCEDED:
                    PixInAnswer pixInAnswer = (PixInAnswer)gameEvent.Data;
                    GameTerminal.Instance.screenController.pixQRCodeScreen.PixInDataSucceded(pixInAnswer);
                    break;

                case GameEventType.PIX_DATA_PIX_IN_FAILED:
                    Response pixInFailedResponse = (Response)gameEvent.Data;

                    // Passes true only when the server message is exactly "Pix operation failed."
                    // Any other failure text passes false.
                    GameTerminal.Instance.screenController.pixQRCodeScreen.PixInDataFailed(pixInFailedResponse.message == "Pix operation failed.");
                    break;

                case GameEventType.PIX_DATA_PIX_WITHDRAW_SUCCEDED:
                    PixWithdrawAnswer pixWithdrawAnswer = (PixWithdrawAnswer)gameEvent.Data;
                    GameTerminal.Instance.screenController.pixWithdrawScreen.WithdrawSucceded(pixWithdrawAnswer);
                    break;

                case GameEventType.PIX_DATA_PIX_WITHDRAW_FAILED:
                    GameTerminal.Instance.screenController.pixWithdrawScreen.WithdrawFailed();
                    break;

                //Pix Install
                case GameEventType.PIX_INSTALL_DATA_SUCCEDED:
                    PixInstallAnswer pixInstallAnswer = (PixInstallAnswer)gameEvent.Data;
                    GameTerminal.Instance.screenController.pixInstallScreen.SetInstallData(pixInstallAnswer);
                    break;

                case GameEventType.PIX_INSTALL_DATA_FAILED:
                    GameTerminal.Instance.screenController.pixInstallScreen.SetInstallError();
                    break;

                case GameEventType.PIX_AUTH_SUCCEDED:
                    GameTerminal.Instance.screenController.pixInstallScreen.OnPixAuthResponse();
                    break;

                //Pix Out
                case GameEventType.PIX_OUT_CREATED:

                    PixOutAnswer pixOutAnswer = (PixOutAnswer)gameEvent.Data;
                    GameTerminal.Instance.screenController.pixQRCodeScreen.PixOutDataSucceded(pixOutAnswer);
                    break;

                case GameEventType.PIX_DATA_PIX_OUT_FAILED:
                    Response pixOutResponse = (Response)gameEvent.Data;
                    GameTerminal.Instance.screenController.pixQRCodeScreen.PixOutDataFailed(pixOutResponse.message == "Pix operation failed.");
                    break;

                //Emergency Withdraw
                case GameEventType.EMERGENCY_WITHDRAW_STARTED:

                    break;
            }
        }

        /// <summary>
        /// Global requests that move the state machine from any state that inherits this handler.
        /// </summary>
        public void handleImmediateGameEvents(GameEvent gameEvent)
        {
            switch (gameEvent.EventType)
            {
                case GameEventType.GAME_ENROLLMENT_REQUEST:
                    Cabinet.gameFSM.transition(GameState.GAMEENROLLMENT);
                    break;
                case GameEventType.GAME_OPERATOR_MENU_REQUEST:
                    // Must run before the transition, because it reads the current state. After
                    // the transition the current state would already be OPERATOR.
                    UpdateStateOperatorWasEnabled();
                    Cabinet.gameFSM.transition(GameState.OPERATOR);
                    break;
                case GameEventType.CASHIER_ON:
                    Cabinet.gameFSM.transition(GameState.DROP);
                    break;
                case GameEventType.DOOR_NOT_ACTIVE:
                    // During startup a door-not-active event only logs. In any other state it
                    // hides all screens, including the disabled screen.
                    if (getState() != GameState.GAMEINIT)
                    {
                        screenController.DisableAll(false);
                        screenController.disabledScreen.Disable();
                    }
                    else
                    {
                        logger.PLAYER_DEBUG(LogCategory.GAME, "Cabinet enabled!");
                    }
                    break;
            }
        }

        private void UpdateStateOperatorWasEnabled()
        {
            GameState state = Cabinet.gameFSM.getCurrentState().getState();

            // Opening the menu while already in OPERATOR keeps the earlier saved state, so the
            // state to return to is never overwritten with OPERATOR itself.
            if (state != GameState.OPERATOR)
            {
                Cabinet.gameModel.stateOperatorWasEnabled = state;
                logger.PLAYER_DEBUG(LogCategory.SOUND, "Operator menu activated while on state ", Cabinet.gameModel.stateOperatorWasEnabled);
            }
        }

        /// <summary>
        /// Does nothing while the DOOR context is active. When the lobby was requested or the
        /// device is not enrolled, it closes the session, clears demo mode, enters GAMESTART and
        /// exits the game contexts. It also flags enrollment when the device is not enrolled. It
        /// does not transition the state machine itself.
        /// </summary>
        public void checkAndGoToLobby()
        {
            if (hardwareControl.containsAny(ControlContext.DOOR))
            {
                return;
            }

            if (Cabinet.gameModel.lobbyRequested || !Cabinet.model.enrolled.Value)
            {
                Cabinet.gameEvents.dispatch(GameEventType.CLOSE_EGM_SESSION, null);
                Cabinet.gameModel.demoMode = false;
                GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.GAMESTART);
                exitGameContexts();

                if (!Cabinet.model.enrolled.Value)
                {
                    Cabinet.model.executeEnrollment = true;
                }
            }
        }

        /// <summary>
        /// Exits ten play-related contexts and unlocks play, so no game input context survives a
        /// return to the lobby.
        /// </summary>
        protected void exitGameContexts()
        {
            logger.DEBUG(LogCategory.CONTROL, "Exiting all game contexts as a safeguard");
            Cabinet.hardwareControl.contextExit(ControlContext.GAME);
            Cabinet.hardwareControl.contextExit(ControlContext.VOLATILE);
            Cabinet.hardwareControl.contextExit(ControlContext.PERSISTENT);
            Cabinet.hardwareControl.contextExit(ControlContext.SPIN);
            Cabinet.hardwareControl.contextExit(ControlContext.STOP);
            Cabinet.hardwareControl.contextExit(ControlContext.COLLECT);
            Cabinet.hardwareControl.contextExit(ControlContext.REVEALSINGLE);
            Cabinet.hardwareControl.contextExit(ControlContext.REVEALALL);
            Cabinet.hardwareControl.contextExit(ControlContext.MODE);
            Cabinet.hardwareControl.contextExit(ControlContext.AUTOPLAY);
            Cabinet.model.playLocked = false;
        }

        public override void onStateExit()
        {   
            Cabinet.gameEvents.unregisterCallback(this.handleCommonGameEvents);
        }
    }
}
