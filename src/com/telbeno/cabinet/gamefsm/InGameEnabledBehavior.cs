/*
 * Provides the shared base for the in-game states. On entry it resets its timers, registers
 * OnGameEvent, copies the cabinet's disabled and input-enabled states and moves the game state
 * machine to BASE_GAME_IDLE. OnGameEvent tracks cabinet enable and disable, holding a disable that
 * arrives mid-play in willDisable until endGameplay applies it. onStateUpdate, while GAME_IDLE
 * owns the hardware, sends the player to the lobby when the game is no longer allowed and runs the
 * inactivity autocashout and auto-carousel timers. goToLobby and exitGame route the cabinet to the
 * lobby, JACKPOT_ERROR or GAME_CLOSED, and subclasses call TakeGameRecall to capture plays.
 */
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using System;
using System.Collections.Generic;
using com.telbeno.cabinet.context;
using com.telbeno.common.log;
using com.telbeno.common.model;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace com.telbeno.cabinet.gamefsm
{
    public class InGameEnabledBehavior : BaseGameBehavior
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(InGameEnabledBehavior));
    
        /// <summary>
        /// Set to IDLE on entry and in exitGame; it decides below whether a disable applies now or
        /// waits.
        /// </summary>
        private GameCurrentState currentState;

        private bool disabled;
        private bool inputEnabled;
        /// <summary>
        /// A disable that could not apply immediately; endGameplay turns it into disabled.
        /// </summary>
        private bool willDisable;
        /// <summary>
        /// The wager last reported by PLAY_BUTTON_PRESSED_CLIENT, as an int key and string value.
        /// </summary>
        private KeyValuePair<int, string> currentWager;

        /// <summary>
        /// False until GAMELOAD_ENDED; subclasses hold their timers until it is set.
        /// </summary>
        protected bool gameIsFullyLoaded;

        /// <summary>
        /// Seconds idle with credit on the meter, compared with autocashoutTimer.
        /// </summary>
        protected float accumulatedTime;
        
        /// <summary>
        /// Seconds idle with no credit, compared with autoCarrousellTimer.
        /// </summary>
        protected float accumulatedCarrouselTime;

        /// <summary>
        /// Set when the current game is no longer in the allowed list and the player is sent to the
        /// lobby.
        /// </summary>
        protected bool isForcingToLobby;

        protected GameTerminal gameTerminal => GameTerminal.Instance;
        protected AbstractGameController gameController => AbstractGameController.Instance;

        public override GameState getState() => GameState.IN_GAME;

        public override void onStateEnter() {
            logger.PLAYER_DEBUG(LogCategory.CABINET, "Entering InGameEnabled state.");
            isForcingToLobby = false;
            gameIsFullyLoaded = false;
            accumulatedTime = 0f;

            Cabinet.gameEvents.registerCallback(OnGameEvent);
            currentState = GameCurrentState.IDLE;
            
            willDisable = false;
            // Copies the cabinet state at entry, so a cabinet already in DISABLE_ERROR starts
            // disabled here.
            disabled = Cabinet.FSM.isInState(CabinetState.DISABLE_ERROR);
            inputEnabled = Cabinet.FSM.isInState(CabinetState.INPUT_ENABLED);

            checkAndGoToLobby();
            
            // Entering the in-game state always passes straight on to BASE_GAME_IDLE.
            Cabinet.gameFSM.transition(GameState.BASE_GAME_IDLE);
            
            SystemInfoLogger.instance.updateInfo();
        }

        /// <summary>
        /// Handle game events to update cabinet state
        /// </summary>
        protected void OnGameEvent(GameEvent gameEvent)
        {
            // The Pix and immediate handlers see every event before the switch below.
            handlePixEvents(gameEvent);
            handleImmediateGameEvents(gameEvent);
            CabinetDisableReason disableReason;
            switch (gameEvent.EventType)
            {
               
                case GameEventType.VWBET_RESPONSE:
                    endGameplay();
                    break;

                case GameEventType.PLAY_BUTTON_PRESSED_CLIENT:
                    currentWager = (KeyValuePair<int, String>) gameEvent.Data;

                    break;

                case GameEventType.DISABLE_CABINET:
                    disableReason = (CabinetDisableReason) gameEvent.Data;
                    inputEnabled = false;
                    // The disable applies now only when idle, or when waiting on the server with
                    // an OFFLINE reason; otherwise it is held until the play ends.
                    if (currentState == GameCurrentState.IDLE || (currentState == GameCurrentState.WAITING_SERVER &&
                                                                  disableReason.message == CabinetErrorReason.OFFLINE))
                    {
                        disabled = true;
                    }
                    else
                    {
                        willDisable = true;
                    }
                    

                    break;

                case GameEventType.ENABLE_CABINET:
                    inputEnabled = true;
                    // Enabling clears both a pending and an active disable.
                    willDisable = disabled = false;
                    break;

                case GameEventType.INSUFFICIENTCREDIT_CLICKED:
                    goToLobby();
                    break;

                case GameEventType.GAMELOAD_ENDED:
                    gameIsFullyLoaded = true;
                    handleOnGameLoadEvents();
                    break;
                case GameEventType.RESET_ACCUMULATED_TIME:
                    accumulatedTime = 0;
                    break;
                
                case GameEventType.DISABLE_ERROR :
                    logger.PLAYER_DEBUG(LogCategory.CABINET, "Cabinet reactivated, probably after a server failure");
                    Cabinet.gameEvents.dispatch(GameEventType.CONTACTING_SERVER, null);
                    break;

                
                case GameEventType.HISTORICAL_LOG :
                case GameEventType.GAMEPLAY_BEGAN :
                    break;
            }
        }

        protected virtual void goToLobby()
        {
            logger.PLAYER_DEBUG(LogCategory.CABINET, "InGameEnabled.goToLobby");
            Cabinet.gameModel.lobbyRequested = true;
            screenController.insufficientBalanceScreen.Disable();

            // During loading only the lobby request is recorded; handleOnGameLoadEvents checks
            // again once loading ends.
            if (Cabinet.status.isGameLoading) {
                return;
            }
            checkAndGoToLobby();

            exitGame();
            gameTerminal.auxiliarCamera.SetActive(true);
            gameTerminal.auxiliarCamera2.SetActive(true);
        }

        public override void onStateExit() {
            logger.PLAYER_DEBUG(LogCategory.CABINET, "Leaving InGameEnabled state.");
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
            accumulatedTime = 0f;
            isForcingToLobby = false;
        }

        private void exitGame() {
            Cabinet.status.playStarted = false;
            Cabinet.status.inGame = false;
            currentState = GameCurrentState.IDLE;

            
            // A jackpot lock takes priority over a drop request; a drop first interrupts the
            // rollup and moves to GAME_CLOSED only in its callback.
            if (Cabinet.model.jackpotLocked)
            {
                Cabinet.FSM.Go(CabinetState.JACKPOT_ERROR);
            }else if (Cabinet.model.dropRequested)
            {
                gameController.Layout.InterruptRollup(() =>
                {
                    Cabinet.FSM.Go(CabinetState.GAME_CLOSED);
                });
            }
        }

        private void handleOnGameLoadEvents()
        {
            
            if (Cabinet.model.dropRequested)
            {
                goToLobby();
                return;
            }

            checkAndGoToLobby();
        }
        
        /// <summary>
        /// Exits the game, runs the lobby check, then applies any disable that was held during the
        /// play.
        /// </summary>
        public void endGameplay() {
            exitGame();
            checkAndGoToLobby();

            if (willDisable)
            {
                willDisable = false;
                disabled = true;
            }
        }


        public override void onStateUpdate(float deltaTime)
        {
            // The checks run only while the GAME_IDLE context owns the hardware; otherwise both
            // timers are kept at zero.
            if (hardwareControl.ContextOwner == ControlContext.GAME_IDLE)
            {
                        //Ultimo jogo habilitado fechado
                        if (Cabinet.model.currentGamesAllowed.Value.Count == 0)
                        {
                            isForcingToLobby = true;
                            goToLobby();
                            return;
                        }

                        //Jogo atual foi fechado, e nao eh o ultimo jogo aberto

                        if (Cabinet.model.currentGamesAllowed.Value.Count > 0 && !Cabinet.model.currentGamesAllowed.Value.Contains(gameTerminal.SelectedGame))
                        {
                            isForcingToLobby = true;
                            goToLobby();
                            return;
                        }                
                
                if (Cabinet.model.credit_meter > 0)
                {
                     accumulatedTime += deltaTime;
                    // In demo mode or during a play the timer is held at zero and the method
                    // returns early.
                    if (Cabinet.gameModel.demoMode || Cabinet.status.playStarted)
                    {
                        accumulatedTime = 0;
                        screenController.autoCahoutScreen.SetCashoutTime(accumulatedTime);
                        return;
                    }
                    else
                    {
                        // For example, with autocashoutTimer at 60, more than 60 seconds idle with
                        // credit triggers it: a single game starts a Pix cash-out through
                        // CASHOUT_ERROR, while several games flag an autocashout and go to the
                        // lobby.
                        if (accumulatedTime > Cabinet.model.autocashoutTimer) 
                        {
                            logger.PLAYER_DEBUG(LogCategory.CABINET, "Player sent back to lobby due to inactivity");
                            logger.PLAYER_DEBUG(LogCategory.PIX, "Will trigger autocashout if needed");
                            if(Cabinet.model.TotalAvaiableGames == 1)
                            {
                                logger.PLAYER_DEBUG(LogCategory.PIX, "Trigger autocashout");
                                GameTerminal.Instance.screenController.pixQRCodeScreen.SetModePixOut();
                                Cabinet.FSM.Go(CabinetState.CASHOUT_ERROR);


                            }else
                            {
                               
                                Cabinet.model.executeAutoCahout = true;
                                goToLobby();
                            }
                            
                            accumulatedTime = 0;
                        }

                    }
                }
                else
                { 
                    // With no credit the cash-out timer stays at zero, and the carousel timer runs
                    // only when more than one game is available.
                    accumulatedTime = 0;
                    if(Cabinet.model.TotalAvaiableGames > 1)
                    { 
                        accumulatedCarrouselTime += deltaTime;
                        if (accumulatedCarrouselTime >= Cabinet.model.autoCarrousellTimer) 
                        {
                            accumulatedCarrouselTime = 0;
                            Cabinet.model.ExecuteAutoCarrousel = true;
                            goToLobby();
                            
                        }
                    }
                
                }
                
            }
            else
            {
                accumulatedTime=0;
                accumulatedCarrouselTime=0;
            }
            // The cash-out screen shows the current counter on every frame.
            screenController.autoCahoutScreen.SetCashoutTime(accumulatedTime);
        }

        /// <summary>
        /// Does nothing when bypassGameRecall is set; otherwise the recall is tagged with the
        /// current play's guid and the optional delay.
        /// </summary>
        protected void TakeGameRecall(string context, float delay=0)
        {
            if (bypassGameRecall) return;
            var gameRecallEvent = new GameRecallEvent(context, delay, Cabinet.model.currentPlay.guid);
            GameTerminal.Instance.TakeGameRecall(gameRecallEvent);
        }
    
        private enum GameCurrentState {
            IDLE,
            WAITING_SERVER,
            PLAY
        }
    }
}
