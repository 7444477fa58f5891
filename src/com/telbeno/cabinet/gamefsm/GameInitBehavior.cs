/*
 * Startup state. On entry it shows the startup screen, and on exit it hides it. Peripheral
 * progress events update the screen's message and, once the peripherals are ready, trigger a
 * server connection. An initialization failure shows a hardware error that lists the failed
 * devices. Door and session-closed events move the machine to the lobby. When the device is not
 * enrolled or no session is active, the state instead shows the lobby screen without leaving
 * GAMEINIT.
 */
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.log;
using System.Collections.Generic;

namespace com.telbeno.cabinet.gamefsm
{
    public class GameInitBehavior : BaseGameBehavior
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(GameEnrollmentBehavior));

        public override GameState getState()
        {
            return GameState.GAMEINIT;
        }

        public override void onStateEnter()
        {
            logger.DEBUG(LogCategory.DOOR, "STARTING UP");
            base.onStateEnter();

            Cabinet.gameEvents.registerCallback(OnGameEvent);

            screenController.startupScreen.Activate();
        }

        private void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.EventType)
            {
                case GameEventType.GAME_STARTING_PERIPHERALS:
                    screenController.startupScreen.SetMessage("Inicializando os periféricos");
                    break;
                case GameEventType.GAME_ON_INIT_PERIPHERALS:
                    // Peripherals finished, so the server connection is requested next, and the
                    // message changes to match.
                    Cabinet.gameEvents.dispatch(GameEventType.GAME_CONNECT_SERVER, null);
                    screenController.startupScreen.SetMessage("Conetando ao servidor");
                    break;
                case GameEventType.GAME_INIT_PERIPHERALS_FAILED:
                    string message;
                    // A null or empty list gives a generic message. For example,
                    // ["printer","bill"] gives "Dispositivos com erro: printer,bill".
                    List<string> errorDevices = (List<string>) gameEvent.Data;
                    
                    if (errorDevices == null || errorDevices.Count == 0)
                    {
                        message = "Erro inesperado durante a inicialização dos periféricos";
                    }
                    else
                    {
                        message = "Dispositivos com erro: " + string.Join(",", errorDevices.ToArray());
                    }

                    screenController.errorScreen.ActivateAsHardwareError(message, "Falha na inicialização do hardware");
                    break;
                case GameEventType.CLOSE_EGM_SESSION_SUCCEDED:
                    // The transition happens first, so the cancel request is dispatched once LOBBY
                    // is the current state.
                    Cabinet.gameFSM.transition(GameState.LOBBY);
                    Cabinet.gameEvents.dispatch(GameEventType.GAME_CANCEL_REQUEST, null);
                    break;
                case GameEventType.DOOR_NOT_ACTIVE:
                    Cabinet.gameFSM.transition(GameState.LOBBY);
                    break;
                case GameEventType.DOOR_ACTIVE:
                    CabinetDisableReason doorActiveData = gameEvent.Data as CabinetDisableReason;
                    // Not enrolled, or no active session: the machine stays in GAMEINIT and only
                    // swaps the startup screen for the lobby screen. Otherwise it moves to LOBBY.
                    if (doorActiveData.type == CabinetDisableReasonType.DEVICE_NOT_ENROLLED || !Cabinet.status.session_active)
                    {
                        GameTerminal.Instance.PrepareLobby();
                        screenController.lobbyScreen.Activate();
                        screenController.startupScreen.Disable();
                        break;
                    }
                    
                    Cabinet.gameFSM.transition(GameState.LOBBY);
                    break;
            }
        }

        public override void onStateExit()
        {
            base.onStateExit();

            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
            
            // Hidden here as well, since the lobby branch above does not always run before
            // leaving.
            screenController.startupScreen.Disable();
        }
    }
}
