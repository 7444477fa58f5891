/*
 * Drop state, entered through the base handler when CASHIER_ON arrives. On entry it makes an
 * active printer-failure screen invisible and closes the disabled screen. On exit it makes the
 * printer-failure screen visible again if it is still active. While in this state, door events
 * choose between the lobby and the door state. A finished scratch marks the lobby as requested,
 * and the cashout sound event plays the cashout.
 */
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.log;
using UnityEngine;

namespace com.telbeno.cabinet.gamefsm
{
    public class GameDropBehavior : BaseGameBehavior
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(GameDropBehavior));

        public override GameState getState()
        {
            return GameState.DROP;
        }

        public override void onStateEnter()
        {
            logger.DEBUG(LogCategory.DOOR, "entering drop");
            base.onStateEnter();

            Cabinet.gameEvents.registerCallback(OnGameEvent);
            
            // Only the CanvasGroup alpha changes, so the screen stays active, and onStateExit can
            // restore it by setting alpha back to 1.
            if (screenController.printerFailedScreen.IsActive)
            {
                screenController.printerFailedScreen.gameObject.GetComponent<CanvasGroup>().alpha = 0f;
            }

            if (screenController.disabledScreen.IsActive)
            {
                screenController.disabledScreen.Disable();
            }
        }

        private void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.EventType)
            {
                case GameEventType.DOOR_NOT_ACTIVE:
                    Cabinet.gameFSM.transition(GameState.LOBBY);
                    break;
                case GameEventType.DOOR_ACTIVE:
                    // The lobby screen is switched on before moving to DOOR, so it already exists
                    // behind whatever the door state shows.
                    GameTerminal.Instance.screenController.lobbyScreen.gameObject.SetActive(true);
                    Cabinet.gameFSM.transition(GameState.DOOR);
                    break;
                case GameEventType.GAME_SCRATCH_COMPLETE:
                    // Only sets the flag. checkAndGoToLobby in the base class later acts on
                    // lobbyRequested.
                    Cabinet.gameModel.lobbyRequested = true;
                    break;
                // Listed with no action, so these events are knowingly ignored in this state.
                case GameEventType.GAME_CANCEL_FINISHED:
                    break;
                case GameEventType.GAME_STARTED:
                    break;
                case GameEventType.GAME_COMPLETE_CASHOUT_SOUND:
                    // The pending flag is set before PlayCashout is called.
                    Cabinet.model.completeCashoutSoundPendingPlay = true;
                    GameTerminal.Instance.PlayCashout();
                    break;
            }
        }

        public override void onStateExit()
        {
            base.onStateExit();
            
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);

            if (screenController.printerFailedScreen.IsActive)
            {
                screenController.printerFailedScreen.gameObject.GetComponent<CanvasGroup>().alpha = 1.0f;
            }
        }
    }
}
