/*
 * Runs the reveal animation of a modular grid once the grid enters the Reveal state. Every slot is
 * hidden on a staggered timer, switched to the round's symbol, then shown again on a second
 * staggered timer, after which the grid moves on to Collect, WinLine or None. All timing goes
 * through a TimedEvents queue that Update drains, and currentRevealState decides when Update
 * queues the next phase: Hide, then Show, then the end. When the round data holds expectations
 * whose first symbols match, later columns are pushed back, the grid is faded and the matching
 * slots replay their Expect animation before the remaining columns appear. A server ticket failure
 * instead restores the starting symbols and re-enables the main button bar after a delay.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using _Core._Scripts;
using Games.RTR2._Scripts;
using Games.RTR2._Scripts.Grid;
using UnityEngine;
using SlotsGame.SharedResources;

namespace Grid.OldModularGrid
{
    public class BaseModularGridReveal : MonoBehaviour
    {
        [SerializeField] protected ModularGrid modularGrid;
        [SerializeField] protected AbstractFadeController fadeController;
        /// <summary>
        /// Show timing: a slot's appear time is generalShowDelay plus its column, row and linear
        /// index, each multiplied by its own delay, plus any expectation offset; see
        /// GetShowEventTime.
        /// </summary>
        [Header("Reveal In")]
        [SerializeField] protected float generalShowDelay;
        [SerializeField] protected float rowShowDelay;
        [SerializeField] protected float columnShowDelay;
        [SerializeField] protected float symbolShowDelay;
        [SerializeField] protected float showAnimationTime;
        /// <summary>
        /// Only one of these three waits is used after the show events have all fired, chosen in
        /// GetDelayAfterShowEventFinished, and delayAfterShowExpectation takes precedence over all
        /// of them.
        /// </summary>
        [SerializeField] protected float showEventFinishedWithoutPrizeDelay = 0.25f;
        [SerializeField] protected float showEventFinishedWithWinLineDelay = 0.5f;
        [SerializeField] protected float showEventFinishedWithCollectableDelay = 0.5f;
        
        /// <summary>
        /// Hide timing uses the same formula as show but without expectation offsets; the show
        /// phase is queued hideAnimationTime + delayAfterHide after the last hide event fires.
        /// </summary>
        [Header("Reveal Out")]
        [SerializeField] protected float generalHideDelay;
        [SerializeField] protected float rowHideDelay;
        [SerializeField] protected float columnHideDelay;
        [SerializeField] protected float symbolHideDelay;
        [SerializeField] protected float hideAnimationTime;
        [SerializeField] protected float delayAfterHide;
        
        /// <summary>
        /// An expectation entry counts only when its first minimumSymbolsForExpectation slots all
        /// hold its symbol; each counted expectation to the left of a column delays that column by
        /// showAnimationTime + expectationAnimationTime.
        /// </summary>
        [Header("Expectations")]
        [SerializeField] protected int minimumSymbolsForExpectation = 2;
        [SerializeField] protected float expectationAnimationTime = 1.5f;
        [SerializeField] protected float expectationDelay = 0.5f;
        [SerializeField] protected float delayAfterShowExpectation = 1f;

        /// <summary>
        /// A Reel spin type makes the show phase end only through StopTheReel; gridResetDelay is
        /// the wait before the button bar comes back after a disconnection restore.
        /// </summary>
        [Header("Spin Type")]
        [SerializeField] protected GameSpinType gameSpinType;
        [SerializeField] protected float gridResetDelay;
        
        /// <summary>
        /// Expectation entries of the current round, read from modularGrid.currentData when the
        /// Reveal state starts; null when there is no current data or it has no expectations.
        /// </summary>
        protected ExpectationData[] currentExpectationData;
        /// <summary>
        /// Handle of the running restore routine, kept so a second ticket failure can stop the
        /// first before starting again.
        /// </summary>
        private Coroutine gridResetRoutine;
        
        /// <summary>
        /// Phase that Update acts on; while it is None, Update returns before processing the queue,
        /// so leftover timed events stay pending.
        /// </summary>
        protected RevealEventKind currentRevealState;
        /// <summary>
        /// Every hide, show, fade and expectation callback of a reveal is queued here with a delay
        /// and fired from Update.
        /// </summary>
        protected TimedEvents _timedEvents = new TimedEvents();
        /// <summary>
        /// One slot index per distinct counted expectation (the last of its target slots), sorted
        /// by column; these columns decide how much later columns are delayed, and a non-empty list
        /// switches the end delay to delayAfterShowExpectation.
        /// </summary>
        protected List<int> expectationSlotsIndex = new List<int>(4);
        /// <summary>
        /// One entry per counted expectation, rebuilt by SetupExpectation each reveal and consumed
        /// by ProcessExpectations.
        /// </summary>
        protected List<RevealExpectationData> revealExpectationDataList = new List<RevealExpectationData>();
        
        /// <summary>
        /// Per-expectation plan; the struct is copied by value, but every copy refers to the same
        /// TargetSlotIndex list.
        /// </summary>
        protected struct RevealExpectationData
        {
            public int ExpectationIndex;
            /// <summary>
            /// The first minimumSymbolsForExpectation indexes from the entry's slotIndexes, all of
            /// which held the expectation symbol.
            /// </summary>
            public List<int> TargetSlotIndex;
            /// <summary>
            /// Last of TargetSlotIndex; its show time is the time base for this expectation's
            /// animations.
            /// </summary>
            public int LastSlotIndexBeforeItStarts;
            /// <summary>
            /// Last raw slot index when that slot also holds the symbol, otherwise -1; a set slot
            /// is unfaded at its own show time.
            /// </summary>
            public int LastSlotToUnFadeIfValid;
        }

        /// <summary>
        /// Raised by ExpectationFadeSetup once the fades are queued; the next two are raised when
        /// all slots fade and unfade.
        /// </summary>
        public event Action EvtExpectationSetup;
        public event Action EvtExpectationFadeStarted;
        public event Action EvtExpectationFadeFinished;
        /// <summary>
        /// Raised at the start of the show phase only when the spin type is Reel.
        /// </summary>
        public event Action SpinTheReelStart;
        /// <summary>
        /// Raised once per symbol in StartShowState with the slot index and the symbol set on that
        /// slot.
        /// </summary>
        public event Action<int, SymbolType> RevealSymbolData;
        
        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
            // Caches fade components for the slots, then listens for grid state changes and for
            // server ticket failures; OnDestroy removes both handlers.
            fadeController.CacheComponents(modularGrid.Slots);
            if (modularGrid)
            {
                modularGrid.EvtStateChanged += OnGridStateChanged;
            }

            RTR_GameController.OnServerTicketFail += SetGridDataOnDisconnection;
        }

        protected virtual void OnDestroy()
        {
            if (modularGrid)
            {
                modularGrid.EvtStateChanged -= OnGridStateChanged;
            }

            RTR_GameController.OnServerTicketFail -= SetGridDataOnDisconnection;
        }

        /// <summary>
        /// Handler for RTR_GameController.OnServerTicketFail, subscribed in Start.
        /// </summary>
        private void SetGridDataOnDisconnection()
        {
            //To make sure that we are not setting the data to start symbols of next round.
            if(gridResetRoutine != null)
                StopCoroutine(gridResetRoutine);
            gridResetRoutine = StartCoroutine(RestoreStartingSymbolsRoutine());
        }

        /// <summary>
        /// Puts every slot back to the grid's starting symbols, setting both the final and the
        /// shown symbol, then waits gridResetDelay before re-enabling the main button bar.
        /// StartingSymbols needs at least as many entries as there are slots, and the slots must be
        /// RTR_GridSlot holding RTR_GridSlotSymbol for these calls to work.
        /// </summary>
        IEnumerator RestoreStartingSymbolsRoutine()
        {
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                ((modularGrid.Slots[i] as RTR_GridSlot).SlotSymbol as RTR_GridSlotSymbol).SetFinalSymbol(modularGrid.StartingSymbols[i]);
                ((modularGrid.Slots[i] as RTR_GridSlot).SlotSymbol as RTR_GridSlotSymbol).SetSymbol(modularGrid.StartingSymbols[i]);
            }

            yield return new WaitForSeconds(gridResetDelay);

            //Enable main button bar on finishing disconnection
            MainButtonBar.instance.ToggleButtons(true);
        }

        /// <summary>
        /// Entry point of a reveal; only the Reveal state matters here. It resets the phase, loads
        /// this round's expectation data, works out which expectations count, and then starts
        /// hiding. SetupExpectation must run before the show phase, because every show delay reads
        /// expectationSlotsIndex.
        /// </summary>
        protected virtual void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            if (currentState != GridState.Reveal)
                return;

            currentRevealState = RevealEventKind.None;
            currentExpectationData = modularGrid.currentData?.expectationsData;

            SetupExpectation();

            StartHideState();
        }

        /// <summary>
        /// Chooses the grid state that follows the reveal. Collectable coordinates win first and
        /// unfade all slots before Collect. Otherwise win lines or a bonus round lead to WinLine,
        /// and with neither the grid unfades, goes to None and ends the ticket.
        /// </summary>
        protected virtual void MoveToNextState()
        {
            Debug.Log("...Move To Next State...");
            
            // The recall is taken before the state switch because setting CurrentState runs its
            // handlers at once.
            Singleton<AbstractGameController>.Instance.TakeGameRecall("Reveal Ended", 0);
            
            if (modularGrid.currentData?.collectablesData?.coordsList?.Count > 0)
            {
                UnFadeAllSlots();
                modularGrid.CurrentState = GridState.Collect;
            }
            else if (modularGrid.currentData?.winlinesData?.Length > 0 || modularGrid.currentData.IsBonus)
            {
                modularGrid.CurrentState = GridState.WinLine;
            }
            else
            {
                UnFadeAllSlots();
                modularGrid.CurrentState = GridState.None;
                modularGrid.EndCurrentTicket();
            }
        }

        /// <summary>
        /// Drives the phases from the queue. When the hide events have all fired, the show phase is
        /// queued; when the show events have all fired, the end is queued. Adding an event makes
        /// the queue non-empty, so each step is queued only once.
        /// </summary>
        public virtual void Update()
        {
            switch (currentRevealState)
            {
                case RevealEventKind.Hide when _timedEvents.IsEmpty:
                    _timedEvents.AddTimedEvent("HideStateFinished", hideAnimationTime + delayAfterHide, StartShowState, false);
                    break;
                case RevealEventKind.Show when _timedEvents.IsEmpty:
                    // A reel reveal ends when the reels stop, through StopTheReel.
                    if (gameSpinType.RevealSpinType == RevealSpinType.Reel)
                        return;
                    _timedEvents.AddTimedEvent("EndRevealShowState", GetDelayAfterShowEventFinished(), EndRevealShowState, false);
                    break;
                case RevealEventKind.Hide:
                case RevealEventKind.Show:
                    break;
                // None, or any other kind, skips processing of the queue entirely.
                default:
                    return;
            }
            _timedEvents.ProcessEvents();
        }

        /// <summary>
        /// Picks the wait before the reveal ends, in this order: expectations, then win lines, then
        /// any collectables data (even an empty one), and otherwise the no-prize delay.
        /// </summary>
        protected virtual float GetDelayAfterShowEventFinished()
        {
            if (expectationSlotsIndex.Count > 0)
                return delayAfterShowExpectation;
            if (modularGrid.currentData?.winlinesData?.Length > 0)
                return showEventFinishedWithWinLineDelay;
            if (modularGrid.currentData?.collectablesData != null)
                return showEventFinishedWithCollectableDelay;
            return showEventFinishedWithoutPrizeDelay;
        }

        /// <summary>
        /// Announces that the symbols are in and the reveal is finished, and clears the phase so
        /// Update stops processing. It then hands over to MoveToNextState.
        /// </summary>
        protected virtual void EndRevealShowState()
        {
                modularGrid.InvokeRevealSymbolsInEndedEvent();
            modularGrid.InvokeRevealFinishedEvent();

            currentRevealState = RevealEventKind.None;
            MoveToNextState();
        }

        /// <summary>
        /// Used for reel reveals, where Update never queues the end. It removes any queued end
        /// event so the reveal cannot end twice, then ends it at once.
        /// </summary>
        public void StopTheReel()
        {
            _timedEvents.RemoveTimedEventById("EndRevealShowState");
            EndRevealShowState();
        }

        /// <summary>
        /// Starts the show phase: sets the phase to Show, queues the expectation fades and
        /// animations, and queues AppearRaw for every slot at its show time. It then applies the
        /// round's symbols to the first symbols.Length slots and reports each one through
        /// RevealSymbolData.
        /// </summary>
        protected virtual void StartShowState()
        {
            if (gameSpinType.RevealSpinType == RevealSpinType.Reel)
            {
                SpinTheReelStart?.Invoke();
            }
            modularGrid.InvokeRevealSymbolsOutEndedEvent();
            currentRevealState = RevealEventKind.Show;
            ProcessExpectations();
            for (var i = 0; i < modularGrid.Slots.Count; i++)
            {
                var slot = modularGrid.Slots[i];
                AddShowEvent(slot, i);
            }
            
            if (modularGrid.currentData != null)
            {
                for (int i = 0; i < modularGrid.currentData.symbols.Length; i++)
                {
                    modularGrid.Slots[i].SetSymbol(modularGrid.currentData.symbols[i]);
                    RevealSymbolData?.Invoke(i, modularGrid.currentData.symbols[i]);
                }
            }

            modularGrid.InvokeRevealSymbolsInStartedEvent();
        }

        /// <summary>
        /// Queues Hide for every slot at its hide time and marks the phase as Hide; each slot
        /// switches to its new symbol when its own hide ends (see AddHideEvents).
        /// </summary>
        protected virtual void StartHideState()
        {
            for (var i = 0; i < modularGrid.Slots.Count; i++)
            {
                var slot = modularGrid.Slots[i];
                AddHideEvents(slot, i);
            }
            currentRevealState = RevealEventKind.Hide;
            
            modularGrid.InvokeRevealSymbolsOutStartedEvent();
        }

        /// <summary>
        /// Rebuilds the expectation plans for this round. An entry counts only when each of its
        /// first minimumSymbolsForExpectation slotIndexes holds the entry's symbol, so every entry
        /// needs at least that many slotIndexes and at least one rawSlotIndex. Nothing counts when
        /// the round has no expectation data or the grid lists no expectation symbols.
        /// </summary>
        protected virtual void SetupExpectation()
        {
            expectationSlotsIndex.Clear();
            revealExpectationDataList.Clear();
            
            if(currentExpectationData == null || modularGrid.ExpectationSymbols.Count == 0)
                return;

            for (int i = 0; i < currentExpectationData.Length; i++)
            {
                var expectationData = currentExpectationData[i];
                bool anySlotMismatch = false;
                for (var j = 0; j < minimumSymbolsForExpectation; j++)
                {
                    // |= keeps a mismatch once it is found; with the default minimum of 2,
                    // slotIndexes [3, 8, ...] count only if slots 3 and 8 both hold the symbol.
                    anySlotMismatch |= modularGrid.currentData.symbols[expectationData.slotIndexes[j]] != expectationData.symbol;
                }

                if (anySlotMismatch)
                    continue;
                
                var revealExpectationData = new RevealExpectationData
                {
                    TargetSlotIndex = new List<int>(),
                    ExpectationIndex = i
                };
                for (var j = 0; j < minimumSymbolsForExpectation; j++)
                {
                    revealExpectationData.TargetSlotIndex.Add(expectationData.slotIndexes[j]);
                }

                var targetSlotIndex = revealExpectationData.TargetSlotIndex;
                revealExpectationData.LastSlotIndexBeforeItStarts = targetSlotIndex[targetSlotIndex.Count - 1];
                revealExpectationData.LastSlotToUnFadeIfValid = -1;
                
                var lastRawSlotIndex = expectationData.rawSlotIndexes[expectationData.rawSlotIndexes.Length - 1];
                if (modularGrid.currentData.symbols[lastRawSlotIndex] == expectationData.symbol)
                {
                    revealExpectationData.LastSlotToUnFadeIfValid = lastRawSlotIndex;
                }

                // Only the slot index is compared, so two expectations ending on the same slot add
                // one delay column, while different slots in the same column each add one.
                int checkExpectationSlotIndex = revealExpectationData.LastSlotIndexBeforeItStarts;
                
                if (!expectationSlotsIndex.Contains(checkExpectationSlotIndex))
                {
                    expectationSlotsIndex.Add(checkExpectationSlotIndex);
                }

                revealExpectationDataList.Add(revealExpectationData);
            }

            // Sort the expectations by Column.
            expectationSlotsIndex.Sort((x, y) => (x % modularGrid.Bounds.x <= y % modularGrid.Bounds.x)? -1:1);
        }

        /// <summary>
        /// Queues the fade around the expectation window. Then, for each counted expectation, it
        /// queues Expect on its own target slots and replays Expect on the expectations in the same
        /// or earlier columns, all timed from its LastSlotIndexBeforeItStarts.
        /// </summary>
        protected virtual void ProcessExpectations()
        {
            if(currentExpectationData == null || modularGrid.ExpectationSymbols.Count == 0)
                return;
            
            ExpectationFadeSetup();

            for (int i = 0; i < revealExpectationDataList.Count; i++)
            {
                var currentRevealExpectData = revealExpectationDataList[i];
                var lastSlot = modularGrid.Slots[currentRevealExpectData.LastSlotIndexBeforeItStarts];
                var currentExpectationColumn = currentRevealExpectData.LastSlotIndexBeforeItStarts % modularGrid.Bounds.x;
                SetExpectationForSlots(currentRevealExpectData, lastSlot);
                SetupExpectationRetake(i, currentExpectationColumn, lastSlot);
            }
        }

        /// <summary>
        /// For every other expectation whose column is at or left of this one, queues Expect again
        /// on that expectation's target slots, timed from this expectation's slot. The ids carry
        /// the current column.
        /// </summary>
        protected virtual void SetupExpectationRetake(int revealExpectDataIndex,
            int currentExpectationColumn, AbstractGridSlot slotForTimeCalc)
        {
            for (int j = 0; j < revealExpectationDataList.Count; j++)
            {
                if(j == revealExpectDataIndex)
                    continue;
                
                var otherExpectData = revealExpectationDataList[j];
                var otherColumn = otherExpectData.LastSlotIndexBeforeItStarts % modularGrid.Bounds.x;

                if (currentExpectationColumn >= otherColumn)
                {
                    for (int k = 0; k < otherExpectData.TargetSlotIndex.Count; k++)
                    {
                        var otherTargetSlot = modularGrid.Slots[otherExpectData.TargetSlotIndex[k]];
                        PlayExpectationForSlot($"Retake-Expect-columnId-{currentExpectationColumn}", 
                            slotForTimeCalc, otherTargetSlot, false);
                    }
                }
            }
        }

        /// <summary>
        /// Queues Expect and an unfade for each target slot, timed from slotForTimeCalc. When
        /// LastSlotToUnFadeIfValid is set, it also unfades that slot at its own show time.
        /// </summary>
        protected virtual void SetExpectationForSlots(RevealExpectationData revealExpectationData, 
            AbstractGridSlot slotForTimeCalc)
        {
            
            for (int j = 0; j < revealExpectationData.TargetSlotIndex.Count; j++)
            {
                var index = revealExpectationData.TargetSlotIndex[j];
                var targetSlot = modularGrid.Slots[index];
                PlayExpectationForSlot("ExpectTargetSlot", slotForTimeCalc, targetSlot, true);
            }

            var lastSlotValid = revealExpectationData.LastSlotToUnFadeIfValid;
            //If this is -1 then the reveal was not valid, this retried expectation does not reward.
            if (lastSlotValid != -1)
            {
                var time = GetShowEventTime(lastSlotValid, columnShowDelay, rowShowDelay, 
                    symbolShowDelay, generalShowDelay);
                var lastSlot = modularGrid.Slots[lastSlotValid];

                _timedEvents.AddTimedEvent($"UnFade-{lastSlot.name}", time, () =>
                {
                    UnFadeTargetSlot(lastSlot);
                }, false);
            }
        }

        /// <summary>
        /// Does nothing without counted expectations. Otherwise it fades all slots once the first
        /// slot in expectationSlotsIndex (the leftmost column after sorting) has appeared. It
        /// unfades them all once the last grid slot has appeared, a time that includes the delays
        /// of the expectation columns to its left.
        /// </summary>
        protected virtual void ExpectationFadeSetup()
        {
            if (expectationSlotsIndex.Count <= 0)
                return;
            
            float lastShowWithExpectationTime = GetShowEventTime(expectationSlotsIndex[0], 
                columnShowDelay, rowShowDelay, symbolShowDelay, generalShowDelay);
            _timedEvents.AddTimedEvent("FadeSlotsBefore-Expectation", lastShowWithExpectationTime + showAnimationTime, 
                OnExpectationFadeActivated, false);
            
            var lastSlotsIndex = modularGrid.Slots.Count - 1;
            float lastShowWithoutExpectationTime = GetShowEventTime(lastSlotsIndex, 
                columnShowDelay, rowShowDelay, symbolShowDelay, generalShowDelay);
            _timedEvents.AddTimedEvent("UnFadeSlots-AfterFinished", lastShowWithoutExpectationTime + showAnimationTime, 
                OnExpectationFadeDeactivated, false);

            ExpectationSetupEventInvoke();
        }

        protected void ExpectationSetupEventInvoke()
        {
            EvtExpectationSetup?.Invoke();
        }

        protected virtual void OnExpectationFadeActivated()
        {
            FadeAllSlots();
            
            EvtExpectationFadeStarted?.Invoke();
        }

        protected virtual void OnExpectationFadeDeactivated()
        {
            UnFadeAllSlots();
            
            EvtExpectationFadeFinished?.Invoke();
        }

        /// <summary>
        /// Expect fires showAnimationTime + expectationDelay after slotForTimeCalc starts
        /// appearing, and with unFade the target is also unfaded when that slot's show animation
        /// ends. Example: timing slot shown at 2.0 s, showAnimationTime 0.5 and the default
        /// expectationDelay 0.5 give an unfade at 2.5 s and Expect at 3.0 s.
        /// </summary>
        protected virtual void PlayExpectationForSlot(string id, 
            AbstractGridSlot slotForTimeCalc, AbstractGridSlot slotForExpect, bool unFade = false)
        {
            float expectationTotalTime = showAnimationTime + expectationDelay;
            int indexOfTargetSlot = modularGrid.GetIndex(slotForTimeCalc.GetCoords());
            float time = GetShowEventTime(indexOfTargetSlot, columnShowDelay, rowShowDelay, 
                symbolShowDelay, generalShowDelay);
            
            _timedEvents.AddTimedEvent($"{slotForExpect.name}-{id}", 
                time + expectationTotalTime, 
                slotForExpect.Expect, false);

            if (unFade)
            {
                _timedEvents.AddTimedEvent($"UnFade-{slotForExpect.name}-{id}",
                    time + showAnimationTime,
                    () =>
                    {
                        UnFadeTargetSlot(slotForExpect);
                    }, false);
            }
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

        /// <summary>
        /// Queues the slot's appear animation under the slot's name at its expectation-adjusted
        /// show time.
        /// </summary>
        protected virtual void AddShowEvent(AbstractGridSlot slot, int index)
        {
            var time = GetShowEventTime(index, columnShowDelay, rowShowDelay, symbolShowDelay, generalShowDelay);
            _timedEvents.AddTimedEvent(slot.name, time, slot.AppearRaw, false);
        }

        /// <summary>
        /// Counts the expectation entries whose column lies strictly left of the given index's
        /// column; a negative index gives 0. Example with Bounds.x 5 and entries at slots 6 and 13
        /// (columns 1 and 3): column 4 gives 2, column 3 gives 1, column 1 gives 0.
        /// </summary>
        protected virtual int GetExpectationColumnsCountForThisColumn(int index)
        {
            int countedExpectations = 0;
            if (index < 0)
                return 0;
            
            int currentCol = index % modularGrid.Bounds.x;
            for (var i = 0; i < expectationSlotsIndex.Count; i++)
            {
                var expectColIndex = expectationSlotsIndex[i];
                int otherExpectColumn = expectColIndex % modularGrid.Bounds.x;
                if (currentCol > otherExpectColumn)
                {
                    countedExpectations++;
                }
            }
            return countedExpectations;
        }

        /// <summary>
        /// Queues Hide at the slot's hide time and subscribes a one-shot handler to the symbol's
        /// hide end. The handler first unsubscribes itself. Then, if the slot has an entry in
        /// currentData.symbols, it sets that symbol and calls OnSetSymbol; slots beyond the array
        /// keep their symbol.
        /// </summary>
        protected virtual void AddHideEvents(AbstractGridSlot slot, int index)
        {
            var time = GetHideEventTime(index, columnHideDelay, rowHideDelay,
                symbolHideDelay, generalHideDelay);
            _timedEvents.AddTimedEvent(slot.name, time, slot.Hide, false);
            slot.SlotSymbol.OnHideEndEvent += OnHideEvent;

            void OnHideEvent()
            {
                slot.SlotSymbol.OnHideEndEvent -= OnHideEvent;
                
                if (index < modularGrid.currentData.symbols.Length)
                {
                    var symbol = modularGrid.currentData.symbols[index];
                    slot.SetSymbol(symbol);
                    OnSetSymbol(slot, index);
                }
            }
        }

        protected virtual void OnSetSymbol(AbstractGridSlot slot, int slotIndex)
        {
            //Some games require checking if a specific slot got a wild/scatter and play that animation here
        }

        /// <summary>
        /// Delay from the start of the phase: base + column × columnDelay + row × rowDelay + linear
        /// index × symbolDelay, plus the expectation time of columns to the left when
        /// addExpectationTime is true. Example: Bounds.x 5 and index 7 give column 2, row 1. Base
        /// 0.1, column delay 0.2, row delay 0.05 and symbol delay 0 then give 0.55 s. One
        /// expectation in column 1, with showAnimationTime 0.5 and the default
        /// expectationAnimationTime 1.5, adds 2.0 s for 2.55 s.
        /// </summary>
        protected float GetShowEventTime(int index, float columnDelay, float rowDelay, float symbolDelay, 
            float baseShowDelay, bool addExpectationTime = true)
        {
            float columnIndex = index % modularGrid.Bounds.x;
            // The division is done on integers before conversion, so the row is always a whole
            // number.
            float rowIndex = index / modularGrid.Bounds.x;

            float expectTime = 0;
            if (addExpectationTime)
            {
                expectTime = GetAccumulatedExpectationTime((int)columnIndex);
            }

            return baseShowDelay + (columnIndex * columnDelay) + (rowIndex * rowDelay) + (index * symbolDelay) + expectTime;
        }

        /// <summary>
        /// Each expectation column to the left costs one show animation plus one expectation
        /// animation.
        /// </summary>
        protected float GetAccumulatedExpectationTime(int columnIndex)
        {
            float accum = showAnimationTime + expectationAnimationTime;
            int expectCount = GetExpectationColumnsCountForThisColumn(columnIndex);
            return accum * expectCount;
        }

        /// <summary>
        /// Same formula as GetShowEventTime without expectation time, used for the hide phase.
        /// </summary>
        protected float GetHideEventTime(int index, float columnDelay, float rowDelay, float symbolDelay, float baseShowDelay)
        {
            var columnIndex = index % modularGrid.Bounds.x;
            var rowIndex = index / modularGrid.Bounds.x;
            return baseShowDelay + (columnIndex * columnDelay) + (rowIndex * rowDelay) + (index * symbolDelay);
        }
    }
}
