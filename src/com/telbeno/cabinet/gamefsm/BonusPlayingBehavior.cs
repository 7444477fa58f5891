/*
 * Runs the bonus state of the game state machine: POST_BONUS returns to BASE_GAME_PLAYING and a
 * rollup start takes a game recall. On insufficient credit it leaves for the lobby only in drop
 * mode; otherwise it just sets lobbyRequested.
 */
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.log;

namespace com.telbeno.cabinet.gamefsm
{
    public class BonusPlayingBehavior : InGameEnabledBehavior
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(BonusPlayingBehavior));

        public override GameState getState() => GameState.BONUS_PLAYING;
    
        public override void processInternalEvents(GameStateEvent eventObj) {
            if (eventObj.EventType == GameEventType.POST_BONUS) {
                Cabinet.gameFSM.transition(GameState.BASE_GAME_PLAYING);
            } else if (eventObj.EventType == GameEventType.ROLLUP_STARTED) {
                TakeGameRecall("Rollup Started");
            }
            else if (eventObj.EventType == GameEventType.INSUFFICIENTCREDIT_CLICKED)
            {
                // Outside drop mode the lobby is only requested, leaving the bonus running.
                if (Cabinet.status.isInDropMode())
                {
                    goToLobby();
                }
                else
                {
                    Cabinet.gameModel.lobbyRequested = true;
                }
            }
        }
    
        public override void onStateEnter() {
            Cabinet.gameEvents.registerCallback(OnGameEvent);

            logger.PLAYER_DEBUG(LogCategory.GAME, "Entering state: BONUS PLAYING");

            LogHelper.saveHistoricalLog("ENTERED BONUS");
        }

        /// <summary>
        /// Empty, so the base class's inactivity and carousel timers do not run during a bonus.
        /// </summary>
        public override void onStateUpdate(float deltaTime) {}

        public override void onStateExit() {
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);

            logger.PLAYER_DEBUG(LogCategory.GAME, "Leaving state: BONUS PLAYING");

            LogHelper.saveHistoricalLog("EXITED BONUS");
        }
    }
}
