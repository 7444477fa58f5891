/*
 * Runs the game state machine's lobby state. On entry it resets lobby flags, gives hardware input
 * to the lobby UI, and may immediately move the cabinet to a forced jackpot wait or to an
 * automatic PIX cashout. Each update does four things: polls for lobby information on a timer,
 * refreshes credits, counts idle time toward auto-cashout (with credit) or the carousel (without
 * credit), and sends the machine to bundle download when a wall-clock deadline passes. Game events
 * received through the callback registered on entry adjust these timers and store new lobby
 * information. Any newly listed title also triggers bundle download. The lobby refresh keeps only
 * allowed titles whose bundles are cached and reschedules the next download check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.model;
using com.telbeno.cabinet.network;
using com.telbeno.cabinet.utils;
using com.telbeno.common.fsm;
using com.telbeno.common.log;
using com.telbeno.common.utils;
using Lobby;
using UnityEngine;

namespace com.telbeno.cabinet.gamefsm
{
    public class GameLobbyBehavior : BaseGameBehavior
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(GameLobbyBehavior));

        protected GameTerminal gameTerminal { get { return GameTerminal.Instance; } }

        /// <summary>
        /// Seconds since the last credit refresh, compared against
        /// gameTerminal.creditUpdateCooldown.
        /// </summary>
        private float creditUpdateTimer;
        /// <summary>
        /// Idle seconds while the lobby owns hardware input and credit is above zero; UI
        /// interaction resets it, and passing autocashoutTimer triggers a cashout.
        /// </summary>
        protected float accumulatedTime;
        /// <summary>
        /// Idle seconds while the credit meter is zero, compared against autoCarrousellTimer.
        /// </summary>
        protected float accumulatedCarrouselTime;

        /// <summary>
        /// Retry and fast-poll interval used after a lobby information failure or readiness event.
        /// </summary>
        private static readonly float MINIMUM_LOBBY_CALL_WAIT_TIME = 5f;
        private static readonly float MAXIMUM_LOBBY_CALL_WAIT_TIME = 60f;

        /// <summary>
        /// Set to the maximum on lobby load, so the first update (60 ≥ 5 or 60) requests or reuses
        /// lobby information at once.
        /// </summary>
        private float timeElapsedFromLastLobbyResponse;
        private float lobbyResponseWaitTime = GameLobbyBehavior.MAXIMUM_LOBBY_CALL_WAIT_TIME;

        /// <summary>
        /// 300 s between routine bundle checks, or 60 s when some allowed games are not yet cached.
        /// </summary>
        private const int DEFAULT_GAME_CHECK_INTERVAL_IN_SECONDS = 5 * 60;
        private const int PENDING_GAME_CHECK_INTERVAL_IN_SECONDS = 1 * 60;

        /// <summary>
        /// Holds the id returned by the latest lobbyInformation request.
        /// </summary>
        private Guid _lobbyInformationCallId = Guid.Empty;

        public override GameState getState()
        {
            return GameState.LOBBY;
        }

        /// <summary>
        /// Wall-clock deadline after which onStateUpdate transitions to DOWNLOAD_BUNDLE; each
        /// successful lobby refresh pushes it back.
        /// </summary>
        private DateTime nextGameCheckTime;

        public override void onStateEnter()
        {
            logger.PLAYER_DEBUG(LogCategory.NETWORKING, "Entering LOBBY state.");

            // Cleared here because the operator menu sets it on exit confirmation.
            Cabinet.gameModel.lobbyRequested = false;
            accumulatedTime = 0;
            base.onStateEnter();

            // Must stay paired with unregisterCallback in onStateExit, or lobby handlers keep
            // firing in other states.
            Cabinet.gameEvents.registerCallback(OnGameEvent);

            OnLobbyLoaded();

            LogHelper.saveHistoricalLog("ENTERED LOBBY");
            nextGameCheckTime = DateTime.Now.AddSeconds(DEFAULT_GAME_CHECK_INTERVAL_IN_SECONDS);

            SystemInfoLogger.instance.updateInfo();
        }

        /// <summary>
        /// Prepares the terminal and input contexts for the lobby and handles the pending jackpot
        /// lock or auto-cashout. Both of those leave through the cabinet FSM while the rest of this
        /// method still runs.
        /// </summary>
        private void OnLobbyLoaded()
        {
            Cabinet.status.isGameLoading = false;
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.ANY_WITHIN_RUNNING);
            GameTerminal.Instance.EnteredLobby();
            Resources.UnloadUnusedAssets();
            screenController.enrollmentScreen.Disable();
            timeElapsedFromLastLobbyResponse = MAXIMUM_LOBBY_CALL_WAIT_TIME;

            if (Cabinet.model.jackpotLocked)
            {
                Cabinet.FSM.Go(CabinetState.FORCED_JACKPOT_WAIT);
            }

            GameTerminal.Instance.lobbyUI?.ResetLobbyUI(); // Only refresh lobby when lobbyScreen is unlocked already

            // Guards against entering LOBBY_IDLE twice; DoUpdateLobbyInformationAndIcons repeats
            // the same check.
            if (!GameTerminal.Instance.hardwareControl.containsAny(ControlContext.LOBBY_IDLE))
            {
                hardwareControl.contextEnter(ControlContext.LOBBY_IDLE, GameTerminal.Instance.lobbyUI.OnControlEvent);
                Cabinet.hardwareControl.contextExit(ControlContext.BUTTONS_FUNCTIONAL_ONLY);
            }

            // Fires only with positive credit, but the flag is cleared either way, so a pending
            // auto-cashout is consumed by a single lobby entry.
            if (Cabinet.model.executeAutoCahout && Cabinet.model.credit_meter > 0)
            {
                logger.PLAYER_DEBUG(LogCategory.CASHOUT, "Trigger autocashout");
                GameTerminal.Instance.screenController.pixQRCodeScreen.SetModePixOut();
                Cabinet.FSM.Go(CabinetState.PIX_TICKET_OUT);
            }
            Cabinet.model.executeAutoCahout = false;
        }

        public override void onStateUpdate(float deltaTime)
        {
            // Routine periodic bundle check, independent of lobby polling.
            if (DateTime.Now > nextGameCheckTime)
            {
                nextGameCheckTime = DateTime.Now.AddSeconds(DEFAULT_GAME_CHECK_INTERVAL_IN_SECONDS);
                Cabinet.gameFSM.transition(GameState.DOWNLOAD_BUNDLE);
            }

            timeElapsedFromLastLobbyResponse += deltaTime;

            // Poll cycle: after LOBBY_INFORMATION_READY the wait drops to 5 s. Once it fires, the
            // wait goes back to 60 s, so fast polling lasts one cycle unless another event
            // shortens it again.
            if (timeElapsedFromLastLobbyResponse >= lobbyResponseWaitTime)
            {
                lobbyResponseWaitTime = MAXIMUM_LOBBY_CALL_WAIT_TIME;
                timeElapsedFromLastLobbyResponse = 0f;
                TimeSpan elapsedTimeSinceLastUpdateUpdate = DateTime.Now - GameTerminal.Instance.lobbyInfoUpdateTime;

                // Workaround of a shortcoming of our protocol: the lobby is not available until a session starts.
                if (Cabinet.status.session_active)
                {
                    // If lobbyInfoUpdateTime is more than 1 s old, a fresh request is sent.
                    // Otherwise the stored answer is reapplied without a network call.
                    if (elapsedTimeSinceLastUpdateUpdate > TimeSpan.FromSeconds(1.0f))
                    {
                        _lobbyInformationCallId = Cabinet.network.lobbyInformation();
                    }
                    else
                    {                        
                        logger.PLAYER_DEBUG(LogCategory.NETWORKING, "Lobby information recently received, will reuse it");
                        UpdateLobbyInformationAndIcons();                        
                    }
                }
                else
                {                    
                    logger.PLAYER_DEBUG(LogCategory.NETWORKING, "No session to get lobby information, will reuse it");
                    UpdateLobbyInformationAndIcons();
                }

            }

            creditUpdateTimer += deltaTime;

            if (creditUpdateTimer > gameTerminal.creditUpdateCooldown)
            {
                gameTerminal.UpdateCurrentCredits();
                creditUpdateTimer = 0;
            }

            // Idle timers run only while LOBBY_IDLE owns the hardware; any other owner resets
            // both, so overlays pause auto-cashout and the carousel.
            if (hardwareControl.ContextOwner == ControlContext.LOBBY_IDLE)
            {
                accumulatedTime += deltaTime;
                // With zero credit, the cashout countdown is held at 0 and shown as 0, and
                // carousel time accumulates instead.
                if (Cabinet.model.credit_meter == 0)
                {
                    accumulatedTime = 0f;
                    screenController.autoCahoutScreen.SetCashoutTime(accumulatedTime);

                    accumulatedCarrouselTime += deltaTime;
                    // For example, with autoCarrousellTimer at 30, 30 s of idle zero-credit lobby
                    // sets ExecuteAutoCarrousel and resets the lobby UI, then counts again from 0.
                    if (accumulatedCarrouselTime >= Cabinet.model.autoCarrousellTimer)
                    {
                        accumulatedCarrouselTime = 0f;
                        Cabinet.model.ExecuteAutoCarrousel = true;

                        GameTerminal.Instance.lobbyUI?.ResetLobbyUI();
                    }
                }
                else
                {
                    // Resetting accumulatedTime before leaving keeps the cashout from being
                    // triggered again on later frames.
                    if (accumulatedTime > Cabinet.model.autocashoutTimer)
                    {
                        logger.PLAYER_DEBUG(LogCategory.CASHOUT, "Trigger autocashout");
                        accumulatedTime = 0f;
                        GameTerminal.Instance.screenController.pixQRCodeScreen.SetModePixOut();
                        Cabinet.FSM.Go(CabinetState.PIX_TICKET_OUT);
                    }

                    screenController.autoCahoutScreen.SetCashoutTime(accumulatedTime);
                }
            }
            else
            {
                accumulatedTime = 0f;
                accumulatedCarrouselTime = 0f;
            }
        }

        /// <summary>
        /// Callback for game events, registered only while in the lobby.
        /// </summary>
        private void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.EventType)
            {
                // Any player touch restarts the auto-cashout countdown.
                case GameEventType.UI_INTERACTION:
                    accumulatedTime = 0;
                    break;
                case GameEventType.CABINET_UP:
                    logger.PLAYER_DEBUG(LogCategory.NETWORKING, "Cabinet reactivated, probably after a server failure");
                    // Data is cast to bool; false sends the machine to bundle download. Networking
                    // errors are dismissed in both cases.
                    bool statusData = (bool)gameEvent.Data;
                    Cabinet.gameEvents.dispatch(GameEventType.DISMISS_NETWORKING_ERROR, null);
                    if (!statusData)
                    {
                        Cabinet.gameFSM.transition(GameState.DOWNLOAD_BUNDLE);
                    }

                    break;
                case GameEventType.OPERATOR_EXIT_REJECTED:
                    // Makes the next update poll at once, because 60 s meets either wait value.
                    timeElapsedFromLastLobbyResponse = MAXIMUM_LOBBY_CALL_WAIT_TIME;
                    break;
                case GameEventType.LOBBY_INFORMATION_FAILED:
                    // Failure restarts the count and shortens the wait, so a retry follows about 5
                    // s later.
                    timeElapsedFromLastLobbyResponse = 0f;
                    lobbyResponseWaitTime = MINIMUM_LOBBY_CALL_WAIT_TIME;
                    logger.PLAYER_DEBUG(LogCategory.NETWORKING, "Lobby information call failed");
                    break;
                case GameEventType.LOBBY_INFORMATION_READY:
                    // Elapsed time is not reset here. For example, if 2 s have already passed, the
                    // next poll comes in about 3 s.
                    lobbyResponseWaitTime = MINIMUM_LOBBY_CALL_WAIT_TIME;
                    break;
                case GameEventType.LOBBY_INFORMATION:
                    logger.PLAYER_DEBUG(LogCategory.NETWORKING, "Received lobby information");

                    // The previous answer is kept so new titles can be detected after the
                    // replacement.
                    LobbyInformationAnswer previousLobbyInfo = GameTerminal.Instance.lobbyInfo;
                    GameTerminal.Instance.lobbyInfo = (LobbyInformationAnswer)gameEvent.Data;

                    UpdateLobbyInformationAndIcons();

                    // The first answer that carries an ordering starts a bundle download.
                    if (previousLobbyInfo == null || previousLobbyInfo.lobby_ordering == null) // There's no previous information
                    {
                        if (GameTerminal.Instance.lobbyInfo != null && GameTerminal.Instance.lobbyInfo.lobby_ordering != null) // There's information about available games
                        {
                            Cabinet.gameFSM.transition(GameState.DOWNLOAD_BUNDLE);
                        }
                    }
                    else if (previousLobbyInfo != null && previousLobbyInfo.lobby_ordering != null && GameTerminal.Instance.lobbyInfo != null && GameTerminal.Instance.lobbyInfo.lobby_ordering != null)
                    {
                        // Counts titles in the new ordering absent from the old one. For example,
                        // old {A,B} and new {A,C} gives 1 and triggers a download; a title only
                        // being removed gives 0.
                        int count = GameTerminal.Instance.lobbyInfo.lobby_ordering.Where(lobby_entry =>
                        {
                            return previousLobbyInfo.lobby_ordering.All(current_entry => current_entry.title != lobby_entry.title);
                        }).Count();
                        if (count > 0)
                        {
                            Cabinet.gameFSM.transition(GameState.DOWNLOAD_BUNDLE);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Base handling runs first; this state only adds the move to the operator menu.
        /// </summary>
        public override void processInternalEvents(GameStateEvent eventObj)
        {
            base.processInternalEvents(eventObj);

            switch (eventObj.EventType)
            {
                case GameEventType.ENTER_OPERATOR_MENU:
                    Cabinet.gameFSM.transition(GameState.PRE_OPERATOR_MENU);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the lobby game list from allowed titles that have cached bundles and sets the
        /// download mode. It also reschedules the next bundle check and refreshes the UI.
        /// </summary>
        private void UpdateLobbyInformationAndIcons()
        {
            // Any refresh, fresh or reused, restarts the poll interval.
            timeElapsedFromLastLobbyResponse = 0.0f;

            // Compare received lobby information with what's cached on disk
            string[] allowedNames = GameTerminal.Instance.GetAllowedLobbyGameTitles();
            // A null cache list is treated as empty, which leads to the no-games branch below.
            var cachedLabels = new List<string>();
            if (Cabinet.model.currentCachedBundles != null)
            {
                cachedLabels.AddRange(Cabinet.model.currentCachedBundles);
            }
            // Titles are matched against the cache in StringUtil.toSimpleForm, so the cache holds
            // simple-form names.
            List<string> currentAvailableGames = allowedNames
                .Where(title => cachedLabels.Contains(StringUtil.toSimpleForm(title)))
                .ToList();

            // With no playable cached game the UI is left untouched. The download stage is
            // re-entered only while quarterNotOpened holds.
            if (currentAvailableGames == null || currentAvailableGames.Count == 0)
            {
                if (Cabinet.model.quarterNotOpened()) // Once the cabinet is open, it acceptance of payment must continue that way.
                {
                    logger.ERROR(LogCategory.NETWORKING, "There're no available cached games. Going back to the bundle download stage");
                    GamePrepareBundlesBehavior.CurrentDownloadMode = GamePrepareBundlesBehavior.DownloadMode.LOBBY;
                    Cabinet.gameFSM.transition(GameState.DOWNLOAD_BUNDLE);
                }
                return;
            }

            List<string> notCachedGameNames = allowedNames
                .Where(title => !cachedLabels.Contains(StringUtil.toSimpleForm(title)))
                .ToList();

            bool gamesPendingCaching = notCachedGameNames.Count > 0;
            if (gamesPendingCaching)
            {
                logger.DEBUG(LogCategory.NETWORKING, "Some games are allowed but not cached locally. They'll be removed from the Lobby until the next bundle download sync: " + string.Join(", ", notCachedGameNames));
            }

            GamePrepareBundlesBehavior.CurrentDownloadMode = GamePrepareBundlesBehavior.DownloadMode.LOBBY_WITH_CACHED_BUNDLES;
            // For example, one allowed but uncached title sets the next check 60 s ahead instead
            // of 300 s.
            nextGameCheckTime = DateTime.Now.AddSeconds(
                gamesPendingCaching ? PENDING_GAME_CHECK_INTERVAL_IN_SECONDS : DEFAULT_GAME_CHECK_INTERVAL_IN_SECONDS);

            DoUpdateLobbyInformationAndIcons(GameTerminal.Instance.lobbyInfo, currentAvailableGames);

            logger.PLAYER_DEBUG(LogCategory.NETWORKING, "Updated lobby icons and information. Games available: " + string.Join(", ", currentAvailableGames));
        }

        /// <summary>
        /// Publishes the info and list on GameTerminal, redraws the lobby, makes sure the lobby
        /// owns input, and lets the hardware re-evaluate its contexts.
        /// </summary>
        private void DoUpdateLobbyInformationAndIcons(LobbyInformationAnswer lobbyInfo, List<string> serverGameList)
        {
            GameTerminal.Instance.lobbyInfo = lobbyInfo;
            GameTerminal.Instance.serverGameList = serverGameList;
            GameTerminal.Instance.lobbyUI?.ResetLobbyUI(); // Only refresh lobby when lobbyScreen is unlocked already

            if (!GameTerminal.Instance.hardwareControl.containsAny(ControlContext.LOBBY_IDLE))
            {
                hardwareControl.contextEnter(ControlContext.LOBBY_IDLE, GameTerminal.Instance.lobbyUI.OnControlEvent);
                Cabinet.hardwareControl.contextExit(ControlContext.BUTTONS_FUNCTIONAL_ONLY);
            }
            hardwareControl.EvaluateContexts();
        }

        /// <summary>
        /// Undoes onStateEnter: gives up LOBBY_IDLE, removes the event callback, and hides the
        /// lobby screen.
        /// </summary>
        public override void onStateExit()
        {
            hardwareControl.contextExit(ControlContext.LOBBY_IDLE);

            base.onStateExit();
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
            logger.PLAYER_DEBUG(LogCategory.NETWORKING, "Leaving LOBBY state.");

            GameTerminal.Instance.ExitLobby();
            screenController.lobbyScreen.Disable();
            LogHelper.saveHistoricalLog("EXITED LOBBY");
        }
    }
}
