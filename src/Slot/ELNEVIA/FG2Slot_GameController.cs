/*
 * Drives one slot game on a cabinet. It turns server or local tickets into grid data, plays the
 * reels, then shows win lines and either pays the prize or starts one of the bonuses. Start hooks
 * the grid's reveal events, the bonuses' transition points and the cabinet's context changes; most
 * game flow then runs through those callbacks and through OnHardwareControl. The main cameras and
 * canvas are switched off while a bonus scene is on screen. An idle-breaker coroutine runs only
 * while no other context owns the cabinet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using UnityEngine.Video;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using Newtonsoft.Json;
using Spine.Unity;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Slot.ELNEVIA
{
    /// <summary>
    /// Game controller whose reveal, ticket, bonus and hardware hooks override the shared base
    /// controller flow.
    /// </summary>
    public class FG2Slot_GameController : AbstractGameController
    {
        /// <summary>
        /// When true, a bonus outcome is paid like a normal win and no bonus is started.
        /// </summary>
        [SerializeField]
        private bool bypassBonus = false;
        /// <summary>
        /// Seconds between idle-breaker attempts in IdleBreakerLoop.
        /// </summary>
        [SerializeField] 
        private float idlebreakerInterval = 4f;
        [field: SerializeField] public FG2Slot_WinlineController WinlineController { get; private set; }

        private FG2Slot_WinlineControllerData winlineControllerData;
        
        /// <summary>
        /// Bonus scenes, looked up by index in GetBonus; each entry needs to be assigned, because
        /// Start subscribes to every element.
        /// </summary>
        public FG2Slot_BonusBase[] bonuses = new FG2Slot_BonusBase[3];
        FG2Slot_Grid basegameGrid = null;

        /// <summary>
        /// Everything listed here is switched on and off together by SetMainGameRendering.
        /// </summary>
        [HeaderAttribute("Camera/Canvas")]
        [SerializeField]
        private List<Camera> mainGameCameras;
        [SerializeField] 
        private Canvas mainGameUICanvas;
        
        /// <summary>
        /// These casts give null when the assigned object is not of the named type.
        /// </summary>
        ELNEVIA_ButtonBar DEButtonBar => buttonBar as ELNEVIA_ButtonBar;
        FG2Slot_GameLayout DELayout => layout as FG2Slot_GameLayout;
        FG2Slot_Grid   DEGrid   => grid as FG2Slot_Grid;
       

        protected override void Awake()
        {
            // Built before base.Awake so the wait exists before LoadScreenWait can yield it; it
            // finishes once the first active game data arrives.
            waitUntilGameServer = new WaitUntil(() => gameServerInitialized);
            base.Awake();
            // The main game starts visible; only the bonus transition points turn it off.
            SetMainGameRendering(true);
        }

        private Coroutine idleBreakerRoutine = null;
        protected override void Start()
        {
            base.Start();
            Cabinet.hardwareControl.OnContextsOrStateChanged += ContextsOrStateChanged;
            // The base grid is cached here and used by the reveal hooks, the idle breaker and the
            // win-line display.
            basegameGrid = GetGrid<FG2Slot_Grid>();
            basegameGrid.OnRevealSymbolsInStartedEvent           += RevealInStarted;
            basegameGrid.OnRevealFinishedEvent                   += RevealInEnded;
            basegameGrid.OnRevealSymbolsOutStartedEvent          += BasegameGrid_OnRevealSymbolsOutStartedEvent;
            // These two are coroutine hooks that the grid runs around its reveal-in, unlike the
            // events above, which are only notifications.
            basegameGrid.BeforeRevealInRoutine =  BaseGrid_BeforeRevealInStarted;
            basegameGrid.AfterRevealInRoutine = BaseGrid_AfterRevealInEnded;
            OnWagerChangeEvent += OnWagerChanged;
            // Puts the wager back to zero when a load screen starts fading.
            SceneLoader.OnLoadScreenFadeStartEvent += ResetWager;
            
            for (int i = 0; i < bonuses.Length; i++)
            {
                bonuses[i].OnBonusTransitionInPointReachEvent += OnBonusTransitionInPointReachEvent;
                bonuses[i].OnBonusTransitionOutPointReachEvent += OnBonusTransitionOutPointReachEvent;
            }
        }

        /// <summary>
        /// Unsubscribes itself after the first call, so the wager is reset only once.
        /// </summary>
        private void ResetWager()
        {
            ChangeWager(0);
            SceneLoader.OnLoadScreenFadeStartEvent -= ResetWager;
        }

        bool gameServerInitialized = false;
        WaitUntil waitUntilGameServer;
        /// <summary>
        /// The first update sets the flag that releases waitUntilGameServer and with it
        /// LoadScreenWait; later updates just reach the base.
        /// </summary>
        public override void OnActiveGameDataUpdated(Guid guid)
        {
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
        /// <summary>
        /// Runs until IdleBreakerChecker stops it. Every interval it plays an idle breaker, but
        /// only if no win-line loop is running and the game owns the idle context at that moment.
        /// </summary>
        private IEnumerator IdleBreakerLoop()
        {
            while (true)
            {
                yield return WaitForSecondsCustom.Get(idlebreakerInterval, true);
                if (!WinlineController.IsLoopingRunning)
                {
                    if (Cabinet.hardwareControl.ContextOwner == ControlContext.GAME_IDLE)
                    {
                        basegameGrid.PlayIdleBreaker();
                    }
                }
            }
        }

        /// <summary>
        /// Called on every cabinet context or state change. Leaving the idle context stops a
        /// running loop; otherwise a loop is started if none exists.
        /// </summary>
        void IdleBreakerChecker()
        {
            if (Cabinet.hardwareControl.ContextOwner != ControlContext.GAME_IDLE && idleBreakerRoutine != null)
            {
                StopCoroutine(idleBreakerRoutine);
                idleBreakerRoutine = null;
                return;
            }
            
            if (idleBreakerRoutine == null)
            {
                idleBreakerRoutine = StartCoroutine(IdleBreakerLoop());
            }
        }

        bool isGameModeChanging = false;

        private void OnBonusTransitionInPointReachEvent(FG2Slot_BonusBase bonus)
        {
            SetMainGameRendering(false);
        }

        private void OnBonusTransitionOutPointReachEvent(FG2Slot_BonusBase bonus)
        {
            SetMainGameRendering(true);
        }

        /// <summary>
        /// Toggles every main camera, the UI canvas and the canvas's world camera to one state.
        /// </summary>
        void SetMainGameRendering(bool enable)
        {
            foreach (var item in mainGameCameras)
            {
                item.enabled = enable;
            }
            mainGameUICanvas.enabled = enable;
            mainGameUICanvas.worldCamera.enabled = enable;
        }

        /// <summary>
        /// Only runs a collectable check when the data has one; the coroutine finishes at once.
        /// </summary>
        IEnumerator BaseGrid_BeforeRevealInStarted()
        {
            if((currentData as FG2Slot_GridData).hasCollectable)
                basegameGrid.slotsList.Where(slot => currentData.collectablesData.coordsList.Any(coord => coord == slot.GetCoords()) && slot.Symbol != SymbolType.COLLECT).ToList();
            yield break;
        }
    
        IEnumerator BaseGrid_AfterRevealInEnded()
        {
            yield break;
        }
    
        public SkeletonAnimation ReelsBG;
        public AnimationReferenceAsset BaseReelsBGAnimation;
        /// <summary>
        /// Win lines from the last spin are cleared as soon as the symbols start leaving.
        /// </summary>
        void BasegameGrid_OnRevealSymbolsOutStartedEvent()
        {
            WinlineController.EndWinlines();
        }

        void OnWagerChanged(int wager)
        {
            WinlineController.EndWinlines();
        }
        
        
        /// <summary>
        /// The base method is not called here; RevealInEndedRoutine calls it once its win display
        /// is done.
        /// </summary>
        public override void RevealInEnded()
        {
            StartCoroutine(RevealInEndedRoutine());
        }

        /// <summary>
        /// Win display and payout after the reels stop. A bonus is only checked when totalPrize is
        /// above zero, so a zero prize always goes straight to the base flow. The bonus branch
        /// starts the bonus instead of finishing the spin through the base, and the prize is not
        /// added here.
        /// </summary>
        private IEnumerator RevealInEndedRoutine()
        {
            // The win-line controller gets the paytable's match patterns and the bonus flag before
            // any lines are shown.
            winlineControllerData.lineMatchPattern = CurrentPaytable.MainLogic.lineMatchPatterns;
            winlineControllerData.bonusTriggering = currentData.IsBonus;
            if (currentData.totalPrize > 0)
            {
                
                if (!bypassBonus && currentData.IsBonus)
                {
                    if (currentData.winlinesData != null && currentData.winlinesData.Length != 0)
                        yield return WinlineController.ShowWinlines(basegameGrid.slotsList, currentData.winlinesData, winlineControllerData);
                    // A short pause after the lines so the last one stays visible before it is
                    // cleared and the bonus begins.
                    yield return WaitForSecondsCustom.Get(0.25f);
                    WinlineController.EndWinlines();
                    StartBonus();
                }
                else
                {
                    if (currentData.winlinesData != null && currentData.winlinesData.Length != 0)
                        yield return WinlineController.ShowWinlines(basegameGrid.slotsList, currentData.winlinesData, winlineControllerData);
                    // The prize is added after the win lines have finished, and before the spin is
                    // finished through the base.
                    AddToWinOutputs(currentData.totalPrize, true);
                    if (currentData.hasCollectable)
                    {
                        yield return WaitForSecondsCustom.Get(0.25f);
                        WinlineController.PauseWinlines();
                        WinlineController.ResumeWinlines();
                    }
                    base.RevealInEnded();   
                }
            }
            else
            {
                base.RevealInEnded();
            }
        }

        /// <summary>
        /// The cash total is only raised locally without cabinet integration or in LocalSamples
        /// mode. Otherwise the balance comes from the server, through balances[1] in
        /// OnServerTicketArrival.
        /// </summary>
        public override void AddToWinOutputs(int amount, bool isAdditive, int comingFrom = 1, bool skipBigwin = false)
        {
            // The prize event is raised before the win output changes.
            InvokeOnPrizeWinEvent();
            layout.UpdateWinOutput(amount, isAdditive, true, comingFrom, skipBigwin);
            if (!gameTerminal.cabinetIntegration || this.inputMode == InputMode.LocalSamples)
            {
                CashAmount += amount;
            }
        }

        public override void EndBonusReturn(bool addToWinOutputs = true)
        {
            // Each transition handler is removed and then added again, so it stays attached
            // exactly once however often this runs. Removing EndBonusReturn from OnBonusEndedEvent
            // keeps a later bonus end from calling it a second time.
            CurrentBonus.OnTransitionOutStartEvent -=
                new Action(InvokeOnBonusTransitionOutStartEvent);
            CurrentBonus.OnTransitionOutEndEvent -=
                new Action(InvokeOnBonusTransitionOutEndEvent);
            CurrentBonus.OnBonusEndedEvent -= EndBonusReturn;
            
            CurrentBonus.OnTransitionOutStartEvent +=
                new Action(InvokeOnBonusTransitionOutStartEvent);
            CurrentBonus.OnTransitionOutEndEvent +=
                new Action(InvokeOnBonusTransitionOutEndEvent);
            // The flag is cleared before EndBonusSequence runs.
            InBonusScene = false;
            EndBonusSequence(addToWinOutputs);
        }
        
        /// <summary>
        /// Server path: build the data from the ticket, play it on the grid, then take the cash
        /// balance from balances[1] and reset the win display before the play-start event.
        /// </summary>
        public override void OnServerTicketArrival(string rawTicket, int[] balances)
        {
            string ticket = rawTicket;
            var grid = GetGrid<FG2Slot_Grid>();
            gameTerminal.currentTicket = ticket;
            // Both expectation flags are fixed to true here, unlike GenerateGridData, which reads
            // them from TopSymbolsExpectation and UseScatterExpectation.
            FG2Slot_GridData gridData = new FG2Slot_GridData(ticket, new Vector2Int(1, 1), true, true, true,
                grid.ExpectationSymbols, grid.RemovedSymbolsForScatterExpectations,
                ServerData.GetCurrentPaytable());

            // Keeps the parsed index between 0 and BonusCount inclusive; for example, with
            // BonusCount 3 a parsed 7 becomes 3 and a parsed -1 becomes 0.
            gridData.bonusIndex = Mathf.Clamp(gridData.bonusIndex, 0, BonusCount);
            RefineGridData(gridData);
            grid.PlayWithData(gridData);
            AssignPrizeIndex(gridData);
            
            // Cash is always taken from the server balance here, not added up from prizes.
            CashAmount = balances[1];
            InvokeOnCashChangeEvent(CashAmount);
            layout.UpdateWinOutput(0, false);
            
            InvokeOnPlayStartEvent();
        }

        /// <summary>
        /// The index goes to the bonuses array directly, so it must be below bonuses.Length.
        /// </summary>
        protected override BonusBase GetBonus(int index)
        {
            return bonuses[index];
        }

        /// <summary>
        /// LocalSamples mode takes the next local ticket first. Without one, it picks a random
        /// sample ticket; other modes use ticketDummy. The data is only built here, not refined or
        /// played.
        /// </summary>
        protected override GRIDDATA BuildGridData<GRIDDATA> ()
		{
            string ticket = null;
            
            if (inputMode == InputMode.LocalSamples && TryGetComponent<LocalTicketController>(out var localTicketController))
            {
                ticket = localTicketController.GetNextTicket();
                GameTerminal.Instance.currentTicket = ticket;
            }

            if (ticket == null)
            {
                TextAsset ticketValue;
                if (inputMode == InputMode.LocalSamples)
                {
                    Debug.Log ("Returned no ticket string, using fallback: [Random Ticket]");
                    // Random.Range with int bounds leaves out the upper bound, so the index runs
                    // from 0 to ticketSamples.Length - 1.
                    ticketValue = ticketSamples[Random.Range (0, ticketSamples.Length)];
                }
                else
                {
                    ticketValue = ticketDummy;
                }

                ticket = ticketValue.text;

                GameTerminal.Instance.currentTicket = ticket;
            }

            // Same settings as the server path, so local and server tickets parse the same way.
            FG2Slot_GridData gridData = new FG2Slot_GridData(ticket, new Vector2Int(1, 1), true, true, true,
                grid.ExpectationSymbols, grid.RemovedSymbolsForScatterExpectations,
                ServerData.GetCurrentPaytable());
            gridData.bonusIndex = Mathf.Clamp(gridData.bonusIndex, 0, BonusCount);
            return gridData as GRIDDATA; 
		}

        /// <summary>
        /// Builds, refines and plays data from a given ticket. It differs from
        /// OnServerTicketArrival by using the configured expectation flags, no removed scatter
        /// symbols and no balance update.
        /// </summary>
        protected override void GenerateGridData(string ticket)
        {
            Debug.LogError(ticket);
            FG2Slot_GridData gridData = new FG2Slot_GridData(ticket, new Vector2Int(1, 1),TopSymbolsExpectation, UseScatterExpectation, true, 
                grid.ExpectationSymbols, null, ServerData.GetCurrentPaytable());
            gridData.bonusIndex = Mathf.Clamp(gridData.bonusIndex, 0, BonusCount);
            RefineGridData(gridData);
            grid.PlayWithData(gridData);
            AssignPrizeIndex(gridData);
        }

        public bool IsGoldMode { get; private set; }
        

        /// <summary>
        /// Sorts a prize into three levels by its ratio to the current wager. With a wager of 10: a
        /// prize of 40 gives 0, 90 gives 1 and 91 gives 2.
        /// </summary>
        public int GetCommemorationLevel(int prize)
        {
            int wager = CurrentWager;
            if (prize <= wager * 4) 
                return 0;
            else if (prize > wager * 4 && prize <= wager * 9)
                return 1;
            else 
                return 2;
        }

        /// <summary>
        /// The load screen waits until the first active game data has arrived.
        /// </summary>
        public override IEnumerator LoadScreenWait()
        {
            yield return waitUntilGameServer;
        }

        public override void OnHardwareControl(ControlEvent controlEvent)
        {
            switch (controlEvent.type)
            {
                // Buttons are live only when the bar is not blocked and the game owns the idle
                // context; the toggle also needs play or select to be active and the network to be
                // online.
                case ControlEventType.STATE_UPDATE:
                    bool btnCtx = gameTerminal.hardwareControl.ContextOwner == ControlContext.GAME_IDLE;
                    bool buttonBarEnabled = !controlEvent.state.buttonBarBlocked && btnCtx;
                    bool isGameState = controlEvent.state.playActive || controlEvent.state.selectActive;
                        if (isGameModeChanging == false)
                        {
                            buttonBar.SetButtonsEnabled(buttonBarEnabled);
                            if (Cabinet.network.networkManager.currentStatus == com.telbeno.common.network.NetworkManager.NetworkStatus.ONLINE)
							{
								ButtonBar.ToggleButtons(buttonBarEnabled && isGameState);
							}
                        }
                    // Autoplay below only runs in the idle context.
                    if (!btnCtx)
                        break;
                    if (GameTerminal.Instance.isHacksEnabled)
                    {
                        
                        if (AutoplayTerminal.Instance != null &&
                            AutoplayTerminal.Instance.Active)
                        {
                            // While autoplay is active, it stops for a jackpot lock or a disabled
                            // cabinet, tops up cash when the wager is above the balance and
                            // otherwise presses play.
                            if (Cabinet.model.jackpotLocked)
                            {
                                return;
                            }
                            // Autoplay only acts while the cabinet is enabled.
                            if (!gameTerminal.hardwareControl.containsAny(new[] {ControlContext.CABINET_ENABLED}))
                            {
                                return;
                            }

                            if (GetCurrWagerAmount() > CashAmount)
                            {
                                // A pending cash request stops a second one from being sent.
                                if (GameTerminal.Instance.autoplayCashRequested)
                                {
                                    return;
                                }
                                // With cabinet integration the cash is asked from the terminal;
                                // otherwise it is set directly on the local player.
                                if (GameTerminal.Instance.cabinetIntegration)
                                {
                                    GameTerminal.Instance.addAutoplayCash(5000);
                                }
                                else
                                {
                                    PulltabsPlayer.Instance.SetCashAmount(5000);
                                }
                            }
                            else if (AutoplayTerminal.Instance != null && buttonBarEnabled &&
                                     isGameState) 
                            {
                                // The play click is handed to the autoplay terminal, which decides
                                // when to run it.
                                AutoplayTerminal.Instance.ExecuteAutoplayCallback(() =>
                                {
                                    logger.PLAYER_DEBUG(GameLogCategory.AUTOPLAY, "Playing local game");
                                    ButtonBar.ExecutePlaySimulateClick();
                                });
                            }
                        }
                    }
                    break; 
                case ControlEventType.BUTTON_DOWN:
                    // While autoplay is active, physical button presses are ignored.
                    if(GameTerminal.Instance.isHacksEnabled)
					{
						if (AutoplayTerminal.Instance != null && AutoplayTerminal.Instance.Active)
						{
							break;
						}
					}
                    
                    if (gameTerminal.hardwareControl.ContextOwner != ControlContext.GAME_IDLE)
                        break;
                    // Cash-out and play are each checked on their own, and both only in the idle
                    // context.
                    if (controlEvent.action == ButtonAction.CASHOUT)
                        gameTerminal.screenController.cashOutScreen.Activate();
                    if(controlEvent.action == ButtonAction.PLAY ||
                       controlEvent.action == ButtonAction.SELECT)
                        ButtonBar.ExecutePlaySimulateClick();
                    break;
                case ControlEventType.BUTTON_UP:
                    // Doesn't matter for now.
                    break;
                case ControlEventType.KEY_ON:
                    
					// Key events are ignored while autoplay is active and outside the idle
					// context.
					if (GameTerminal.Instance.isHacksEnabled)
					{
						if (AutoplayTerminal.Instance != null && AutoplayTerminal.Instance.Active)
						{
							break;
						}
					}
                    if (gameTerminal.hardwareControl.ContextOwner != ControlContext.GAME_IDLE)
                        break;
                    
					if (controlEvent.action == ButtonAction.OPERATOR)
					{
                        // With hacks enabled, the operator menu opens only when an autoplay
                        // terminal exists and is not active; otherwise the key always opens it.
                        if (GameTerminal.Instance.isHacksEnabled)
						{
							if (AutoplayTerminal.Instance != null)
							{
								if (!AutoplayTerminal.Instance.Active)
								{
									logger.PLAYER_INFO (GameLogCategory.OPERATOR_SCREEN, "AutoplayTerminal is not active, trigger operator menu");
									CabinetHelpers.goToOperatorMenu ();
								}
							}
						}
						else
						{
							CabinetHelpers.goToOperatorMenu ();
						}
					}

                    break;
            }
        }

        protected override void OnDestroy()
        {
            // Removes the cabinet subscription made in Start before the base cleanup, so context
            // changes no longer reach this controller.
            Cabinet.hardwareControl.OnContextsOrStateChanged -= ContextsOrStateChanged;
            base.OnDestroy();
        }

        /// <summary>
        /// A failed ticket changes nothing in this controller.
        /// </summary>
        public override void OnServerTicketFailed()
        {
        }
    }
}
