/*
 * Runs the reveal-in of a five-column slot grid and chooses one of three paths from the current
 * grid data: an expectation reveal, an anticipation reveal, or the base reveal. In the expectation
 * path the outer routine walks the reveal steps as columns and, from the first expectation column
 * on, starts one status-update coroutine and one column coroutine per step. Those coroutines share
 * the active-expectation list, the ES counter and the list of slots whose expectation must stop.
 * Start caches the base reveal settings so that ChangeRevealCurves can swap in collector-coin
 * values and later restore them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts.Utility;
using DG.Tweening;
using UnityEngine;
using SlotsGame.SharedResources;

namespace Slot.ELNEVIA
{
    public class FG2Slot_Grid : FG2Slot_GridBase<FG2Slot_GridSlotBase>
    {
        [SerializeField] private FG2Slot_ExpectationAnimationBehaviour expectationAnimationBehaviour;
        [SerializeField] private SlotSymbolAnimationBehaviour revealInExtremeAnimationBehaviour;
        [SerializeField] private AnimationCurve collectorCoinRevealOutAnimationCurve;
        /// <summary>
        /// Cached in Start; ChangeRevealCurves(true) copies these back, so calling it before Start
        /// would assign 0 and null.
        /// </summary>
        private float baseGameRevealInAnimationBounceTime;
        private AnimationCurve baseGameRevealOutAnimationCurve;
        /// <summary>
        /// Becomes true at the first expectation column; from then on, each step is revealed by
        /// ColumnExpectation_Routine instead of a plain Appear.
        /// </summary>
        private bool IsExpecting;

        public bool bypassAnticipation = false;
        public bool bypassExpectation = false;
        /// <summary>
        /// Number of ES symbols in the steps already revealed during the current expectation
        /// reveal. It is reset at the start of that reveal and read by UpdateExpectationStatus.
        /// </summary>
        private int revealedSoaringWildsSlots = 0;

        public event System.Action<List<int>> OnExpectationStartEvent;
        public event System.Action<bool> OnExpectationEndEvent;

        public event System.Action<int> OnColumnExpectationStartEvent;
        public event System.Action<int> OnColumnExpectationEndEvent;

        public event System.Action<float> OnAnticipationStartEvent;
        public event System.Action OnAnticipationEndEvent;

        protected override void Start()
        {
            base.Start();
            OnRevealSymbolsOutStartedEvent += PlayRevealOutSfx;
            ResetGridSymbols();

            baseGameRevealInAnimationBounceTime = revealInAnimationBehaviour.OverShootDuration;
            baseGameRevealOutAnimationCurve = revealOutAnimationBehaviour.Curve;
        }

        /// <summary>
        /// With false, the reveal-in overshoot is set to zero and the collector-coin curve is used
        /// for reveal-out. With true, both values cached in Start are restored.
        /// </summary>
        public virtual void ChangeRevealCurves(bool enableBaseGameCurve)
        {
            if (enableBaseGameCurve)
            {
                revealInAnimationBehaviour.OverShootDuration = baseGameRevealInAnimationBounceTime;
                revealOutAnimationBehaviour.Curve = baseGameRevealOutAnimationCurve;
            }
            else
            {
                revealInAnimationBehaviour.OverShootDuration = 0;
                revealOutAnimationBehaviour.Curve = collectorCoinRevealOutAnimationCurve;
            }
        }

        /// <summary>
        /// Every slot's symbol gets the grid's behaviours before the path is chosen, so whichever
        /// routine runs animates with them.
        /// </summary>
        protected override IEnumerator RevealIn_Routine()
        {
            var isAnticipating = this.GetCurrentData<FG2Slot_GridData>().hasAnticipation;
            var isExpecting = this.GetCurrentData<FG2Slot_GridData>().hasExpectation;
            // anticipation animation temporarily disabled
            isAnticipating = false;

            for (var i = 0; i < slots.Count; i++)
            {
                var slot = (FG2Slot_GridSlotBase)slots[i];
                slot.GetSlotSymbol<FG2Slot_GridSlotSymbol>().expectationAnimationBehaviour = expectationAnimationBehaviour;
                slot.GetSlotSymbol<FG2Slot_GridSlotSymbol>().revealInAnimationBehaviour = revealInAnimationBehaviour;
                slot.GetSlotSymbol<FG2Slot_GridSlotSymbol>().revealOutAnimationBehaviour = revealOutAnimationBehaviour;
            }

            // Because isAnticipating was forced to false above, only the expectation path or the
            // base reveal can be reached from here.
            if (isExpecting && !isAnticipating) yield return RevealInExpectation_Routine();
            else if (isAnticipating) yield return RevealInAnticipation_Routine();
            else yield return base.RevealIn_Routine();

        }

        /// <summary>
        /// Treats each reveal step index as a column index and compares it with the sorted
        /// expectation columns. For example, with columns [2,3,4], steps 0 and 1 appear normally.
        /// Step 2 fires the start event, begins tracking and waits FirstExpectationEndDelay. Steps
        /// 3 and 4 only start a status update. Every step from 2 on is revealed by a concurrent
        /// column routine.
        /// </summary>
        private IEnumerator RevealInExpectation_Routine()
        {
            IsExpecting = false;

            revealedSoaringWildsSlots = 0;
            var revealSteps = defaultRevealSlotSteps.Length;

            var expectationValidColumns = GetExpectationColumnIndexes();

            var activeExpectations = new List<ExpectationData>();
            InvokeRevealSymbolsInStartedEvent();

            for (var i = 0; i < revealSteps; i++)
            {
                var steps = defaultRevealSlotSteps[i];

                // UpdateExpectationStatus fills this list synchronously, before its first yield,
                // for the current step.
                slotsToStopExpectation.Clear();

                //first expectation
                if (expectationValidColumns[0] == i)
                {
                    OnExpectationStartEvent(expectationValidColumns);
                    // StartCoroutine runs the status update up to its first yield right away. Its
                    // ES check therefore sees only the counts from earlier steps, because this
                    // step's ES symbols are added below.
                    StartCoroutine(UpdateExpectationStatus(i, activeExpectations));
                    IsExpecting = true;

                    yield return WaitForSecondsCustom.Get(
                        (float)AbstractGameController.GetFloatSetting("Grid", "FirstExpectationEndDelay"), true);
                }
                else if (i > expectationValidColumns[0])
                {
                    StartCoroutine(UpdateExpectationStatus(i, activeExpectations));
                }

                for (var stepIndex = 0; stepIndex < steps.Length; stepIndex++)
                {
                    var slotIndex = steps[stepIndex];
                    var slot = (FG2Slot_GridSlotBase)slots[slotIndex];

                    // ES symbols are counted as their step is reached, even though the column
                    // routine displays them later.
                    revealedSoaringWildsSlots += slot.Symbol == SymbolType.ES ? 1 : 0;
                }

                if (IsExpecting)
                {
                    StartCoroutine(ColumnExpectation_Routine(i, steps, expectationValidColumns, activeExpectations));

                    // Only bonus results pace the expectation columns. Otherwise every column
                    // routine starts in the same frame and their delays overlap.
                    if (currentData.IsBonus)
                    {
                        yield return WaitForSecondsCustom.Get((float)AbstractGameController.GetFloatSetting("Grid", "ExpectationColumnInterval"), true);
                    }
                }
                else
                {
                    for (var stepIndex = 0; stepIndex < steps.Length; stepIndex++)
                    {
                        var slotIndex = steps[stepIndex];
                        var slot = (FG2Slot_GridSlotBase)slots[slotIndex];

                        slot.Appear();
                    }

                    OnRevealInStep(i, steps);
                }
            }

            // The end event fires only after all symbols have appeared. Expectation on every slot
            // is stopped after the configured delay.
            yield return waitSymbolsAppearing;
            OnExpectationEndEvent?.Invoke(currentData.IsBonus);

            yield return WaitForSecondsCustom.Get((float)AbstractGameController.GetFloatSetting("Grid", "ExpectationRevealEndDelay"), true);
            for (var i = 0; i < slotsList.Count; i++)
            {
                var slot = (FG2Slot_GridSlot)slotsList[i];
                slot.StopExpect();
            }
            IsExpecting = false;
            
            // play baseGame idle animation
            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");
            InvokeRevealSymbolsInEndedEvent();
        }

        /// <summary>
        /// Waits ExpectationSymbolRevealInDelay, then shows the column's symbols without animation
        /// and unfocuses them. Column slots matching an active expectation's symbol start
        /// expecting, and slots marked for stopping are released. It then waits for the rest of the
        /// duration: for example, a duration of 1.5 with a delay of 0.3 waits 1.2. Finally it stops
        /// the ES expectation scale.
        /// </summary>
        private IEnumerator ColumnExpectation_Routine(int columnStepIndex, int[] columnSteps, List<int> expectationValidColumns, List<ExpectationData> activeExpectations)
        {
            OnColumnExpectationStartEvent?.Invoke(columnStepIndex);
            var expectationDuration = (float)AbstractGameController.GetFloatSetting("Grid", "ExpectationDuration");
            var expectationSymbolRevealInDelay = (float)AbstractGameController.GetFloatSetting("Grid", "ExpectationSymbolRevealInDelay");
            yield return WaitForSecondsCustom.Get(expectationSymbolRevealInDelay, true);

            for (var stepIndex = 0; stepIndex < columnSteps.Length; stepIndex++)
            {
                var slotIndex = columnSteps[stepIndex];
                var slot = (FG2Slot_GridSlotBase)slots[slotIndex];

                slot.AppearRaw();
                slot.SetFocused(false, false);
                // Called once per slot, with the slot's position in the column as the index, so
                // the reveal-in sound plays once for each slot.
                OnRevealInStep(stepIndex, columnSteps);
            }

            for (var expectationIndex = 0; expectationIndex < activeExpectations.Count; expectationIndex++)
            {
                var symbol = activeExpectations[expectationIndex].symbol;

                {
                    foreach (var slot in this.GetColumnSlots<FG2Slot_GridSlot>(columnStepIndex))
                    {
                        // Skipping slots that are already expecting avoids restarting their Expect
                        // animation.
                        if (slot.isExpecting == false && slot.Symbol == symbol)
                        {
                            slot.Expect();
                        }
                    }
                }
            }

            foreach (var slot in slotsToStopExpectation)
            {
                slot.StopExpect();
                slot.SetFocused(false);
            }

            yield return WaitForSecondsCustom.Get(expectationDuration - expectationSymbolRevealInDelay, true);

            // The ES scale-stop pass runs only while at least one expectation is active.
            for (var expectationIndex = 0; expectationIndex < activeExpectations.Count; expectationIndex++)
            {
                var symbol = activeExpectations[expectationIndex].symbol;
                foreach (var slot in this.GetColumnSlots<FG2Slot_GridSlot>(columnStepIndex))
                {
                    if (slot.Symbol == SymbolType.ES)
                    {
                        slot.StopSoaringWildExpectationScale();
                    }
                }
            }

            OnColumnExpectationEndEvent?.Invoke(columnStepIndex);
        }

        /// <summary>
        /// Merges this column's expectations into the shared list, skipping ones already present.
        /// SW expectations are dropped once six or more ES symbols have been counted. After a
        /// delay, the slots of the remaining expectations start expecting, and every non-expecting
        /// slot is unfocused.
        /// </summary>
        private IEnumerator UpdateExpectationStatus(int columnStepIndex, List<ExpectationData> activeExpectations)
        {
            var newExpectations = GetColumnExpectations(currentData.expectationsData, columnStepIndex);

            if (newExpectations != null && newExpectations.Length > 0)
            {
                for (var i = 0; i < newExpectations.Length; i++)
                {
                    var expectationData = newExpectations[i];
                    if (activeExpectations.Contains(expectationData) == false)
                    {
                        activeExpectations.Add(expectationData);
                    }
                }
            }

            // deactivates fake expectations
            for (var i = 0; i < activeExpectations.Count; i++)
            {
                var expectation = activeExpectations[i];
                if (expectation.symbol == SymbolType.SW && revealedSoaringWildsSlots >= 6)
                {
                    // Every slot index except the last one of the dropped expectation is queued
                    // for ColumnExpectation_Routine to stop.
                    foreach (var slot in this.GetGridSlots<FG2Slot_GridSlot>(expectation.slotIndexes.Take(expectation.slotIndexes.Length - 1).ToArray()))
                    {
                        slotsToStopExpectation.Add(slot);
                    }

                    activeExpectations.Remove(expectation);
                    // Steps back after Remove so the entry that shifted into this position is not
                    // skipped.
                    i--;
                }
            }

            yield return WaitForSecondsCustom.Get((float)AbstractGameController.GetFloatSetting("Grid", "UpdateExpectationStatusDelay"), true);

            for (var index = 0; index < activeExpectations.Count; index++)
            {
                var activeExpectation = activeExpectations[index];

                // The final index of each expectation is left out here. That slot is expected only
                // when its column routine finds a matching symbol.
                foreach (var slot in this.GetGridSlots<FG2Slot_GridSlot>(activeExpectation.slotIndexes.Take(activeExpectation.slotIndexes.Length - 1).ToArray()))
                {
                    if (slot.isExpecting == false)
                    {
                        slot.Expect();
                        // The cabinet light is replayed for each slot that newly starts expecting.
                        Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("Expectation");
                    }
                }
            }

            foreach (var slot in slotsList)
            {
                if (slot.isExpecting == false)
                {
                    slot.SetFocused(false);
                }
            }
        }

        /// <summary>
        /// Each expectation contributes the column of its last slot index and every column after it
        /// up to column 4, without duplicates. For example, last indexes in columns 3 and 2 give
        /// [3,4], then [3,4,2], which sorts to [2,3,4]. The first entry is the earliest column
        /// where expectation begins.
        /// </summary>
        private List<int> GetExpectationColumnIndexes()
        {
            var expectationValidColumns = new List<int>();
            for (var i = 0; i < currentData.expectationsData.Length; i++)
            {
                var expectationLastIndex = currentData.expectationsData[i].LastIndex;
                var column = this.GetSlotColumnRow(expectationLastIndex).Item1;

                for (var col = column; col < 5; col++)
                {
                    if (expectationValidColumns.Contains(col) == false)
                    {
                        expectationValidColumns.Add(col);
                    }
                }
            }

            expectationValidColumns.Sort();

            return expectationValidColumns;
        }

        /// <summary>
        /// Plays the anticipation phase first: it waits, fires the start event with the duration
        /// and lights the cabinet. After the end event and the end delay, it reveals every step
        /// normally. It waits RevealInColumnInterval wherever WaitForRevealStep allows, and adds
        /// RevealInEndDelay only when there is a prize or a collectable.
        /// </summary>
        private IEnumerator RevealInAnticipation_Routine()
        {
            //Anticipation started
            yield return WaitForSecondsCustom.Get((float)AbstractGameController.GetFloatSetting("Grid", "AnticipationStartDelay"), true);
            var anticipationDuration = (float)AbstractGameController.GetFloatSetting("Grid", "AnticipationDuration");
            OnAnticipationStartEvent?.Invoke(anticipationDuration);
            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("Anticipation");

            yield return WaitForSecondsCustom.Get(anticipationDuration, true);

            //Anticipation ended
            OnAnticipationEndEvent?.Invoke();
            yield return WaitForSecondsCustom.Get((float)AbstractGameController.GetFloatSetting("Grid", "AnticipationEndDelay"), true);
            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");

            InvokeRevealSymbolsInStartedEvent();
            var revealSteps = defaultRevealSlotSteps.Length;
            for (var i = 0; i < revealSteps; i++)
            {
                var steps = defaultRevealSlotSteps[i];

                for (var stepIndex = 0; stepIndex < steps.Length; stepIndex++)
                {
                    var slotIndex = steps[stepIndex];
                    FG2Slot_GridSlot slot = slots[slotIndex] as FG2Slot_GridSlot;

                    // Reassigns the grid's reveal-in behaviour so this path matches the one set up
                    // in RevealIn_Routine.
                    slot.GetSlotSymbol<FG2Slot_GridSlotSymbolBase>().revealInAnimationBehaviour = revealInAnimationBehaviour;
                    slot.Appear();
                }

                OnRevealInStep(i, steps);

                if (WaitForRevealStep(i, defaultRevealSlotSteps))
                {
                    yield return WaitForSecondsCustom.Get((float)AbstractGameController.GetFloatSetting("Grid", "RevealInColumnInterval"), true);
                }
            }

            yield return waitSymbolsAppearing;
            if (currentData.totalPrize > 0 || currentData.hasCollectable)
            {
                yield return WaitForSecondsCustom.Get((float)AbstractGameController.GetFloatSetting("Grid", "RevealInEndDelay"), true);
            }

            InvokeRevealSymbolsInEndedEvent();
        }

        /// <summary>
        /// Adds the reveal-in sound to each base step notification.
        /// </summary>
        protected override void OnRevealInStep(int stepsIndex, int[] steps)
        {
            base.OnRevealInStep(stepsIndex, steps);
            Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_reveal_in");
        }

        private void PlayRevealOutSfx()
        {
            Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_reveal_out");
        }

        /// <summary>
        /// Indexed by slot position; ResetGridSymbols needs at least one entry per slot.
        /// </summary>
        public List<SymbolType> startingSymbols = new();

        /// <summary>
        /// Called from Start, so the grid begins showing these symbols.
        /// </summary>
        public void ResetGridSymbols()
        {
            for (var i = 0; i < slots.Count; i++)
            {
                slots[i].SetSymbol(startingSymbols[i]);
            }
        }

        FG2Slot_GridSlot lastIdleBreakerPlayedSymbol;
        /// <summary>
        /// Shared between the outer expectation loop, UpdateExpectationStatus and
        /// ColumnExpectation_Routine. The outer loop clears it at the start of every step.
        /// </summary>
        private readonly List<FG2Slot_GridSlot> slotsToStopExpectation = new();

        /// <summary>
        /// Picks random slots until one has an idle-breaker animation and is not the slot used last
        /// time, allowing at most 50 retries. If the retries run out, the last pick plays anyway,
        /// even if it is invalid or repeated.
        /// </summary>
        public void PlayIdleBreaker()
        {
            var slot = slots.GetRandom() as FG2Slot_GridSlot;
            var isValid = slot.SymbolHasIdleAnimationBreaker();
            var retriesLeft = 50;
            while ((!isValid || lastIdleBreakerPlayedSymbol == slot) && retriesLeft > 0)
            {
                retriesLeft--;
                slot = slots.GetRandom() as FG2Slot_GridSlot;
                isValid = slot.SymbolHasIdleAnimationBreaker();
            }
            lastIdleBreakerPlayedSymbol = slot;
            slot.PlayIdleBreaker();
        }

        public void PlayIdleBreakerForAll()
        {
            foreach (var slot in slots)
            {
                ((FG2Slot_GridSlot)slot).PlayIdleBreaker();
            }
        }

        /// <summary>
        /// After the base handling, sets every slot in reveal-step order directly to
        /// symbols[slotIndex] and shows it without animation. The array is indexed by slot, not by
        /// step.
        /// </summary>
        public override void SetRevealToEndState(SymbolType[] symbols, System.Action onEndReveal)
        {
            base.SetRevealToEndState(symbols, onEndReveal);

            var revealSteps = defaultRevealSlotSteps.Length;
            for (var i = 0; i < revealSteps; i++)
            {
                var steps = defaultRevealSlotSteps[i];

                foreach (var slotIndex in steps)
                {
                    var symbol = symbols[slotIndex];
                    var slot = slotsList[slotIndex];
                    slot.SetSymbol(symbol);
                    slot.AppearRaw();
                }
            }
        }
    }
}
