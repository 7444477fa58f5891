/*
 * Runs the main reveal for the grid: on entering Reveal it builds expectation groups from the
 * ticket, hides every slot on a staggered timer and spins blur reels, then, once the ticket has
 * arrived, shows the outcome symbols slot by slot and picks the next grid state. Timing runs
 * through a TimedEvents queue drained in Update, where currentRevealState decides whether it is
 * waiting to leave Hide or waiting for Show to finish. In server mode OnTicketArrival must be
 * called from outside to end the hide phase; otherwise StartHideState calls it at once. Each
 * expectation column delays all slots in later columns and fades the grid before anticipation
 * plays.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Games.WFD2._Scripts;
using UnityEngine;
using SlotsGame.SharedResources;

namespace _Core._Scripts
{
    public abstract partial class WFD_BaseModularGridReveal : MonoBehaviour
    {
        [SerializeField] protected WFD_ModularGrid modularGrid;
        [SerializeField] protected AbstractFadeController fadeController;
        [SerializeField] protected WFD_CollectablesManager collectManager;

        [Header("Blur Reel Settings")]
        [SerializeField] private WFD_MainGameBlurReel[] wFD_MainGameBlurReels;
        [SerializeField] private float startDelay;
        [SerializeField] private float spinSpeed;
        [SerializeField] private float normalDelay;
        /// <summary>
        /// Wait before stopping a reel listed in anticipatedReelIndices; reels after it use
        /// anticipationDelayForOthers instead of normalDelay.
        /// </summary>
        [SerializeField] private float anticipationDelayForFirst;
        [SerializeField] private float anticipationDelayForOthers;
        [SerializeField] private bool isBaseGame;
        
        [Header("Reveal In")]
        [SerializeField] protected float generalShowDelay;
        [SerializeField] protected float rowShowDelay;
        [SerializeField] protected float columnShowDelay;
        [SerializeField] protected float symbolShowDelay;
        [SerializeField] protected float showAnimationTime;
        /// <summary>
        /// GetDelayAfterShowEventFinished picks one of these three after the last show event has
        /// run.
        /// </summary>
        [SerializeField] protected float showEventFinishedWithoutPrizeDelay = 0.25f;
        [SerializeField] protected float showEventFinishedWithWinLineDelay = 0.5f;
        [SerializeField] protected float showEventFinishedWithCollectableDelay = 0.5f;

        [Header("Reveal Out")]
        [SerializeField] protected float generalHideDelay;
        [SerializeField] protected float rowHideDelay;
        [SerializeField] protected float columnHideDelay;
        [SerializeField] protected float symbolHideDelay;
        [SerializeField] protected float hideAnimationTime;
        [SerializeField] protected float delayAfterHide;
        
        [Header("Expectations")]
        [SerializeField] protected int minimumSymbolsForExpectation = 3;
        /// <summary>
        /// Each expectation column left of a slot adds showAnimationTime + expectationDelay +
        /// expectationAnimationTime to that slot's show time.
        /// </summary>
        [SerializeField] protected float expectationAnimationTime = 1.5f;
        [SerializeField] protected float expectationDelay = 0.5f;
        [SerializeField] protected float delayAfterShowExpectation = 1f;

        private static readonly SymbolType[] JACKPOT_VALUES = new SymbolType[]
        {
            SymbolType.apsymbol1,
            SymbolType.apsymbol2,
            SymbolType.apsymbol3,
            SymbolType.apsymbol4
        };

        /// <summary>
        /// Kept so a later ticket arrival can stop a stop-routine that is still running before
        /// starting a new one.
        /// </summary>
        private Coroutine reelStopCoroutine;
        private float reelDelay;
        /// <summary>
        /// When false, StartHideState treats the ticket as already arrived.
        /// </summary>
        private bool isServer;
        /// <summary>
        /// Blocks a second StartHideState while a reveal runs; cleared at the end of Show, on
        /// ticket failure, or on arrival without blur reels.
        /// </summary>
        private bool isSpinning;
        /// <summary>
        /// Set once an anticipated reel is reached in StopReelsRoutine and cleared only in
        /// EndRevealShowState.
        /// </summary>
        private bool hasAnticipation;
        /// <summary>
        /// Reel indices, each one column after an expectation column.
        /// </summary>
        private List<int> anticipatedReelIndices = new List<int>(); 

        protected TimedEvents _timedEvents = new TimedEvents();
        /// <summary>
        /// Distinct expectation columns, sorted ascending at the end of SetupExpectation.
        /// </summary>
        protected List<int> columnsExpectationIndex = new List<int>(4);
        protected List<RevealExpectationData> revealExpectationDataList = new List<RevealExpectationData>();
        /// <summary>
        /// Set when the ticket arrives and consumed once by Update to schedule the show phase.
        /// </summary>
        protected bool canShowOutcomeSymbols;
        protected ExpectationData[] currentExpectationData;
        protected RevealEventKind currentRevealState;
        
        protected struct RevealExpectationData
        {
            /// <summary>
            /// Index into currentExpectationData, used later to read that entry's rawSlotIndexes.
            /// </summary>
            public int ExpectationIndex;
            /// <summary>
            /// Flat slot indices holding the expectation symbol: the leading matches plus matches 5
            /// and 10 slots further on.
            /// </summary>
            public List<int> TargetSlotIndex;
            /// <summary>
            /// The last entry added to TargetSlotIndex; its column is the expectation column.
            /// </summary>
            public int LastSlotIndexBeforeItStarts;
        }
        
        /// <summary>
        /// No null check here, unlike Start, so fadeController and modularGrid must be assigned
        /// before Awake runs.
        /// </summary>
        private void Awake()
        {
            // Caching the components for make a faster access later
            fadeController.CacheComponents(modularGrid.Slots, false);
        }

        protected virtual void Start()
        {
            if (modularGrid)
                modularGrid.EvtStateChanged += OnGridStateChanged;

            // A static event, so it is removed in OnDestroy to keep it from calling into a
            // destroyed component.
            Games.WFD2._Scripts.WFD_GameController.OnServerTicketFail += OnTicketFailed;
        }

        protected void OnDestroy()
        {
            if (modularGrid)
                modularGrid.EvtStateChanged -= OnGridStateChanged;

            Games.WFD2._Scripts.WFD_GameController.OnServerTicketFail -= OnTicketFailed;
        }

        protected virtual void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            if (currentState != GridState.Reveal) return;

            currentRevealState = RevealEventKind.None;
            currentExpectationData = modularGrid.currentData?.expectationsData;
            // Runs before StartHideState because that may call OnTicketArrival at once, and the
            // reel stop routine reads anticipatedReelIndices.
            SetupExpectation();

            StartHideState();
        }

        protected virtual void MoveToNextState()
        {
            Singleton<AbstractGameController>.Instance.TakeGameRecall("Reveal Ended", 0);
            
            if (collectManager.HasCollectables(modularGrid.currentData.symbols))
            {
                modularGrid.CurrentState = GridState.Collect;
            }
            else if (modularGrid.currentData.IsBonus || modularGrid.currentData.winlinesData == null)
            {
                // Restores slots faded for expectations before the grid goes idle.
                UnFadeAllSlots();
                modularGrid.CurrentState = GridState.None;
                modularGrid.EndCurrentTicket();
            }
            else
            {
                modularGrid.CurrentState = GridState.WinLine;
            }
        }
        
        public void SetServerStatus(bool value)
        {
            this.isServer = value;
        }

        protected virtual void SetExpectationData()
        {
        }

        /// <summary>
        /// With state None nothing is processed, so hide events queued without blur reels wait
        /// until OnTicketArrival switches to Hide.
        /// </summary>
        public void Update()
        {
            switch (currentRevealState)
            {
                case RevealEventKind.Hide:
                    // Show is scheduled only once all hide events have run and the ticket has
                    // arrived; clearing the flag keeps it from being scheduled twice.
                    if (!_timedEvents.IsEmpty || !canShowOutcomeSymbols) break;

                    // Example: hideAnimationTime 0.5 and delayAfterHide 0.2 start the show phase
                    // 0.7 s after both conditions hold.
                    _timedEvents.AddTimedEvent("HideStateFinished",
                        hideAnimationTime + delayAfterHide, StartShowState);
                    canShowOutcomeSymbols = false;
                    break;

                case RevealEventKind.Show:
                    // Returns without processing, so the end event queued here starts running from
                    // the next frame.
                    if (!_timedEvents.IsEmpty) break;

                    float delay = GetDelayAfterShowEventFinished();
                    _timedEvents.AddTimedEvent("EndRevealShowState", delay, EndRevealShowState);
                    return;

                default:
                    return;
            }
            _timedEvents.ProcessEvents();
        }

        protected virtual float GetDelayAfterShowEventFinished()
        {
            // Checked in priority order: expectations, then win lines, then collectables, then the
            // no-prize default.
            if (columnsExpectationIndex.Count > 0)
                return delayAfterShowExpectation;
            
            if (modularGrid.currentData.winlinesData != null)
                return showEventFinishedWithWinLineDelay;
            
            if (modularGrid.currentData.collectablesData != null)
                return showEventFinishedWithCollectableDelay;
            
            return showEventFinishedWithoutPrizeDelay;
        }

        protected virtual void EndRevealShowState()
        {
            isSpinning = false;
            hasAnticipation = false;
            // Both reveal events are raised before the state change, while currentData still
            // describes this ticket.
            modularGrid.InvokeRevealSymbolsInEndedEvent();
            modularGrid.InvokeRevealFinishedEvent();
            currentRevealState = RevealEventKind.None;
            MoveToNextState();
        }

        protected virtual void StartShowState()
        {
            modularGrid.InvokeRevealSymbolsOutEndedEvent();

            currentRevealState = RevealEventKind.Show;
            // Expectation events are queued before the slots' show events; the symbols are set at
            // once, but each slot appears only when its timed event fires.
            ProcessExpectations();

            for (var i = 0; i < modularGrid.Slots.Count; i++)
            {
                var currentSlot = modularGrid.Slots[i];

                // In this branch the slot keeps a current apsymbol0, apsymbol1 or apsymbol2 by
                // setting it again; any other current symbol takes the ticket's symbol.
                if (IsSymbolJackpot(i) && modularGrid.currentData.symbols.Contains(SymbolType.apsymbol)) // old serverimplementation
                {
                    if (currentSlot.Symbol == SymbolType.apsymbol0)
                    {
                        currentSlot.SetSymbol(SymbolType.apsymbol0);
                    }
                    else if (currentSlot.Symbol == SymbolType.apsymbol1)
                    {
                        currentSlot.SetSymbol(SymbolType.apsymbol1);
                    }
                    else if (currentSlot.Symbol == SymbolType.apsymbol2)
                    {
                        currentSlot.SetSymbol(SymbolType.apsymbol2);
                    }
                    else
                    {
                        currentSlot.SetSymbol(modularGrid.currentData.symbols[i]);
                    }
                }
                else
                {
                    currentSlot.SetSymbol(modularGrid.currentData.symbols[i]);
                }

                // Values are set before the appear event is queued, so they are in place when the
                // slot shows.
                SetSlotValue(currentSlot, i);
                AddShowEvent(currentSlot, i);
            }

            modularGrid.InvokeRevealSymbolsInStartedEvent();
        }

        private bool IsSymbolJackpot(int index)
        {
            // Looks at the ticket's symbol at this index, not at the slot's current symbol.
            return modularGrid.currentData.symbols[index] == SymbolType.apsymbol1 ||
                   modularGrid.currentData.symbols[index] == SymbolType.apsymbol2 ||
                   modularGrid.currentData.symbols[index] == SymbolType.apsymbol3 ||
                   modularGrid.currentData.symbols[index] == SymbolType.apsymbol4;
        }

        protected virtual void StartHideState()
        {
            if (isSpinning) return;

            isSpinning = true;

            int mainReelIndex = 0;

            for (var i = 0; i < modularGrid.Slots.Count; i++)
            {
                var currentSlot = modularGrid.Slots[i];
                // Each slot symbol's first child must carry an Animator; it is turned back on for
                // every hide.
                currentSlot.SlotSymbol.transform.GetChild(0).GetComponent<Animator>().enabled = true;
                AddHideEvents(currentSlot, i);
                if(i >= 10 && wFD_MainGameBlurReels.Length > 0){
                    wFD_MainGameBlurReels[mainReelIndex].SetLoopStatus(true);
                    wFD_MainGameBlurReels[mainReelIndex].StartSpining(spinSpeed, startDelay);
                    mainReelIndex++;
                }
            }

            modularGrid.InvokeRevealSymbolsOutStartedEvent();

            if(wFD_MainGameBlurReels.Length > 0){
                currentRevealState = RevealEventKind.Hide;
                // Without blur reels the state is not set here and stays None until
                // OnTicketArrival.
                canShowOutcomeSymbols = false; // Should wait the ticket arrival or fail
            }

            if (!this.isServer)
            {
                OnTicketArrival();
            }
        }

        private void OnTicketFailed()
        {
            // Stops the reel loops, but hide events already queued stay in the queue; with state
            // None, Update stops processing them.
            foreach (WFD_MainGameBlurReel reel in wFD_MainGameBlurReels)
            {
                reel.SetLoopStatus(false);
            }

            // Clearing the flag lets the next Reveal start a new hide phase.
            isSpinning = false;
            
            modularGrid.CurrentState = GridState.None;
            currentRevealState = RevealEventKind.None;
        }

        public void OnTicketArrival()
        {
            // Keeps two stop routines from stopping the same reels at once.
            if (reelStopCoroutine != null)
                StopCoroutine(reelStopCoroutine);

            // Hook runs before the flags change, so subclasses can update expectation data first.
            SetExpectationData();
            currentRevealState = RevealEventKind.Hide;
            canShowOutcomeSymbols = true;

            if(wFD_MainGameBlurReels.Length > 0)
                reelStopCoroutine = StartCoroutine(StopReelsRoutine());
            else
                isSpinning = false;
        }

        /// <summary>
        /// Delays add up, one reel at a time; example with normalDelay 0.3,
        /// anticipationDelayForFirst 2, anticipationDelayForOthers 1 and anticipated reel 2: reels
        /// 0 and 1 wait 0.3 s each, reel 2 waits 2 s, reels 3 and 4 wait 1 s each.
        /// </summary>
        private IEnumerator StopReelsRoutine()
        {
            for (int index = 0; index < wFD_MainGameBlurReels.Length; index++)
            {
                if (anticipatedReelIndices.Contains(index))
                {
                    reelDelay = anticipationDelayForFirst;
                    hasAnticipation = true;
                }
                else
                {
                    reelDelay = hasAnticipation ? anticipationDelayForOthers : normalDelay;
                }

                yield return new WaitForSeconds(reelDelay);
                wFD_MainGameBlurReels[index].SetLoopStatus(false);
            }
        }

        protected virtual void SetupExpectation()
        {
            // Orders ascending, used for columnsExpectationIndex.
            int Comparison(int first, int second) => first > second ? 1 : -1;
            
            columnsExpectationIndex.Clear();
            revealExpectationDataList.Clear();
            anticipatedReelIndices.Clear();

            // With no data or no expectation symbols, all three lists stay empty, so no
            // expectation timing is added.
            if (currentExpectationData == null || modularGrid.ExpectationSymbols.Count == 0) return;

            for (int expectationIndex = 0; expectationIndex < currentExpectationData.Length; expectationIndex++)
            {
                var expectation = currentExpectationData[expectationIndex];

                bool isExpectationInvalid = false;

                for (int i = 0; i < minimumSymbolsForExpectation; i++)
                {
                    // Checking the symbol values of the first expected valid symbol len (minimum expectations symbol minus 1)
                    // If it's incorrect it's not valid for expectation
                    isExpectationInvalid |= modularGrid.currentData.symbols[expectation.slotIndexes[i]] != expectation.symbol;
                }

                if (!isExpectationInvalid)
                {
                    RevealExpectationData firstValidExpect = new RevealExpectationData();
                    firstValidExpect.TargetSlotIndex = new List<int>();
                    firstValidExpect.ExpectationIndex = expectationIndex;

                    // Add the first initial valid slots
                    for (int i = 0; i < minimumSymbolsForExpectation; i++)
                    {
                        firstValidExpect.TargetSlotIndex.Add(expectation.slotIndexes[i]);
                    }

                    // The loop re-reads Count, so slots appended here are scanned too; example:
                    // targets 0, 1, 2 with matches at 6 and 11 add both from slot 1, and slot 6
                    // adds nothing new.
                    for (int targetSlotIndex = 0; targetSlotIndex < firstValidExpect.TargetSlotIndex.Count; targetSlotIndex++)
                    {
                        // Check the below slots
                        int across = firstValidExpect.TargetSlotIndex[targetSlotIndex] + 5;

                        if (across <= 14 && modularGrid.currentData.symbols[across] == expectation.symbol)
                        {
                            if(!firstValidExpect.TargetSlotIndex.Contains(across))
                                firstValidExpect.TargetSlotIndex.Add(across);
                        }
                        
                        // Check the below slot below
                        across += 5;

                        if (across <= 14 && modularGrid.currentData.symbols[across] == expectation.symbol)
                        {
                            if(!firstValidExpect.TargetSlotIndex.Contains(across))
                                firstValidExpect.TargetSlotIndex.Add(across);
                        }
                    }
                    
                    // The first 3 slot values before the reels needs to be stopped
                    var lastValidTargetSlot = firstValidExpect.TargetSlotIndex[firstValidExpect.TargetSlotIndex.Count - 1];
                    firstValidExpect.LastSlotIndexBeforeItStarts = lastValidTargetSlot;
                    
                    // Continuing the example with Bounds.x 5, the last added slot 11 gives column
                    // 1.
                    int column = firstValidExpect.LastSlotIndexBeforeItStarts % modularGrid.Bounds.x;

                    if (!columnsExpectationIndex.Contains(column))
                    {
                        columnsExpectationIndex.Add(column);
                    }
                    
                    revealExpectationDataList.Add(firstValidExpect);
                }
            }

            // If we were sorting them by columnsExpectationIndex insert order, we would have problem with FadeAllSlots since that
            // will be called before the anticipations starting animation if the anticipations start on the second or first column
            columnsExpectationIndex.Sort(Comparison);

            for (int i = 0; i < columnsExpectationIndex.Count; i++)
            {
                // The reel after the expectation column gets the long stop delay; column 2 marks
                // reel 3.
                int originalAnticipatedReel = columnsExpectationIndex[i] + 1;
                anticipatedReelIndices.Add(originalAnticipatedReel);
            }
        }

        protected virtual void ProcessExpectations()
        {
            // Same guard as SetupExpectation, so nothing is queued when no groups were built.
            if (currentExpectationData == null || modularGrid.ExpectationSymbols.Count == 0) return;
            GameLayout.InstanceAs<GameLayout>().cabinetLightController.PlaySequence("Expectation", "BaseGame_Idle", 3f);            

            // Fading all slots before triggering the anticipation symbols
            if (columnsExpectationIndex.Count > 0)
            {
                // Set fade event for the expectation symbols
                float delay = GetShowEventTime(columnsExpectationIndex[0], columnShowDelay, rowShowDelay,
                    symbolShowDelay, generalShowDelay);

                // The grid fades just after that slot's show animation ends, before any
                // anticipation plays.
                _timedEvents.AddTimedEvent("FadeSlotsBefore-Expectation", delay + showAnimationTime, FadeAllSlots);
            }
            
            for (int expectationIndex = 0; expectationIndex < revealExpectationDataList.Count; expectationIndex++)
            {
                var revealExpectationData = revealExpectationDataList[expectationIndex];

                // Each group's expectation is anchored on its last target slot.
                var slotForExpect = modularGrid.Slots[revealExpectationData.LastSlotIndexBeforeItStarts];
                int columnIndexForThisExpectData = revealExpectationData.LastSlotIndexBeforeItStarts % modularGrid.Bounds.x;

                // Play all target slot
                for (int targetIndex = 0; targetIndex < revealExpectationData.TargetSlotIndex.Count; targetIndex++)
                {
                    var targetForExpect = modularGrid.Slots[revealExpectationData.TargetSlotIndex[targetIndex]];
                    PlayExpectationForSlot("ExpectTargetSlot", slotForExpect, targetForExpect, true);
                }

                // For the columns before the currentExpectData
                for (int otherIndex = 0; otherIndex < revealExpectationDataList.Count; otherIndex++)
                {
                    if(otherIndex == expectationIndex) continue;

                    var otherExpectData = revealExpectationDataList[otherIndex];
                    int otherTargetColumnIndex = otherExpectData.LastSlotIndexBeforeItStarts % modularGrid.Bounds.x;
                    
                    // If the other target column is smaller we can play all of the expecting symbols on this reel
                    if (columnIndexForThisExpectData >= otherTargetColumnIndex)
                    {
                        for (int targetIndex = 0; targetIndex < otherExpectData.TargetSlotIndex.Count; targetIndex++)
                        {
                            var targetForExpect = modularGrid.Slots[otherExpectData.TargetSlotIndex[targetIndex]];
                            PlayExpectationForSlot($"Retake-Expect-columnId-{columnIndexForThisExpectData}", slotForExpect, targetForExpect, false);
                        }
                    }
                }
                
                // For the symbol after have expectations events, we need to unfade them
                var currentData = currentExpectationData[revealExpectationData.ExpectationIndex];
                for (int i = 0; i < currentData.rawSlotIndexes.Length; i++)
                {
                    var slotIndex = currentData.rawSlotIndexes[i];
                    
                    // Slots in the raw expectation list that did not match are unfaded when they
                    // appear, after the grid-wide fade.
                    if(!revealExpectationData.TargetSlotIndex.Contains(slotIndex))
                        UnFadeExpectationSlot(slotIndex);
                }
            }
        }
        
        private void UnFadeExpectationSlot(int slotIndex)
        {
            var currentExpectSlot = modularGrid.Slots[slotIndex];
            
            // Currently this function is similar to the fade time, but it uses always the first slot, so it's fine to use them interchangeably
            float delay = GetShowEventTime(slotIndex, columnShowDelay, rowShowDelay, symbolShowDelay, generalShowDelay);

            // Uses the slot's full show time, expectation delay included.
            _timedEvents.AddTimedEvent("UnFade-ExpectationSlot", delay, () =>
            {
                UnFadeTargetSlot(currentExpectSlot);
            });
        }
        
        protected virtual void FadeAllSlots()
        {
            for (var i = 0; i < modularGrid.Slots.Count; i++)
            {
                FadeTargetSlot(modularGrid.Slots[i]);
            }
        }

        protected virtual void FadeTargetSlot(AbstractGridSlot slot)
        {
            fadeController.FadeTargetObject(slot.transform);
        }
        
        protected virtual void UnFadeAllSlots()
        {
            for (var i = 0; i < modularGrid.Slots.Count; i++)
            {
                UnFadeTargetSlot(modularGrid.Slots[i]);
            }
        }

        protected virtual void UnFadeTargetSlot(AbstractGridSlot slot)
        {
            fadeController.UnFadeTargetObject(slot.transform);
        }

        protected virtual void AddShowEvent(AbstractGridSlot slot, int index)
        {
            float delay = GetShowEventTime(index, columnShowDelay, rowShowDelay, symbolShowDelay, generalShowDelay);
            // Events are keyed by the slot name, the same key AddHideEvents uses.
            _timedEvents.AddTimedEvent(slot.name, delay, () =>
            {
                slot.Appear();
            });
        }

        /// <summary>
        /// Counts expectation columns strictly left of the index's column; example: columns {1, 3}
        /// give 2 for column 4, 1 for column 3 and 0 for column 1.
        /// </summary>
        protected virtual int GetExpectationColumnsCountForThisColumn(int index)
        {
            int expectationCounter = 0;

            // A negative index adds no expectation time.
            if (index < 0) return 0;

            int columnIndex = index % modularGrid.Bounds.x;

            for (int i = 0; i < columnsExpectationIndex.Count; i++)
            {
                int column = columnsExpectationIndex[i];
                
                if(columnIndex > column)
                    expectationCounter++;
            }

            return expectationCounter;
        }

        protected virtual void AddHideEvents(AbstractGridSlot slot, int index)
        {
            float delay = GetHideEventTime(index, columnHideDelay, rowHideDelay, symbolHideDelay, generalHideDelay);
            _timedEvents.AddTimedEvent(slot.name, delay, slot.Hide);
        }

        protected virtual void SetSlotValue(AbstractGridSlot slot, int slotIndex)
        {
        }
        
        /// <summary>
        /// Example with Bounds.x 5 and index 7 (column 2, row 1 by integer division): delays 0.1,
        /// 0.2, 0.3, 0.01 and expectation column {1} costing 2.5 give 0.1 + 0.4 + 0.3 + 0.07 + 2.5
        /// = 3.37.
        /// </summary>
        protected float GetShowEventTime(int index, float columnDelay, float rowDelay, float symbolDelay, float baseShowDelay, bool addExpectationTime = true)
        {
            float column = index % modularGrid.Bounds.x;
            float row = index / modularGrid.Bounds.x;
            float expectationTime = 0f;

            if (addExpectationTime)
                expectationTime = GetAccumulatedExpectationTime((int)column);

            return baseShowDelay + column * columnDelay + row * rowDelay + index * symbolDelay + expectationTime;
        }

        protected float GetAccumulatedExpectationTime(int columnIndex)
        {
            // For each expectation in the game, this symbol will be shown after the show animation time +
            // the time it takes to play all the anticipation animation
            float delay = showAnimationTime + expectationDelay + expectationAnimationTime;
            // GetShowEventTime passes a column here, which the modulo leaves unchanged.
            int columnCount = GetExpectationColumnsCountForThisColumn(columnIndex);
            
            return delay * columnCount;
        }

        /// <summary>
        /// The same staggering as show time without the expectation term; callers pass
        /// generalHideDelay as the base.
        /// </summary>
        protected float GetHideEventTime(int index, float columnDelay, float rowDelay, float symbolDelay,
            float baseShowDelay)
        {
            float column = index % modularGrid.Bounds.x;
            float row = index / modularGrid.Bounds.x;

            return baseShowDelay + column * columnDelay + row * rowDelay + index * symbolDelay;
        }
    }
}
