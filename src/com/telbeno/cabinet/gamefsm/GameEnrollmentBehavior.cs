/*
 * Game enrollment state, entered on GAME_ENROLLMENT_REQUEST. It makes sure the lobby screen is
 * active. It leaves for the lobby on door events, except a door-active event caused by a missing
 * enrollment. It also leaves for the lobby when the session closes, after asking for the game to
 * be cancelled.
 */
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.log;
using UnityEngine;

namespace com.telbeno.cabinet.gamefsm
{
    public class GameEnrollmentBehavior : BaseGameBehavior
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(GameEnrollmentBehavior));

        public override GameState getState()
        {
            return GameState.GAMEENROLLMENT;
        }

        public override void onStateEnter()
        {
            logger.DEBUG(LogCategory.DOOR, "entering game enrollment state");
            base.onStateEnter();

            Cabinet.gameEvents.registerCallback(OnGameEvent);

            // Activates the lobby screen only when it is not already active.
            if (!GameTerminal.Instance.screenController.lobbyScreen.gameObject.activeSelf)
            {
                GameTerminal.Instance.screenController.lobbyScreen.gameObject.SetActive(true);
            }
        }

        private void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.EventType)
            {
                // Door events normally lead back to the lobby. DOOR_ACTIVE expects a
                // CabinetDisableReason as its data.
                case GameEventType.DOOR_NOT_ACTIVE:
                case GameEventType.DOOR_ACTIVE:
                    //Hack to prevent second enrollment
                    if (gameEvent.EventType == GameEventType.DOOR_ACTIVE &&
                        (gameEvent.Data as CabinetDisableReason).type == CabinetDisableReasonType.DEVICE_NOT_ENROLLED)
                        return;
                    Cabinet.gameFSM.transition(GameState.LOBBY);
                    break;
                
                case GameEventType.CLOSE_EGM_SESSION_SUCCEDED:
                    // Cancel is dispatched while still in this state, and then the machine moves
                    // to LOBBY.
                    Cabinet.gameEvents.dispatch(GameEventType.GAME_CANCEL_REQUEST, null);
                    Cabinet.gameFSM.transition(GameState.LOBBY);
                    break;
            }
        }

        public override void onStateExit()
        {
            base.onStateExit();

            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
        }
    }
}
