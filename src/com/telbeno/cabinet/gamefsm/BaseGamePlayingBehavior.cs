/*
 * Runs the base game's playing state, which waits for a signal that the play is over and then
 * returns the game state machine to BASE_GAME_IDLE. GAMEPLAY_ENDED, ROLLUP_STARTED or a
 * ROLLUP_ENDED for the current play all go through EndGamePlay, which restores the GAME_IDLE
 * hardware context and dispatches GAMEPLAYRESULTS_SHOWN before the transition. Bonus triggers move
 * to BONUS_PLAYING and insufficient credit goes to the lobby.
 */
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.context;
using com.telbeno.common.log;
using System;

namespace com.telbeno.cabinet.gamefsm
{
    public class BaseGamePlayingBehavior : InGameEnabledBehavior
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(BaseGamePlayingBehavior));
        /// <summary>
        /// Cleared on entry and set when this state sees ROLLUP_STARTED, so a later ROLLUP_ENDED
        /// does not end the play a second time.
        /// </summary>
        bool rollupStartedOnThisBehavior;
        public override GameState getState() => GameState.BASE_GAME_PLAYING;

        public override void processInternalEvents(GameStateEvent eventObj) {

            if(eventObj.EventType == GameEventType.GAMEPLAY_ENDED)
            {
                EndGamePlay();
            }
            else if (eventObj.EventType == GameEventType.TRANSITION_TO_BONUS)
            {
                Cabinet.gameFSM.transition(GameState.BONUS_PLAYING);
            }
            else if (eventObj.EventType == GameEventType.ROLLUP_STARTED)
            {
                rollupStartedOnThisBehavior = true;
                TakeGameRecall("Rollup Started");
                EndGamePlay();
            }
            else if (eventObj.EventType == GameEventType.ROLLUP_ENDED)
            {
               
                // ROLLUP_ENDED ends the play only if no rollup start was seen here and its Guid
                // data matches the current play's guid.
                if(!rollupStartedOnThisBehavior)
                {                                 
                    Guid id = (Guid) eventObj.Data;
                    Guid currentId = Cabinet.model.currentPlay.guid;

                    if (id == currentId)           
                    {
                        EndGamePlay();
                    }

                }
                // The end-of-rollup recall is taken whether or not the play ended here.
                TakeGameRecall("Rollup Ended");
                    
                    
            }
            else if(eventObj.EventType == GameEventType.INSUFFICIENTCREDIT_CLICKED)
            {
                goToLobby();
            }
        }

        private void EndGamePlay()
        {
            // Hands hardware input back to the game controller in the GAME_IDLE context before
            // leaving.
            hardwareControl.contextEnter(ControlContext.GAME_IDLE, gameController.OnHardwareControl);
            Cabinet.gameEvents.dispatch(GameEventType.GAMEPLAYRESULTS_SHOWN, null);
            Cabinet.gameFSM.transition(GameState.BASE_GAME_IDLE);
        }

        public override void onStateEnter() {
            Cabinet.gameEvents.registerCallback(OnGameEvent);
            logger.PLAYER_DEBUG(LogCategory.GAME, "Entering state: BASE GAME PLAYING");
            rollupStartedOnThisBehavior = false;
            LogHelper.saveHistoricalLog("ENTERED GAME PLAY");
        }

        /// <summary>
        /// Replaces InGameEnabledBehavior.onStateUpdate with nothing, so the allowed-game,
        /// autocashout and carousel checks do not run during a play.
        /// </summary>
        public override void onStateUpdate(float deltaTime) {}

        public override void onStateExit() {
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
            logger.PLAYER_DEBUG(LogCategory.GAME, "Leaving state: BASE GAME PLAYING");
            LogHelper.saveHistoricalLog("EXITED GAME PLAY");
        }
    }
}
