/*
 * Runs the operator menu state. It mutes all audio and shows the operator overlay, clearing other
 * screens unless the drop screen is active. While open it listens for exit events to choose the
 * state to return to. On exit it restores master volume, removes its callback and hides the menu.
 */
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.model;
using com.telbeno.cabinet.network;
using com.telbeno.common.log;
using UnityEngine;
using com.telbeno.common.fsm;
using com.telbeno.cabinet.utils;

namespace com.telbeno.cabinet.gamefsm
{
    public class GameOperatorMenuBehavior : BaseGameBehavior
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(GameOperatorMenuBehavior));

        public override GameState getState()
        {
            return GameState.OPERATOR_MENU;
        }

        public override void onStateEnter()
        {
            logger.PLAYER_DEBUG(LogCategory.NETWORKING, "Displaying Operator Menu");

            // Volume is restored from masterVolume in onStateExit.
            AudioListener.volume = 0f; //hard mute

            base.onStateEnter();
            Cabinet.gameEvents.registerCallback(OnGameEvent);

            if (screenController.cashOutScreen.isActiveAndEnabled)
            {
                screenController.cashOutScreen.Disable();
            }

            // Other screens stay when the drop screen is showing; in that case only the cash-out
            // screen is closed.
            if (!screenController.dropScreen.isActiveAndEnabled)
            {
                screenController.DisableAll(true);
            }

            screenController.operatorMenuScreen.ActivateOverlay();
        }

        private void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.EventType)
            {
                // Only flags the request here; the lobby state clears it on entry.
                case GameEventType.OPERATOR_EXIT_CONFIRMATION:
                    Cabinet.gameModel.lobbyRequested = true;
                    break;
                case GameEventType.OPERATOR_EXIT_REJECTED:
                case GameEventType.OPERATOR_EXIT_BUT_STAY:
                case GameEventType.ERROR_DIALOG_CONFIRM:
                    TransitionBackFromOperatorMenu();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A menu opened from the lobby always returns through bundle download. One opened
        /// elsewhere returns to the recorded state, with LOBBY replaced by DOWNLOAD_BUNDLE.
        /// </summary>
        private void TransitionBackFromOperatorMenu()
        {
            GameTerminal.Instance.screenController.jackpotScreen.resetJackpotScreenOrdering();

            // Check if was entered from lobby
            if (GameTerminal.Instance.inLobby)
            {
                Cabinet.gameFSM.transition(GameState.DOWNLOAD_BUNDLE);

            }
            else // entered during game state
            {
                if (Cabinet.gameModel.stateOperatorWasEnabled == GameState.LOBBY)
                {
                    Cabinet.gameModel.stateOperatorWasEnabled = GameState.DOWNLOAD_BUNDLE;
                }

                Cabinet.gameFSM.transition(Cabinet.gameModel.stateOperatorWasEnabled);
            }
        }

        public override void onStateExit()
        {
            base.onStateExit();

            AudioListener.volume = Cabinet.gameModel.masterVolume.Value;

            logger.PLAYER_DEBUG(LogCategory.NETWORKING, "Closing Operator Menu");

            // Pairs with registerCallback in onStateEnter.
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
            screenController.operatorMenuScreen.Disable();
        }
    }
}
