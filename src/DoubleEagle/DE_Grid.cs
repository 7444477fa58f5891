/*
 * Drives the slot grid's reveal sequence and its expectation effects. RevealIn_Routine first gives
 * every slot symbol the grid's animation behaviours, then runs RevealInExpectation_Routine when
 * the current data flags expectation and otherwise the base reveal. The expectation reveal walks
 * the reveal steps in order. From the first expectation column onward, each step starts
 * UpdateExpectationStatus and, while expecting, ColumnExpectation_Routine. These share
 * activeExpectations, slotsToStopExpectation and revealedSoaringWildsSlots. A separate
 * anticipation routine plays a timed anticipation before a column-by-column reveal. Idle breakers,
 * the gold-mode reveal overrides and setting the final symbols without animation complete the
 * grid's behaviour.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using _Core;
using _Core._Scripts;
using _Core._Scripts.Utility;
using SlotsGame.SharedResources;

namespace DoubleEagle
{
    public class DE_Grid : DE_GridBase<DE_GridSlotBase>
    {
        /// <summary>
        /// Indexed by slot index in ResetGridSymbols, so it needs at least as many entries as there
        /// are slots.
        /// </summary>
        public List<SymbolType> startingSymbols = new List<SymbolType>();

        [SerializeField] private DE_ExpectationAnimationBehaviour expectationAnimationBehaviour;
        [SerializeField] private SlotSymbolAnimationBehaviour revealInExtremeAnimationBehaviour;
        [SerializeField] private AnimationCurve collectorCoinRevealOutAnimationCurve;
        
        /// <summary>
        /// Read only by GetSlotAnimationInBehaviour and GetRevealInColumnInterval to swap in the
        /// gold-mode reveal.
        /// </summary>
        public bool IsGoldMode { private get; set; }

        /// <summary>
        /// Caches the reveal values held at Start, so ChangeRevealCurves(true) can restore them
        /// after the collector-coin settings replace them.
        /// </summary>
        private float baseGameRevealInAnimationBounceTime;
        private AnimationCurve baseGameRevealOutAnimationCurve;

        /// <summary>
        /// True from the first expectation column until the expectation reveal finishes; decides
        /// whether a step reveals through ColumnExpectation_Routine or appears normally.
        /// </summary>
        private bool IsExpecting;                      
        private WaitWhile waitWhileIsExpecting;        
        
        public bool bypassAnticipation;
        public bool bypassExpectation;

        /// <summary>
        /// Running count of wild4 symbols revealed so far in the current expectation reveal; reset
        /// at its start and compared against 6 in UpdateExpectationStatus.
        /// </summary>
        private int revealedSoaringWildsSlots;         

        /// <summary>
        /// Filled by UpdateExpectationStatus and consumed by ColumnExpectation_Routine within the
        /// same step, then cleared when the next step begins.
        /// </summary>
        private List<DE_GridSlot> slotsToStopExpectation = new List<DE_GridSlot>();

        // Expectation
        public event Action<List<int>> OnExpectationStartEvent;
        public event Action<bool> OnExpectationEndEvent;
        public event Action<int> OnColumnExpectationStartEvent;
        public event Action<int> OnColumnExpectationEndEvent;

        // Anticipation
        public event Action<float> OnAnticipationStartEvent;
        public event Action OnAnticipationEndEvent;

        /// <summary>
        /// Holds a slot, not a symbol type, so the repeat check in PlayIdleBreaker compares slots
        /// by reference.
        /// </summary>
        private DE_GridSlot lastIdleBreakerPlayedSymbol;

        protected override void Start()
        {
            base.Start();

            OnRevealSymbolsOutStartedEvent += PlayRevealOutSfx;
            
            // Runs before the reveal values are cached, so the grid shows its starting symbols
            // from the first frame.
            ResetGridSymbols();

            baseGameRevealInAnimationBounceTime = revealInAnimationBehaviour.OverShootDuration;
            baseGameRevealOutAnimationCurve = revealOutAnimationBehaviour.Curve;
            
            waitWhileIsExpecting = new WaitWhile(() => IsExpecting);
        }

        /// <summary>
        /// Passing false removes the reveal-in overshoot and uses the collector-coin reveal-out
        /// curve; passing true restores the values cached in Start.
        /// </summary>
        public void ChangeRevealCurves(bool enableBaseGameCurve)
        {
            if(enableBaseGameCurve)
            {
                revealInAnimationBehaviour.OverShootDuration = baseGameRevealInAnimationBounceTime;
                revealOutAnimationBehaviour.Curve = baseGameRevealOutAnimationCurve;
                return;
            }
            
            revealInAnimationBehaviour.OverShootDuration = 0f;
            revealOutAnimationBehaviour.Curve = collectorCoinRevealOutAnimationCurve;
        }

        protected override IEnumerator RevealIn_Routine()
        {
            bool hasAnticipation = this.GetCurrentData<DE_GridData>().hasAnticipation;
            bool hasExpectation = this.GetCurrentData<DE_GridData>().hasExpectation;

            hasAnticipation = false;

            // Override base game controller animation behaviour
            for (int i = 0; i < slots.Count; i++)
            {
                DE_GridSlotSymbol symbol = slots[i].GetSlotSymbol<DE_GridSlotSymbol>();

                symbol.expectationAnimationBehaviour = expectationAnimationBehaviour;
                symbol.revealInAnimationBehaviour = revealInAnimationBehaviour;
                symbol.revealOutAnimationBehaviour = revealOutAnimationBehaviour;
            }

            // Expectation type reveal
            if (hasExpectation && !hasAnticipation)
            {
                yield return RevealInExpectation_Routine();
                yield break;
            }
            
            // Anticipation type reveal
            if (hasAnticipation)
            {
                yield return RevealInAnticipation_Routine();
                yield break;
            }

            // Default reveal
            yield return base.RevealIn_Routine();
            yield break;
        }

        /// <summary>
        /// Each iteration reveals one step from defaultRevealSlotSteps. Steps before the first
        /// expectation column appear normally. At that column, expectation begins after
        /// FirstExpectationEndDelay, and every later step starts UpdateExpectationStatus. While
        /// expecting, the step's slots are revealed by ColumnExpectation_Routine without waiting
        /// for it, except for the bonus interval.
        /// </summary>
        private IEnumerator RevealInExpectation_Routine()
        {
            IsExpecting = false;
            revealedSoaringWildsSlots = 0;
            int revealSteps = defaultRevealSlotSteps.Length;
            
            // Sorted ascending, so element 0 is the first column where expectation can begin.
            List<int> expectationValidColumns = GetExpectationColumnIndexes();

            List<ExpectationData> activeExpectations = new List<ExpectationData>();
            
            InvokeRevealSymbolsInStartedEvent();

            int revealStep = 0;
            while (revealStep < revealSteps)
            {
                int[] currentStep = defaultRevealSlotSteps[revealStep];
                slotsToStopExpectation.Clear();

                // Expectation never starts at step 4, the last column index that
                // GetExpectationColumnIndexes produces.
                if (expectationValidColumns[0] == revealStep && revealStep != 4)
                {
                    OnExpectationStartEvent.Invoke(expectationValidColumns);
                    // The part of UpdateExpectationStatus before its first yield runs now. It
                    // therefore sees only wild4 symbols counted in earlier steps, because this
                    // step's symbols are added just below.
                    StartCoroutine(UpdateExpectationStatus(revealStep, activeExpectations));
                    IsExpecting = true;
                    
                    float firstExpectationEndDelay = AbstractGameController.GetFloatSetting("Grid", "FirstExpectationEndDelay");
                    yield return WaitForSecondsCustom.Get(firstExpectationEndDelay);
                }
                else if (revealStep > expectationValidColumns[0])
                {
                    StartCoroutine(UpdateExpectationStatus(revealStep, activeExpectations));
                }

                // Counts this step's wild4 symbols toward the soaring-wild threshold checked by
                // later steps.
                for (int currentSymbolIndex = 0; currentSymbolIndex < currentStep.Length; currentSymbolIndex++)
                {
                    int index = currentStep[currentSymbolIndex];
                    DE_GridSlotBase slotBase = slots[index] as DE_GridSlotBase;
                    revealedSoaringWildsSlots += slotBase.Symbol == SymbolType.wild4 ? 1 : 0;
                }

                if (IsExpecting)
                {
                    // Not awaited, so columns overlap. Only bonus data adds the
                    // ExpectationColumnInterval pause between them.
                    StartCoroutine(ColumnExpectation_Routine(revealStep, currentStep, expectationValidColumns, activeExpectations));
                    
                    if (currentData.IsBonus)
                    {
                        float columnInterval = AbstractGameController.GetFloatSetting("Grid", "ExpectationColumnInterval");
                        yield return WaitForSecondsCustom.Get(columnInterval);
                    }

                    if (canSpin)
                    {
                        yield return new WaitForSeconds(reelDelay);
                        de_Reels[revealStep].StartSpining(spinSpeed * 4, reelDelay);
                        de_Reels[revealStep].SetLoopStatus(false);
                    }
                }
                else
                {
                    // Outside expectation, the slots use the normal Appear animation, and the
                    // reveal sound and step hook run once for the whole step.
                    for (int currentSymbolIndex = 0; currentSymbolIndex < currentStep.Length; currentSymbolIndex++)
                    {
                        int index = currentStep[currentSymbolIndex];
                        (slots[index] as DE_GridSlotBase).Appear();
                    }

                    if (canSpin)
                    {
                        yield return new WaitForSeconds(reelDelay);
                        de_Reels[revealStep].SetLoopStatus(false);
                    }
                    
                    OnRevealInStep(revealStep, currentStep);
                }

                revealStep++;
            }

            // Waits for the reveal animations still running before expectation ends, so the end
            // event and StopExpect come after every slot is shown.
            yield return waitSymbolsAppearing;

            OnExpectationEndEvent?.Invoke(currentData.IsBonus);

            float endDelay = AbstractGameController.GetFloatSetting("Grid", "ExpectationRevealEndDelay");
            yield return WaitForSecondsCustom.Get(endDelay);

            // Clears expectation on every slot, including any that ColumnExpectation_Routine left
            // expecting.
            for (int i = 0; i < slotsList.Count; i++)
            {
                (slotsList[i] as DE_GridSlot).StopExpect();
            }

            IsExpecting = false;

            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");
            
            InvokeRevealSymbolsInEndedEvent();
        }

        /// <summary>
        /// Reveals one column during expectation. After ExpectationSymbolRevealInDelay it shows the
        /// column's slots without animation and starts expecting slots whose symbol matches an
        /// active expectation. It then stops the slots queued by UpdateExpectationStatus and waits
        /// the rest of ExpectationDuration. For example, a duration of 1.5 and a delay of 0.3 give
        /// waits of 0.3 and then 1.2.
        /// </summary>
        private IEnumerator ColumnExpectation_Routine(int columnStepIndex, int[] columnSteps, List<int> expectationValidColumns, List<ExpectationData> activeExpectations)
        {
            OnColumnExpectationStartEvent?.Invoke(columnStepIndex);

            float expectationDuration = AbstractGameController.GetFloatSetting("Grid", "ExpectationDuration");
            float expectationSymbolRevealInDelay = AbstractGameController.GetFloatSetting("Grid", "ExpectationSymbolRevealInDelay");

            yield return WaitForSecondsCustom.Get(expectationSymbolRevealInDelay);

            for (int i = 0; i < columnSteps.Length; i++)
            {
                int index = columnSteps[i];
                DE_GridSlotBase slot = slots[index] as DE_GridSlotBase;
                slot.AppearRaw();
                slot.SetFocused(false);
                // Called once per slot with the slot's position in the column, so the reveal sound
                // plays for each slot here.
                OnRevealInStep(i, columnSteps);
            }

            for (int i = 0; i < activeExpectations.Count; i++)
            {
                SymbolType symbol = activeExpectations[i].symbol;

                foreach (DE_GridSlot slot in this.GetColumnSlots<DE_GridSlot>(columnStepIndex))
                {
                    if (!slot.isExpecting && slot.Symbol == symbol)
                    {
                        slot.Expect();
                    }
                }
            }

            // Read after the first delay, by which time the UpdateExpectationStatus started in the
            // same step has filled the list.
            foreach (DE_GridSlot slot in slotsToStopExpectation)
            {
                slot.StopExpect();
                slot.SetFocused(false, true);
            }

            yield return WaitForSecondsCustom.Get(expectationDuration 
                - expectationSymbolRevealInDelay);

            // The outer loop repeats once per active expectation, so when none are active no wild4
            // scale effect is stopped in this column.
            for (int i = 0; i < activeExpectations.Count; i++)
            {
                SymbolType symbol = activeExpectations[i].symbol;

                foreach (DE_GridSlot slot in this.GetColumnSlots<DE_GridSlot>(columnStepIndex))
                {
                    if (slot.Symbol == SymbolType.wild4)
                    {
                        slot.StopSoaringWildExpectationScale();
                    }
                }
            }

            OnColumnExpectationEndEvent?.Invoke(columnStepIndex);
        }

        /// <summary>
        /// Adds this column's expectations to the shared list, skipping duplicates. It then drops
        /// the wild expectation once at least 6 wild4 symbols have been revealed. After
        /// UpdateExpectationStatusDelay it starts expecting the slots of the remaining expectations
        /// and unfocuses every slot that isn't expecting.
        /// </summary>
        private IEnumerator UpdateExpectationStatus(int columnStepIndex, List<ExpectationData> activeExpectations)
        {
            // Get column expectations breakers
            ExpectationData[] columnExpectation = GetColumnExpectations(currentData.expectationsData, columnStepIndex);

            // Register active expectations
            if (columnExpectation != null && columnExpectation.Length > 0)
            {
                for (int i = 0; i < columnExpectation.Length; i++)
                {
                    ExpectationData expectationData = columnExpectation[i];

                    if(!activeExpectations.Contains(expectationData))
                    {
                        activeExpectations.Add(expectationData);
                    }
                }
            }

            // Check for soaring wilds expectation breaker
            for (int i = 0; i < activeExpectations.Count; i++)
            {
                ExpectationData expectationData = activeExpectations[i];

                if(expectationData.symbol == SymbolType.wild && revealedSoaringWildsSlots >= 6)
                {
                    // Every slot index except the last one.
                    foreach (DE_GridSlot slot in this.GetGridSlots<DE_GridSlot>(expectationData.slotIndexes.Take(expectationData.slotIndexes.Length - 1).ToArray()))
                    {
                        slotsToStopExpectation.Add(slot);
                    }

                    activeExpectations.Remove(expectationData);
                    // Steps back after the removal so the element that moved into this position is
                    // still checked.
                    i--;
                }
            }

            // Wait and start expectation after regardless if slot symbols are static or symbols are detached
            float seconds = AbstractGameController.GetFloatSetting("Grid", "UpdateExpectationStatusDelay");
            yield return WaitForSecondsCustom.Get(seconds);

            for (int i = 0; i < activeExpectations.Count; i++)
            {
                // Takes every slot index except the last one of each expectation; the last index
                // is the slot that GetExpectationColumnIndexes uses to place the expectation's
                // column.
                foreach (DE_GridSlot slot in this.GetGridSlots<DE_GridSlot>(activeExpectations[i].slotIndexes.Take(activeExpectations[i].slotIndexes.Length - 1).ToArray()))
                {
                    if (!slot.isExpecting)
                    {
                        slot.Expect();
                        
                        // Triggered again for each slot that newly starts expecting.
                        Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("Expectation");
                    }
                }
            }

            foreach (DE_GridSlotBase slot in slotsList)
            {
                if(!slot.isExpecting)
                {
                    slot.SetFocused(false, true);
                }
            }
        }

        /// <summary>
        /// Adds every column from the column of each expectation's last slot through column 4,
        /// without duplicates. For example, last slots in columns 2 and 3 give 2, 3, 4 from the
        /// first and only duplicates from the second, so the result is {2, 3, 4}. With no
        /// expectations the list is empty.
        /// </summary>
        private List<int> GetExpectationColumnIndexes()
        {
            List<int> list = new List<int>();
            for (int i = 0; i < currentData.expectationsData.Length; i++)
            {
                int index = currentData.expectationsData[i].LastIndex;

                for (int j = this.GetSlotColumnRow(index).Item1; j < 5; j++)
                {
                    if (!list.Contains(j))
                    {
                        list.Add(j);
                    }
                }
            }

            list.Sort();
            return list;
        }

        /// <summary>
        /// Plays the whole anticipation (start event, cabinet lights, wait, end event, end delay)
        /// before any symbol is revealed, then reveals step by step. The column interval pause
        /// applies only where WaitForRevealStep allows it.
        /// </summary>
        private IEnumerator RevealInAnticipation_Routine()
        {
            float anticipationStartDelay = AbstractGameController.GetFloatSetting("Grid", "AnticipationStartDelay");
            yield return WaitForSecondsCustom.Get(anticipationStartDelay);

            float anticipationDuration = AbstractGameController.GetFloatSetting("Grid", "AnticipationDuration");
            OnAnticipationStartEvent?.Invoke(anticipationDuration);

            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("Anticipation");

            yield return WaitForSecondsCustom.Get(anticipationDuration);

            OnAnticipationEndEvent?.Invoke();

            float endDelay = AbstractGameController.GetFloatSetting("Grid", "AnticipationEndDelay");
            yield return WaitForSecondsCustom.Get(endDelay);

            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");
            
            InvokeRevealSymbolsInStartedEvent();

            int revealSteps = defaultRevealSlotSteps.Length;
            int revealStep = 0;
            while (revealStep < revealSteps)
            {
                int[] currentStep = defaultRevealSlotSteps[revealStep];

                if (canSpin)
                {
                    yield return new WaitForSeconds(reelDelay);
                    de_Reels[revealStep].SetLoopStatus(false);
                }

                for (int currentSymbolIndex = 0; currentSymbolIndex < currentStep.Length; currentSymbolIndex++)
                {
                    int index = currentStep[currentSymbolIndex];
                    DE_GridSlot slot = slots[index] as DE_GridSlot;
                    // Reassigned per slot just before Appear, so the reveal-in animation uses the
                    // grid's current behaviour.
                    slot.GetSlotSymbol<DE_GridSlotSymbolBase>().revealInAnimationBehaviour =
                        revealInAnimationBehaviour;
                    slot.Appear();
                }

                OnRevealInStep(revealStep, currentStep);
                if (WaitForRevealStep(revealStep, defaultRevealSlotSteps))
                {
                    float seconds = AbstractGameController.GetFloatSetting("Grid", "RevealInColumnInterval");
                    yield return WaitForSecondsCustom.Get(seconds);
                }

                revealStep++;
            }

            yield return waitSymbolsAppearing;
            // Adds the end delay only when the spin pays or has a collectable.
            if (currentData.totalPrize > 0 || currentData.hasCollectable) 
            {
                float seconds = AbstractGameController.GetFloatSetting("Grid", "RevealInEndDelay");
                yield return WaitForSecondsCustom.Get(seconds);
            }
            
            InvokeRevealSymbolsInEndedEvent();
        }

        protected override void OnRevealInStep(int stepsIndex, int[] steps)
        {
            base.OnRevealInStep(stepsIndex, steps);

            Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_reveal_in");
        }

        private void PlayRevealOutSfx()
        {
            Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_reveal_out");
        }

        public void ResetGridSymbols()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                slots[i].SetSymbol(startingSymbols[i]);
            }
        }
        
        public void PlayIdleBreaker()
        {
            // Draws random slots until one has an idle breaker and differs from the last one
            // played, with at most 50 redraws. If the draws run out, the breaker plays on the last
            // slot drawn whatever the result.
            DE_GridSlot randomSlot = slots.GetRandom() as DE_GridSlot;
            
            bool symbolHasIdleBreaker = randomSlot.SymbolHasIdleAnimationBreaker();
            
            // Retry 50 times to get a new symbol if:
            //  - Chosen symbol doesn't have an idle breaker OR
            //  - If the chosen symbol is the same as the last one
            for (int failSafe = 50; (!symbolHasIdleBreaker || lastIdleBreakerPlayedSymbol == randomSlot) && failSafe > 0; symbolHasIdleBreaker = randomSlot.SymbolHasIdleAnimationBreaker())
            {
                failSafe--;
                randomSlot = slots.GetRandom() as DE_GridSlot;
            }
            
            // Set Random
            lastIdleBreakerPlayedSymbol = randomSlot;
            
            randomSlot.PlayIdleBreaker();
        }
        
        public void PlayIdleBreakerForAll()
        {
            foreach (DE_GridSlot slot in slots)
            {
                slot.PlayIdleBreaker();
            }
        }

        public override void SetRevealToEndState(SymbolType[] symbols, Action onEndReveal)
        {
            // After the base call, each slot in the reveal steps takes its entry from symbols,
            // indexed by slot index, and is shown at once without the reveal animation.
            base.SetRevealToEndState(symbols, onEndReveal);

            for (int i = 0; i < defaultRevealSlotSteps.Length; i++)
            {
                foreach (int index in defaultRevealSlotSteps[i])
                {
                    SymbolType symbol = symbols[index];

                    slotsList[index].SetSymbol(symbol);
                    slotsList[index].AppearRaw();
                }
            }
        }

        protected override SlotSymbolAnimationBehaviour GetSlotAnimationInBehaviour()
        {
            if (IsGoldMode)
            {
                return revealInExtremeAnimationBehaviour;
            }
            
            return base.GetSlotAnimationInBehaviour();
        }
        
        protected override float GetRevealInColumnInterval()
        {
            if (IsGoldMode)
            {
                return AbstractGameController.GetFloatSetting("Grid", "RevealInGoldColumnInterval");
            }
            
            return base.GetRevealInColumnInterval();
        }
    }
}
