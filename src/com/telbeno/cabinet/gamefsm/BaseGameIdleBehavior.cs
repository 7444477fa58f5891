/*
 * Runs the base game's idle state in the game state machine: a play press marks a play as started,
 * and a server result, a local sample play or an offline dummy ticket then moves the machine to
 * BASE_GAME_PLAYING. Cabinet.status.playStarted and inGame are shared with the other game states
 * and gate almost every branch, so events that arrive with no play started are mostly ignored.
 * Finalization responses end the play through endPlay, unless the server asks to wait for an
 * additional deal; then onStateUpdate ends it two seconds later. onStateEnter registers
 * OnGameEvent and onStateExit unregisters it, so events are handled only while this state is
 * active.
 */
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.network;
using com.telbeno.common.log;
using com.telbeno.common.model;
using System;
using System.Timers;
using com.telbeno.common.network;
using com.telbeno.common.utils;
using offlinePlayHandlerNS;
using UnityEngine;
using Timer = System.Timers.Timer;

namespace com.telbeno.cabinet.gamefsm
{
    public class BaseGameIdleBehavior : InGameEnabledBehavior
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(BaseGameIdleBehavior));
        
        /// <summary>
        /// True only while this state has entered the GAME_INFO hardware context, so
        /// INFO_CLOSE_CLICKED exits only a context this state opened.
        /// </summary>
        bool gameInfoActive;
        /// <summary>
        /// Set by ROLLUP_INTERRUPTED and cleared on ROLLUP_STARTED and on state entry; while it is
        /// set, ROLLUP_ENDED takes no game recall.
        /// </summary>
        bool rollupInterrupted;

        /// <summary>
        /// Set when finalization reports a wait for an additional deal; onStateUpdate then counts
        /// endPlayTimer and ends the play itself.
        /// </summary>
        bool playDelayed;
        /// <summary>
        /// Seconds since the last credit refresh, compared against
        /// gameTerminal.creditUpdateCooldown.
        /// </summary>
        float creditUpdateTimer;
        /// <summary>
        /// Seconds spent with playDelayed set; it reaches the 2-second limit after about 120 frames
        /// at 60 fps.
        /// </summary>
        float endPlayTimer;

        public override GameState getState() => GameState.BASE_GAME_IDLE;
        /// <summary>
        /// One buffer reused on every press, with text and values alternating across its six slots.
        /// </summary>
        object[] logArgs = new object[6];

    public override void processInternalEvents(GameStateEvent eventObj) {
        object data = eventObj.Data;
        switch (eventObj.EventType)
        {
            case GameEventType.RESET_ACCUMULATED_TIME:
                // Resets the inactivity counter that InGameEnabledBehavior.onStateUpdate compares
                // with autocashoutTimer.
                accumulatedTime = 0;
                break;
            
            case GameEventType.PLAY_BUTTON_PRESSED:
                LogHelper.saveHistoricalLog("PRESSED PLAY BUTTON");
                // Only the first press logs and sets the flag; later presses until the flag is
                // cleared only write the historical log line.
                if(!Cabinet.status.playStarted)
                {
                    Cabinet.status.playStarted = true;
                    // Data must be a tuple of (input mode, wager, cash); any other type makes this
                    // cast throw InvalidCastException.
                    var dataTuple = (ValueTuple<InputMode, int, int>) data;
                    logArgs[0] = "User pressed PLAY with INPUT MODE '";
                    logArgs[1] = dataTuple.Item1;
                    logArgs[2] = "', WAGER ";
                    logArgs[3] = dataTuple.Item2;
                    logArgs[4] = " and CASH ";
                    logArgs[5] = dataTuple.Item3;
                    logger.PLAYER_DEBUG(LogCategory.GAME, logArgs);
                }
                break ;

            case GameEventType.GAMEPLAY_RESULT_ARRIVED : 
                // The popup message is refreshed even when no play was started.
                gameTerminal.screenController.pixConfirmBetPopup.SetMessage(Cabinet.model.pixConfirmBetMessage);
                if (Cabinet.status.playStarted)
                {
                    Cabinet.status.inGame = true;
                    GamePlayResultsAnswer gamePlayResults = (GamePlayResultsAnswer) data;
                    // A positive print_jackpot_ticket locks the jackpot, and exitGame later sends
                    // the cabinet to JACKPOT_ERROR while this flag is set.
                    Cabinet.model.jackpotLocked = gamePlayResults.print_jackpot_ticket > 0;

                    // The ticket is read as a nested object; total_prize is in cents and is
                    // converted to a display string for the log only.
                    int ticketId = (int) gamePlayResults.ticket["ticket"]["id"];
                    string prize = MoneyUtils.centsToDollarString((long) (int) gamePlayResults.ticket["ticket"]["total_prize"]);
                    var msg = String.Format("TICKET ARRIVED FROM SERVER GAMEID: {0} ID: {1}  PRIZE: {2}", gamePlayResults.game_id, ticketId, prize);
                    LogHelper.saveHistoricalLog(msg);
                    // Listeners get the full server results as the GAMEPLAY_STARTED data.
                    Cabinet.gameEvents.dispatch(GameEventType.GAMEPLAY_STARTED, gamePlayResults);
                    Cabinet.gameFSM.transition(GameState.BASE_GAME_PLAYING);
                }
                break ;
            
            case GameEventType.GAMEPLAY_NO_CONNECTION :
                var useLocal = Cabinet.model.currentPlay.local;
                // Only a play flagged as local moves on to playing; otherwise the state stays idle
                // with playStarted still set.
                if (Cabinet.status.playStarted && useLocal)
                {
                    Cabinet.status.inGame = true;
                    var debugMsg = String.Format("TICKET FROM SAMPLES  GAMEID: {0}  ID: {1}", Cabinet.model.currentPlay.gameId, Cabinet.model.currentPlay.ticketId);
                    LogHelper.saveHistoricalLog(debugMsg);
                    Cabinet.gameFSM.transition(GameState.BASE_GAME_PLAYING);
                }
                break ;
                
            case GameEventType.GAMEPLAY_NO_CONNECTION_OFFLINE :
                if (Cabinet.status.playStarted)
                {
                    Cabinet.status.inGame = true;
                    
                    var currentGameTag= PulltabsPlayer.Instance.ActiveGameData.GameTag;
                    var currentDenom = gameController.CurrentPaytable.Denomination;
                                        
                    // The random dummy ticket string is dispatched again under this same event
                    // type as the play's data.
                    String randTicket= OfflinePlayHandler.Instance.GetRandomDummyTicket();
                    Cabinet.gameEvents.dispatch(GameEventType.GAMEPLAY_NO_CONNECTION_OFFLINE, randTicket);
                    Cabinet.gameFSM.transition(GameState.BASE_GAME_PLAYING);
                    
                }
                break ;                
            
            case GameEventType.GAMEPLAY_FINALIZED :
                // Cleared even when no play is started, so the model is unlocked after any
                // finalization.
                Cabinet.model.playLocked = false;
                if (Cabinet.status.playStarted)
                {
                    // When Data is a Response, its message is compared by exact text; other data
                    // ends the play directly.
                    if(eventObj.Data is Response)
                    {
                        Response responseData = (Response) eventObj.Data;
                        if (responseData.message == "Transaction has already been processed")
                        {
                            // A duplicate transaction is only logged; the play still ends below.
                            logger.INFO(LogCategory.GAME, "Probably there were two requests for the same gameplay. Just discarding the second one");
                        }
                        if (responseData.message == "Game Instance is not open.")
                        {
                            logger.INFO(LogCategory.GAME, "Game not Open");
                            // Flags the lobby so later lobby checks can leave the game.
                            Cabinet.gameModel.lobbyRequested = true;
                        }
                        if (responseData.message == "Player session locked.")
                        {
                            logger.INFO(LogCategory.GAME, "Session locked");
                            // With the jackpot locked, exitGame inside endPlay moves the cabinet
                            // to JACKPOT_ERROR.
                            Cabinet.model.jackpotLocked = true;
                        }
                        if(responseData.message == "Game Instance in waiting status for additional deal.")
                        {
                            logger.INFO(LogCategory.GAME,"Waiting for additional deal: delaying play");
                            playDelayed = true;
                            // Leaves the switch without calling endPlay, so playStarted stays true
                            // until onStateUpdate ends the play after the delay.
                            break;
                        }
                    }
                    endPlay(eventObj);
                }
                break;

            case GameEventType.ROLLUP_STARTED :
                rollupInterrupted = false;
                if (Cabinet.status.playStarted)
                {
                    // A rollup means the results are on screen, so the play flags are cleared
                    // before the recall and the GAMEPLAYRESULTS_SHOWN notice.
                    Cabinet.status.playStarted = false;
                    Cabinet.status.inGame = false;
                    TakeGameRecall("Rollup Started");
                    Cabinet.gameEvents.dispatch(GameEventType.GAMEPLAYRESULTS_SHOWN, null);
                }
                break;
                
            case GameEventType.ROLLUP_INTERRUPTED :
                rollupInterrupted = true;
                break;
                
            case GameEventType.ROLLUP_ENDED :
                // An interrupted rollup takes no end-of-rollup recall.
                if(!rollupInterrupted)
                {
                    TakeGameRecall("Rollup Ended");
                }
                break;
            
            case GameEventType.INFO_BUTTON_PRESSED :
                LogHelper.saveHistoricalLog("GAMEINFO OPENED");
                // The info screen opens only between plays; inside GAME_INFO, holding a key goes
                // to the operator menu.
                if (! Cabinet.status.playStarted)
                {
                    gameTerminal.hardwareControl.contextEnter(ControlContext.GAME_INFO, 
                        (controlEvent) =>
                        {
                            if(controlEvent.type == ControlEventType.KEY_ON && controlEvent.action is ButtonAction.HOLD )
                            {
                                CabinetHelpers.goToOperatorMenu();
                            }
                        }                        
                    );
                    gameInfoActive = true;
                }
                break;
                
            case GameEventType.INFO_CLOSE_CLICKED :
                LogHelper.saveHistoricalLog("GAMEINFO CLOSED");
                // Requires both that this state opened the context and that no play has started.
                if (gameInfoActive && ! Cabinet.status.playStarted)
                {
                    gameTerminal.hardwareControl.contextExit(ControlContext.GAME_INFO);
                    gameInfoActive = false;
                }
                break;

            case GameEventType.INSUFFICIENTCREDIT_CLICKED :
                // Uses this class's goToLobby override, which also cancels any pending delayed end
                // of play.
                goToLobby();
                break ;

            case GameEventType.TRANSITION_TO_BONUS:
                Cabinet.gameFSM.transition(GameState.BONUS_PLAYING);
                break;

            // The play the cabinet has recorded and forwarded here; sent back, it would start again.
            case GameEventType.CABINET_CONSUME_TICKET:
                break;
            
            default:
                // Any event not listed above is passed to the base class's processInternalEvents.
                base.processInternalEvents(eventObj);
                break;
        }
    }
    /// <summary>
    /// Cancels a pending delayed end of play; onStateUpdate calls it before firing so the delayed
    /// end runs at most once per delay.
    /// </summary>
    private void resetPlayDelayed() 
    {
        playDelayed = false;
        endPlayTimer = 0f;
    }
    
    protected override void goToLobby()
    {
        base.goToLobby();
        resetPlayDelayed();
    }

    /// <summary>
    /// Runs endGameplay, which may exit the game and apply a deferred disable, then clears the play
    /// flags, leaves the INFO_BUTTON_ONLY context and dispatches the same event type and data again
    /// to the other listeners.
    /// </summary>
    private void endPlay(GameStateEvent eventObj) {
        endGameplay();
        Cabinet.status.playStarted = false;
        Cabinet.status.inGame = false;
        Cabinet.hardwareControl.contextExit(ControlContext.INFO_BUTTON_ONLY);
        Cabinet.gameEvents.dispatch(eventObj.EventType, eventObj.Data);
    }
    
        /// <summary>
        /// Clears the play flags on every entry, so a play left over from the previous state does
        /// not carry into idle.
        /// </summary>
        public override void onStateEnter() {
            Cabinet.gameEvents.registerCallback(OnGameEvent);
            logger.PLAYER_DEBUG(LogCategory.GAME, "Entering state: BASE GAME IDLE");
            rollupInterrupted = false;
            Cabinet.status.inGame = false;
            Cabinet.status.playStarted = false;

            LogHelper.saveHistoricalLog("ENTERED GAME IDLE");

            // The GAME_IDLE hardware context is entered only when a game controller exists.
            if (GameTerminal.Instance.GameController != null)
            {
                GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.GAME_IDLE, GameTerminal.Instance.GameController.OnHardwareControl);
            }

            // playLocked is cleared while holding the lock on Cabinet.model.
            lock (Cabinet.model) {
                Cabinet.model.playLocked = false;
            }
            checkAndGoToLobby();
        }

        public override void onStateUpdate(float deltaTime) {
            base.onStateUpdate(deltaTime);
            
            // Neither timer runs until GAMELOAD_ENDED has set gameIsFullyLoaded.
            if(gameIsFullyLoaded){
                
                creditUpdateTimer += deltaTime;
                
                if(playDelayed)
                {
                    endPlayTimer += deltaTime;
                    if(endPlayTimer >= 2f)
                    {
                        resetPlayDelayed();
                        // A synthetic waiting-status response stands in for the server reply that
                        // was held back.
                        var eventObj = recreateResponseForPlayDealyed();
                        endPlay(eventObj);
                    }
                }
                
                // Strictly greater than the cooldown; the counter restarts at zero and any
                // remainder is dropped.
                if (creditUpdateTimer > gameTerminal.creditUpdateCooldown)
                {
                    gameTerminal.UpdateCurrentCredits();
                    creditUpdateTimer = 0;
                }
            }
            
            
        }
        /// <summary>
        /// Builds a Response carrying the waiting-for-additional-deal message inside a
        /// GAMEPLAY_NO_CONNECTION_OFFLINE event, so endPlay dispatches that type with Response
        /// data.
        /// </summary>
        private static GameStateEvent recreateResponseForPlayDealyed()
        {
            var response = new Response();
            response.current_time = DateTime.Now;
            response.message = "Game Instance in waiting status for additional deal.";
            response.error_description = "Please automatically retry in 1 second.Do not display this message to player.";
            response.status = "error";
            response.version = response.command = null;
            
            return new GameStateEvent(GameEventType.GAMEPLAY_NO_CONNECTION_OFFLINE, response);
        }

        public override void onStateExit() {
            // Cancels any pending delayed end so it cannot fire after the state is left.
            resetPlayDelayed();
            hardwareControl.contextExit(ControlContext.GAME_IDLE);
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
            logger.PLAYER_DEBUG(LogCategory.GAME, "Leaving state: BASE GAME IDLE");
            LogHelper.saveHistoricalLog("EXITED GAME IDLE");
        }
    }
}
