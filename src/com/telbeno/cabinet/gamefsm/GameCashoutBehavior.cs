/*
 * Cashout state. Besides the base handling, any door event ends the state: it returns to the lobby
 * or to play, depending on where the terminal was.
 */
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.log;

namespace com.telbeno.cabinet.gamefsm
{
    public class GameCashoutBehavior : BaseGameBehavior
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(GameCashoutBehavior));

        public override GameState getState()
        {
            return GameState.CASHOUT;
        }

        public override void onStateEnter()
        {
            logger.DEBUG(LogCategory.GAME, "entering into cashout");
            base.onStateEnter();
           
            Cabinet.gameEvents.registerCallback(OnGameEvent);
        }

        private void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.EventType)
            {
                case GameEventType.DOOR_NOT_ACTIVE:
                case GameEventType.DOOR_ACTIVE:
                    // DOOR_NOT_ACTIVE and DOOR_ACTIVE take the same path. GameTerminal.inLobby
                    // decides the target state.
                    Cabinet.gameFSM.transition(GameTerminal.Instance.inLobby ? GameState.LOBBY : GameState.PLAY);
                    break;
            }
        }

        /// <summary>
        /// Removes the base callback and then this state's own callback, undoing both registrations
        /// made in onStateEnter.
        /// </summary>
        public override void onStateExit()
        {
            base.onStateExit();
            
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
        }
    }
}
