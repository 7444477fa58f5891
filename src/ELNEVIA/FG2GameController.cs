/*
 * Runs the base game. It wires the base grid's reveal events, the bonus transition events and the
 * cabinet hardware events. Grid data is built from server or local tickets, clamped and refined,
 * then handed to the grid, whose reveal end drives RevealInEndedRoutine. That routine waits for
 * the collectables manager, then shows winlines and either starts a bonus or pays the prize.
 * Main-game cameras and the UI canvas are switched off while a bonus is shown, and the load screen
 * waits until the first active game data update arrives. An idle-breaker coroutine animates the
 * grid only while the game is idle and winlines are not looping.
 */
using System.Collections;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using UnityEngine;
using Component = UnityEngine.Component;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Rendering;
using System;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Spine.Unity;

namespace ELNEVIA
{
    public class FG2GameController : AbstractGameController
    {
        [field: SerializeField] public FG2WinlineController WinlineController { get; private set; }

        /// <summary>
        /// Seconds between idle-breaker attempts; an attempt is skipped if winlines are looping or
        /// the game is not idle.
        /// </summary>
        [SerializeField] private float idlebreakerInterval = 4f;

        /// <summary>
        /// When true, a winning bonus ticket is paid like a normal win and no bonus is started.
        /// </summary>
        [SerializeField] private bool bypassBonus;
        /// <summary>
        /// Each entry gets transition handlers in Start, so all entries must be assigned. GetBonus
        /// clamps any index into this array, so with the default three entries index 3 or 4 selects
        /// the last one.
        /// </summary>
        public ELNEVIA_BonusBase[] bonuses = new ELNEVIA_BonusBase[3];
        [SerializeField] private ELNEVIA_CollectablesManager collectableManager;

        /// <summary>
        /// Cast view of the inherited button bar; it is null if the bar is not an
        /// ELNEVIA_ButtonBar.
        /// </summary>
        private ELNEVIA_ButtonBar DEButtonBar
        {
            get { return buttonBar as ELNEVIA_ButtonBar; }
        }

        private ELNEVIA_GameLayout DELayout
        {
            get { return layout as ELNEVIA_GameLayout; }
        }

        private ELNEVIA_WinlineControllerData winlineControllerData;
        private ELNEVIA_Grid basegameGrid;
        ELNEVIA_Grid DEGrid
        {
            get { return grid as ELNEVIA_Grid; }
        }

        public bool IsGoldMode { get; private set; } = false;

        [Header("Camera/Canvas")] [SerializeField]
        private List<Camera> mainGameCameras;

        [SerializeField] private Canvas mainGameUICanvas;

        [SerializeField] private ELNEVIA_CollectablesManager collectablesManager;

        private Coroutine idleBreakerRoutine;

        /// <summary>
        /// Set on the first active game data update. waitUntilGameServer polls it, so
        /// LoadScreenWait blocks until then.
        /// </summary>
        private bool gameServerInitialized;
        private WaitUntil waitUntilGameServer;
        /// <summary>
        /// While true, hardware state updates leave the button bar's enabled and toggled state
        /// untouched.
        /// </summary>
        private bool isGameModeChanging;

        public SkeletonAnimation ReelsBG;
        public AnimationReferenceAsset BaseReelsBGAnimation;

        public event Action OnWin;
        public event Action OnTicketFailed;

        protected override void Awake()
        {
            // Built once here and reused by every LoadScreenWait call.
            waitUntilGameServer = new WaitUntil(() => gameServerInitialized);
            base.Awake();
            // Starts with the main-game cameras and canvas on; bonus transition points switch them
            // off and back on.
            SetMainGameRendering(true);
        }

        protected override void Start()
        {
            base.Start();
            Cabinet.hardwareControl.OnContextsOrStateChanged += ContextsOrStateChanged;
            basegameGrid = GetGrid<ELNEVIA_Grid>();
            basegameGrid.OnRevealSymbolsInStartedEvent += RevealInStarted;
            basegameGrid.OnRevealFinishedEvent += RevealInEnded;
            basegameGrid.OnRevealSymbolsOutStartedEvent += BasegameGrid_OnRevealSymbolsOutStartedEvent;

            // Coroutine hooks the grid runs around the reveal-in, unlike the plain events
            // subscribed above.
            basegameGrid.BeforeRevealInRoutine = BaseGrid_BeforeRevealInStarted;
            basegameGrid.AfterRevealInRoutine = BaseGrid_AfterRevealInEnded;
            OnWagerChangeEvent += OnWagerChanged;

            // ResetWager unsubscribes itself, so the wager is reset to zero only on the first
            // load-screen fade after Start.
            SceneLoader.OnLoadScreenFadeStartEvent += ResetWager;

            for (var i = 0; i < bonuses.Length; i++)
            {
                bonuses[i].OnBonusTransitionInPointReachEvent += OnBonusTransitionInPointReachEvent;
                bonuses[i].OnBonusTransitionOutPointReachEvent += OnBonusTransitionOutPointReachEvent;
            }
        }

        private void ResetWager()
        {
            ChangeWager(0);
            SceneLoader.OnLoadScreenFadeStartEvent -= ResetWager;
        }

        public override void OnActiveGameDataUpdated(Guid guid)
        {
            // The flag changes only once; later updates go straight to base.
            if (!gameServerInitialized)
            {
                gameServerInitialized = true;
            }

            base.OnActiveGameDataUpdated(guid);
        }

        void ContextsOrStateChanged()
        {
            IdleBreakerChecker();
        }

        void IdleBreakerChecker()
        {
            // Stops the idle breaker once the context leaves GAME_IDLE. In every other case it
            // starts one if none is running, and the routine itself skips ticks outside GAME_IDLE.
            if (Cabinet.hardwareControl.ContextOwner != ControlContext.GAME_IDLE &&
                idleBreakerRoutine != null)
            {
                StopCoroutine(idleBreakerRoutine);
                idleBreakerRoutine = null;
            }
            else
            {
                if (idleBreakerRoutine == null)
                {
                    idleBreakerRoutine = StartCoroutine(IdleBreakerRoutine());
                }
            }
        }

        IEnumerator IdleBreakerRoutine()
        {
            // Loops until IdleBreakerChecker stops it. After each interval it plays the grid's
            // idle breaker unless winlines are looping or another context owns control.
            while (true)
            {
                yield return WaitForSecondsCustom.Get(idlebreakerInterval);

                if (WinlineController.IsLoopingRunning)
                {
                    continue;
                }

                if (Cabinet.hardwareControl.ContextOwner != ControlContext.GAME_IDLE)
                {
                    continue;
                }

                basegameGrid.PlayIdleBreaker();
            }
        }

        private void OnBonusTransitionInPointReachEvent(ELNEVIA_BonusBase bonus)
        {
            SetMainGameRendering(false);
        }

        private void OnBonusTransitionOutPointReachEvent(ELNEVIA_BonusBase bonus)
        {
            SetMainGameRendering(true);
        }

        private void SetMainGameRendering(bool enable)
        {
            // Each main-game camera, the UI canvas and the canvas's world camera are toggled
            // together, so the canvas needs a world camera assigned.
            foreach (Camera gameCamera in mainGameCameras)
            {
                gameCamera.enabled = enable;
            }

            mainGameUICanvas.enabled = enable;
            mainGameUICanvas.worldCamera.enabled = enable;
        }

        private IEnumerator BaseGrid_BeforeRevealInStarted()
        {
            if (currentData != null && (currentData as ELNEVIA_GridData).hasCollectable)
            {
                List<ELNEVIA_GridSlotBase> collectionSlots = basegameGrid.slotsList
                    .Where(slot => currentData.collectablesData.coordsList.Any(coord => coord == slot.GetCoords()) &&
                                   slot.Symbol != SymbolType.COLLECT)
                    .ToList();
            }

            yield break;
        }

        public override void PlayLocalGame(int? ticketId = null)
        {
            if (SelectedInputMode == InputMode.Server)
            {
                basegameGrid.RevealRoutine();
            }

            base.PlayLocalGame(ticketId);
        }

        private IEnumerator BaseGrid_AfterRevealInEnded()
        {
            yield break;
        }

        void BasegameGrid_OnRevealSymbolsOutStartedEvent()
        {
            // Winlines still showing are ended as soon as symbols start revealing out, and again
            // on any wager change.
            WinlineController.EndWinlines();
        }

        private void OnWagerChanged(int wager)
        {
            WinlineController.EndWinlines();
        }


        public override void RevealInEnded()
        {
            // Routed through a coroutine so the reveal end can wait on the collect callback and
            // the winline display. base.RevealInEnded runs only when the prize is zero.
            StartCoroutine(RevealInEndedRoutine());
        }

        public override void RevealInStarted()
        {
            (grid as ELNEVIA_Grid).SetFocusedReset();
            base.RevealInStarted();
        }

        private IEnumerator RevealInEndedRoutine()
        {
            // Winline data is refreshed from the current paytable and ticket before any winlines
            // are shown.
            winlineControllerData.lineMatchPattern = CurrentPaytable.MainLogic.lineMatchPatterns;
            winlineControllerData.bonusTriggering = currentData.IsBonus;
            bool isCollectFinished = false;
            // The callback sets a local flag that WaitUntil polls each frame, so nothing below
            // runs until collecting reports finished.
            collectableManager.ProcessCollect(() => { isCollectFinished = true; });
            yield return new WaitUntil(() => isCollectFinished);
            isCollectFinished = false;

            if (currentData.totalPrize > 0)
            {
                // A winning bonus ticket shows its winlines, waits a quarter second, clears them
                // and starts the bonus, without adding its prize here.
                if (!bypassBonus && currentData.IsBonus)
                {
                    if (currentData.winlinesData != null && currentData.winlinesData.Length > 0)
                    {
                        OnWin?.Invoke();
                        yield return WinlineController.ShowWinlines(basegameGrid.slotsList,
                            currentData.winlinesData,
                            winlineControllerData);
                    }


                    yield return WaitForSecondsCustom.Get(0.25f);
                    WinlineController.EndWinlines();

                    StartBonus();
                }
                else
                {
                    if (currentData.winlinesData != null && currentData.winlinesData.Length > 0)
                    {
                        OnWin?.Invoke();
                        yield return WinlineController.ShowWinlines(basegameGrid.slotsList,
                            currentData.winlinesData,
                            winlineControllerData);
                    }

                    // The prize is added only after any winlines have been shown.
                    AddToWinOutputs(currentData.totalPrize, true);
                    if (currentData.hasCollectable)
                    {
                        yield return WaitForSecondsCustom.Get(0.25f);
                        WinlineController.PauseWinlines();
                        WinlineController.ResumeWinlines();
                    }
                }
            }
            else
            {
                // For when the grid doesn't win
                base.RevealInEnded();
            }
        }

        public override void AddToWinOutputs(int amount, bool isAdditive, int comingFrom = 1, bool skipBigwin = false)
        {
            InvokeOnPrizeWinEvent();
            layout.UpdateWinOutput(amount, isAdditive, true, comingFrom, skipBigwin);

            // Cash is tracked locally only without cabinet integration or in LocalSamples mode.
            // Otherwise CashAmount is set from server balances in OnServerTicketArrival.
            if (!gameTerminal.cabinetIntegration || inputMode == InputMode.LocalSamples)
            {
                CashAmount += amount;
            }
        }

        public override void EndBonusReturn(bool addToWinOutputs = true)
        {
            // Handlers are removed before being added again, so each transition-out handler stays
            // subscribed once even if this runs twice. OnBonusEndedEvent is only removed, so that
            // bonus's end no longer calls back here.
            CurrentBonus.OnTransitionOutStartEvent -= InvokeOnBonusTransitionOutStartEvent;
            CurrentBonus.OnTransitionOutEndEvent -= InvokeOnBonusTransitionOutEndEvent;
            CurrentBonus.OnBonusEndedEvent -= EndBonusReturn;

            CurrentBonus.OnTransitionOutStartEvent += InvokeOnBonusTransitionOutStartEvent;
            CurrentBonus.OnTransitionOutEndEvent += InvokeOnBonusTransitionOutEndEvent;

            InBonusScene = false;
            EndBonusSequence(addToWinOutputs);
        }

        public override void OnServerTicketArrival(string rawTicket, int[] balances)
        {
            string ticket = rawTicket;
            ELNEVIA_Grid grid = GetGrid<ELNEVIA_Grid>();
            gameTerminal.currentTicket = ticket;
            // Parsed with the current paytable. The bonus index is then clamped to 0 through
            // BonusCount, so 7 becomes 4 and -1 becomes 0.
            ELNEVIA_GridData data = new ELNEVIA_GridData(ticket, new Vector2Int(1, 1), true, true, true,
                grid.ExpectationSymbols,
                grid.RemovedSymbolsForScatterExpectations,
                ServerData.GetCurrentPaytable());
            data.bonusIndex = Mathf.Clamp(data.bonusIndex, 0, BonusCount);
            RefineGridData(data);
            grid.OnTicketArrival(data);
            AssignPrizeIndex(data);
            // The second balance entry becomes the cash amount and is broadcast before the win
            // output is zeroed and play start is announced.
            CashAmount = balances[1];
            InvokeOnCashChangeEvent(CashAmount);
            layout.UpdateWinOutput(0, false);
            InvokeOnPlayStartEvent();
        }

        public override void OnServerTicketFailed()
        {
            if (SelectedInputMode == InputMode.Server)
            {
                OnTicketFailed?.Invoke();
            }
        }

        /// <summary>
        /// Upper bound used when clamping bonusIndex. GetBonus clamps again into the bonuses array,
        /// so 4 selects bonuses[2] when there are three entries.
        /// </summary>
        public override int BonusCount => 4;

        protected override BonusBase GetBonus(int index)
        {
            return bonuses[Mathf.Clamp(index, 0, bonuses.Length - 1)];
        }

        protected override GRIDDATA BuildGridData<GRIDDATA>()
        {
            // Ticket sources, in order: the LocalTicketController in LocalSamples mode, then a
            // random sample in LocalSamples mode, else the dummy ticket. Each choice is also
            // stored as the terminal's current ticket.
            string ticket = null;
            if (inputMode == InputMode.LocalSamples &&
                TryGetComponent(out LocalTicketController localTicketController)) {
                ticket = localTicketController.GetNextTicket();
                GameTerminal.Instance.currentTicket = ticket;
            }
            
            if (ticket == null) {
                if (inputMode == InputMode.LocalSamples) {
                    Debug.Log("Returned no ticket string, using fallback: [Random Ticket]");
                    // Random.Range with integers excludes the upper bound, so the index stays
                    // inside ticketSamples when the array is not empty.
                    ticket = ticketSamples[UnityEngine.Random.Range(0, ticketSamples.Length)].text;
                    GameTerminal.Instance.currentTicket = ticket;
                }
                else {
                    ticket = ticketDummy.text;
                    GameTerminal.Instance.currentTicket = ticket;
                }
            }

            var result = new ELNEVIA_GridData(ticket, new Vector2Int(1, 1), true, true, true, grid.ExpectationSymbols, grid.RemovedSymbolsForScatterExpectations,
                ServerData.GetCurrentPaytable());
            result.bonusIndex = Mathf.Clamp(result.bonusIndex, 0, BonusCount);
            return result as GRIDDATA;
        }

        protected override void GenerateGridData(string ticket)
        {
            Debug.LogError(ticket);
            // Unlike BuildGridData, this uses the expectation flags, passes no removed-symbols
            // list, and refines the data and assigns its prize index without returning it.
            var result = new ELNEVIA_GridData(ticket, new Vector2Int(1, 1), TopSymbolsExpectation, UseScatterExpectation, true, grid.ExpectationSymbols,
                null,
                ServerData.GetCurrentPaytable());
            result.bonusIndex = Mathf.Clamp(result.bonusIndex, 0, BonusCount);
            RefineGridData(result);
            AssignPrizeIndex(result);
        }

        public int GetCommemorationLevel(int prize)
        {
            int wager = CurrentWager;
            // Worked example with a wager of 10: a prize of 40 gives 0, 41 to 90 gives 1, and 91
            // or more gives 2.
            if (prize <= wager * 4)
            {
                return 0;
            }
            if (prize > wager * 4 && prize <= wager * 9)
            {
                return 1;
            }

            return 2;
        }

        public override IEnumerator LoadScreenWait()
        {
            yield return waitUntilGameServer;
        }

        public override void OnHardwareControl(ControlEvent controlEvent)
        {
            switch (controlEvent.type) {
                default: return;
                case ControlEventType.STATE_UPDATE: {
                    // Only the GAME_IDLE context owner lets the player use the button bar, and
                    // buttons are toggled on only if play or select is also active.
                    bool shouldReact = gameTerminal.hardwareControl.ContextOwner == ControlContext.GAME_IDLE;
                    bool buttonBarInteractable = !controlEvent.state.buttonBarBlocked && shouldReact;
                    bool validButtonAction = controlEvent.state.playActive || controlEvent.state.selectActive;
                    if (!isGameModeChanging) {
                        buttonBar.SetButtonsEnabled(buttonBarInteractable);
                        ButtonBar.ToggleButtons(buttonBarInteractable && validButtonAction);
                    }

                    // Watch out for the context not meant for us!
                    if (!shouldReact)
                        return;

                    // With autoplay on, every idle state update simulates a play click.
                    if (MainButtonBar.instance.IsAutoPlayOn)
                    {
                        ButtonBar.ExecutePlaySimulateClick();
                    }

                    // The autoplay-terminal path stops if the jackpot is locked or the player
                    // manager context is absent. If cash cannot cover the wager, it asks for extra
                    // cash unless a request is already flagged, then waits for a later update.
                    if (GameTerminal.Instance.isHacksEnabled && Singleton<AutoplayTerminal>.Instance != null && Singleton<AutoplayTerminal>.Instance.Active)
                    {           
                        if (Cabinet.model.jackpotLocked)
                        {
                            return;
                        }
                        if (!gameTerminal.hardwareControl.containsAny(ControlContext.ABSTRACT_PLAYER_MANAGER))
                        {
                            return;
                        }

                        if (GetCurrWagerAmount() > CashAmount)
                        {
                            if (GameTerminal.Instance.autoplayCashRequested)
                            {
                                return;
                            }

                            if (GameTerminal.Instance.cabinetIntegration)
                            {
                                
                                GameTerminal.Instance.addAutoplayCash(5000); //Arbitrary number
                            }
                            else
                            {
                                PulltabsPlayer.Instance.SetCashAmount(5000); //Arbitrary number
                            }

                            return;
                        }

                        // Play is simulated through the autoplay terminal's callback only while
                        // the bar is usable and play or select is active.
                        if (Singleton<AutoplayTerminal>.Instance != null && (buttonBarInteractable && validButtonAction))
                        {
                            Singleton<AutoplayTerminal>.Instance.ExecuteAutoplayCallback(() =>
                            {
                                logger.PLAYER_DEBUG(GameLogCategory.GAME_CONTROLLER, $"Playing local game");
                                ButtonBar.ExecutePlaySimulateClick();
                            });
                        }
                    }
                    return;
                }
                case ControlEventType.BUTTON_UP: {
                    // Button releases are ignored while the autoplay terminal drives the game or
                    // another context owns control.
                    if (GameTerminal.Instance.isHacksEnabled && Singleton<AutoplayTerminal>.Instance != null && Singleton<AutoplayTerminal>.Instance.Active)
                    {
                        return;
                    }

                    if (gameTerminal.hardwareControl.ContextOwner != ControlContext.GAME_IDLE)
                        return;

                    if (controlEvent.action == ButtonAction.CASHOUT) {
                        gameTerminal.screenController.cashOutScreen.Activate();
                    }
                    if (controlEvent.action == ButtonAction.SPIN ||
                        controlEvent.action == ButtonAction.PLAY) {
                        ButtonBar.ExecutePlaySimulateClick();
                    }
                    return;
                }
                case ControlEventType.BUTTON_DOWN: {
                    if (GameTerminal.Instance.isHacksEnabled && Singleton<AutoplayTerminal>.Instance != null && Singleton<AutoplayTerminal>.Instance.Active)
                    {
                        return;
                    }

                    if (gameTerminal.hardwareControl.ContextOwner != ControlContext.GAME_IDLE)
                        return;

                    // MENU opens the operator menu, except in hacks mode, where it also needs an
                    // autoplay terminal that exists and is inactive.
                    if (controlEvent.action == ButtonAction.MENU) {
                        if (GameTerminal.Instance.isHacksEnabled) {
                            if (Singleton<AutoplayTerminal>.Instance != null && Singleton<AutoplayTerminal>.Instance.Active == false) {
                                logger.PLAYER_INFO(GameLogCategory.GRID, $"AutoplayTerminal is not active, trigger operator menu");
                                CabinetHelpers.goToOperatorMenu();
                            } 
                        } else {
                            CabinetHelpers.goToOperatorMenu();
                        }
                    }
                    return;
                }
            }
        }

        protected override void OnDestroy()
        {
            Cabinet.hardwareControl.OnContextsOrStateChanged -= ContextsOrStateChanged;
            base.OnDestroy();
        }
    }
}
