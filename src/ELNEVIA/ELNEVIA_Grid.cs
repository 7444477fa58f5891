/*
 * Drives how the slot grid reveals its symbols, and the expectation and anticipation effects
 * around that reveal. RevealIn_Routine first hands each slot symbol the grid's animation
 * behaviours. When the data has an expectation, it then runs a stepped reveal. From the first
 * expectation column on, each step starts UpdateExpectationStatus and ColumnExpectation_Routine as
 * concurrent coroutines. These share the active expectation list, slotsToStopExpectation,
 * revealedSoaringWildsSlots and IsExpecting. Other paths show ticket results (OnTicketArrival),
 * snap the grid to an end state, restore starting symbols and play idle breakers. Start must run
 * before ChangeRevealCurves, because it caches the base-game reveal values that
 * ChangeRevealCurves(true) puts back.
 */
using _Core._Scripts;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using _Core._Scripts.Utility;
using SlotsGame.SharedResources;

namespace ELNEVIA
{
    public class ELNEVIA_Grid : ELNEVIA_GridBase<ELNEVIA_GridSlotBase>
    {
        /// <summary>
        /// Assigned to every slot symbol at the start of each RevealIn_Routine, together with the
        /// grid's reveal-in and reveal-out behaviours.
        /// </summary>
        [SerializeField] private ELNEVIA_ExpectationAnimationBehaviour expectationAnimationBehaviour;
        [SerializeField] private SlotSymbolAnimationBehaviour revealInExtremeAnimationBehaviour;


        /// <summary>
        /// Swapped onto the reveal-out behaviour by ChangeRevealCurves(false); the base-game curve
        /// comes back from the value cached in Start.
        /// </summary>
        [SerializeField] private AnimationCurve collectorCoinRevealOutAnimationCurve;
        /// <summary>
        /// Cached from the live behaviours in Start so ChangeRevealCurves(true) can restore them
        /// after they have been overwritten.
        /// </summary>
        private float baseGameRevealInAnimationBounceTime;
        private AnimationCurve baseGameRevealOutAnimationCurve;

        /// <summary>
        /// Set once the expectation reveal reaches its first expectation column; from then on each
        /// step's slots appear through ColumnExpectation_Routine instead of directly.
        /// </summary>
        private bool IsExpecting;

        public bool bypassAnticipation;
        public bool bypassExpectation;

        /// <summary>
        /// Counts ES slots revealed so far in the current expectation reveal; reset at its start
        /// and read by UpdateExpectationStatus, where 6 or more retires SW expectations.
        /// </summary>
        private int revealedSoaringWildsSlots;

        /// <summary>
        /// Filled by UpdateExpectationStatus and consumed by ColumnExpectation_Routine; cleared at
        /// every reveal step before that step's status update starts.
        /// </summary>
        private List<ELNEVIA_GridSlot> slotsToStopExpectation = new List<ELNEVIA_GridSlot>();

        /// <summary>
        /// The start event receives the sorted column list from GetExpectationColumnIndexes; the
        /// end event receives whether the current data is a bonus.
        /// </summary>
        public event Action<List<int>> OnExpectationStartEvent;
        public event Action<bool> OnExpectationEndEvent;
        public event Action<int> OnColumnExpectationStartEvent;
        public event Action<int> OnColumnExpectationEndEvent;
        public event Action<float> OnAnticipationStartEvent;
        public event Action OnAnticipationEndEvent;

        #region Unity Methods

        /// <summary>
        /// Hooks the reveal-out sound and the prize display to the reveal events, then puts the
        /// starting symbols back on the grid.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            OnRevealSymbolsOutStartedEvent += PlayRevealOutSfx;
            OnRevealSymbolsInStartedEvent += SetSymbolValues;
            ResetGridSymbols();

            // Read only after base.Start; ChangeRevealCurves(false) must not run before this, or
            // the overwritten values would be cached as the base-game ones.
            baseGameRevealInAnimationBounceTime = revealInAnimationBehaviour.OverShootDuration;
            baseGameRevealOutAnimationCurve = revealOutAnimationBehaviour.Curve;
        }


        #endregion

        /// <summary>
        /// Without symbol values every slot shows a prize of 0. Otherwise slot i is highlighted
        /// with symbolValues[i], so that array needs at least slotsList.Count entries. This runs
        /// from the reveal-in started event and once per slot in TicketReveal_Routine.
        /// </summary>
        protected virtual void SetSymbolValues()
        {
            if (!currentData.hasSymbolValues)
            {
                for (int i = 0; i < slotsList.Count; i++)
                {
                    (slotsList[i] as ELNEVIA_GridSlot).ShowPrize(0);
                }
                return;
            }

            for (int i = 0; i < slotsList.Count; i++)
            {
                (slotsList[i] as ELNEVIA_GridSlot).HighlightSlot(currentData.symbolValues[i]);
            }
        }

        /// <summary>
        /// Calls SetFocused(true, false) on every slot; OnTicketArrival uses it to undo the
        /// unfocusing left by a previous expectation before the ticket reveal.
        /// </summary>
        public void SetFocusedReset()
        {
            for (int i = 0; i < slotsList.Count; i++)
            {
                (slotsList[i] as ELNEVIA_GridSlot).SetFocused(true, false);
            }
        }

        /// <summary>
        /// Sorting order is reset by rebuilding the slot collection.
        /// </summary>
        public void ResetSortingOrder()
        {
            AssembleSlots();
        }

        protected override void AssembleSlots()
        {
            // Empties slots before the base class repopulates it.
            slots.Clear();
            base.AssembleSlots();
        }

        /// <summary>
        /// true restores the cached bounce time and curve. false sets the overshoot duration to 0
        /// and uses the collector coin curve. The new values take effect on slot symbols at the
        /// next RevealIn_Routine or ticket reveal, which copy the behaviours onto them.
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

        protected override IEnumerator RevealIn_Routine()
        {
            Debug.Log("RevealIn_Routine");
            ELNEVIA_GridData currentData = this.GetCurrentData<ELNEVIA_GridData>();
            bool eventHasAnticipation = currentData.hasAnticipation;
            bool eventHasExpectation = currentData.hasExpectation;
            eventHasAnticipation = false;
            // Every slot symbol gets the grid's current expectation, reveal-in and reveal-out
            // behaviours, so curves chosen by ChangeRevealCurves apply to this reveal.
            for (int i = 0; i < slots.Count; i++)
            {
                ELNEVIA_GridSlotSymbol fg2GridSlotSymbol = slots[i].GetSlotSymbol<ELNEVIA_GridSlotSymbol>();
                fg2GridSlotSymbol.expectationAnimationBehaviour = expectationAnimationBehaviour;
                fg2GridSlotSymbol.revealInAnimationBehaviour = revealInAnimationBehaviour;
                fg2GridSlotSymbol.revealOutAnimationBehaviour = revealOutAnimationBehaviour;

            }

            if (eventHasExpectation && !eventHasAnticipation) //If has Anticipation has to run before Expectation
            {
                yield return RevealInExpectation_Routine();
            }
            else if (eventHasAnticipation)
            {
                yield return RevealInAnticipation_Routine();
            }

            // The base reveal runs only after the expectation or anticipation routine has
            // finished, and not at all in Cheat input mode.
            if ((Singleton<AbstractGameController>.Instance as FG2GameController).SelectedInputMode != InputMode.Cheat)
            {
                yield return base.RevealIn_Routine();
            }
        }

        #region Expectation

        /// <summary>
        /// Steps through defaultRevealSlotSteps and compares each step index with column indexes,
        /// so step n is treated as column n. Example with expectation columns [2,3,4]: steps 0 and
        /// 1 appear directly with OnRevealInStep. At step 2 the start event fires, the status
        /// update starts, IsExpecting becomes true, and FirstExpectationEndDelay is waited. Steps 2
        /// to 4 are then revealed by ColumnExpectation_Routine.
        /// </summary>
        private IEnumerator RevealInExpectation_Routine()
        {
            IsExpecting = false;
            revealedSoaringWildsSlots = 0;

            int revealSteps = defaultRevealSlotSteps.Length;
            List<int> expectationValidColumns = GetExpectationColumnIndexes();

            List<ExpectationData> activeExpectations = new List<ExpectationData>();

            // Fired once before any step; through the handler registered in Start this also
            // applies the symbol values.
            InvokeRevealSymbolsInStartedEvent();
            for (int revealStep = 0; revealStep < revealSteps; revealStep++)
            {

                int[] currentStep = defaultRevealSlotSteps[revealStep];

                // elnevia_Reels is indexed by reveal step, so there must be one reel per step; each
                // reel stops looping just before its column is revealed.
                if (canSpin)
                {
                    // Each reel stops looping and reelDelay passes before its column is revealed.
                    elnevia_Reels[revealStep].SetLoopStatus(false);
                    yield return new WaitForSeconds(reelDelay);
                }

                // Unity runs a started coroutine up to its first yield at once, so
                // UpdateExpectationStatus refills this list within this same step.
                // ColumnExpectation_Routine reads it only after its reveal-in delay.
                slotsToStopExpectation.Clear();
                if (expectationValidColumns[0] == revealStep)
                {

                    OnExpectationStartEvent(expectationValidColumns);

                    StartCoroutine(UpdateExpectationStatus(revealStep, activeExpectations));
                    IsExpecting = true;

                    float expectationStartDelay = AbstractGameController.GetFloatSetting("Grid", "FirstExpectationEndDelay");
                    yield return WaitForSecondsCustom.Get(expectationStartDelay); //Delays the staring of the expectation
                }
                else if (revealStep > expectationValidColumns[0])
                {
                    StartCoroutine(UpdateExpectationStatus(revealStep, activeExpectations));
                }

                for (int i = 0; i < currentStep.Length; i++)
                {
                    int slotIndex = currentStep[i];
                    ELNEVIA_GridSlotBase slot = slots[slotIndex] as ELNEVIA_GridSlotBase;
                    // Counted after this step's UpdateExpectationStatus has already run its part
                    // before its first yield, so the SW check there sees only ES slots from
                    // earlier steps.
                    revealedSoaringWildsSlots += slot.Symbol == SymbolType.ES ? 1 : 0;
                }

                if (IsExpecting)
                {
                    // The column routine is not awaited. Only bonus data waits
                    // ExpectationColumnInterval between columns; otherwise the next step follows
                    // at once, or after reelDelay when canSpin.
                    StartCoroutine(ColumnExpectation_Routine(revealStep, currentStep, expectationValidColumns, activeExpectations));

                    if (currentData.IsBonus)
                    {
                        float columnInterval = AbstractGameController.GetFloatSetting("Grid", "ExpectationColumnInterval"); //Adds a delay between reels for the expectation
                        yield return WaitForSecondsCustom.Get(columnInterval);
                    }
                }
                else
                {
                    for (int i = 0; i < currentStep.Length; i++)
                    {
                        int slotIndex = currentStep[i];
                        ELNEVIA_GridSlotBase slot = slots[slotIndex] as ELNEVIA_GridSlotBase;
                        slot.Appear();
                    }

                    OnRevealInStep(revealStep, currentStep);
                }
            }


            yield return waitSymbolsAppearing;
            OnExpectationEndEvent?.Invoke(currentData.IsBonus);
            // After the end event and ExpectationRevealEndDelay, expectation is stopped on every
            // slot, not only the expecting ones.
            yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "ExpectationRevealEndDelay")); //Adds an extra delay before the end of the reveal animations
            //Resets the Slots Expectation
            for (int i = 0; i < slotsList.Count; i++)
            {
                (slotsList[i] as ELNEVIA_GridSlot).StopExpect();
            }

            IsExpecting = false;

            // Lights go back to idle after the expectation path has run.
            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");
            InvokeRevealSymbolsInEndedEvent();
        }

        /// <summary>
        /// Fires the column start event, waits ExpectationSymbolRevealInDelay, then shows the
        /// column's slots with AppearRaw, unfocused. Slots matching an active expectation symbol
        /// start expecting, and slots queued in slotsToStopExpectation are stopped and unfocused.
        /// The routine then waits out the rest of ExpectationDuration and stops the ES scale effect
        /// before firing the column end event.
        /// </summary>
        private IEnumerator ColumnExpectation_Routine(int columnStepIndex, int[] columnSteps, List<int> expectationValidColumns,
            List<ExpectationData> activeExpectations)
        {
            OnColumnExpectationStartEvent?.Invoke(columnStepIndex);

            float expectationDuration = AbstractGameController.GetFloatSetting("Grid", "ExpectationDuration");
            float expectationSymbolRevealInDelay = AbstractGameController.GetFloatSetting("Grid", "ExpectationSymbolRevealInDelay");
            yield return WaitForSecondsCustom.Get(expectationSymbolRevealInDelay);

            for (int i = 0; i < columnSteps.Length; i++)
            {
                int slotIndex = columnSteps[i];
                ELNEVIA_GridSlotBase slot = slots[slotIndex] as ELNEVIA_GridSlotBase;
                slot.AppearRaw();
                slot.SetFocused(false, false);
                OnRevealInStep(i, columnSteps);
            }

            #region Expectation

            for (int i = 0; i < activeExpectations.Count; i++)
            {
                SymbolType symbol = activeExpectations[i].symbol;

                List<ELNEVIA_GridSlot> columnSlotsWithSymbol = this.GetColumnSlots<ELNEVIA_GridSlot>(columnStepIndex);
                foreach (ELNEVIA_GridSlot gridSlot in columnSlotsWithSymbol)
                {
                    // The isExpecting check keeps a slot that is already expecting from being
                    // restarted.
                    if (!gridSlot.isExpecting && gridSlot.Symbol == symbol)
                    {
                        gridSlot.Expect();
                    }
                }
            }

            foreach (ELNEVIA_GridSlot gridSlot in slotsToStopExpectation)
            {
                gridSlot.StopExpect();
                gridSlot.SetFocused(false, true);
            }

            #endregion


            #region Wild Expectation

            // Waits the rest of the duration; with ExpectationDuration 2 and the reveal-in delay
            // 0.5 this is 1.5 s, so the column end event comes about 2 s after the start event.
            yield return WaitForSecondsCustom.Get(expectationDuration - expectationSymbolRevealInDelay);

            for (int i = 0; i < activeExpectations.Count; i++)
            {
                List<ELNEVIA_GridSlot> columnSlotsWithSymbol = this.GetColumnSlots<ELNEVIA_GridSlot>(columnStepIndex);
                SymbolType symbol = activeExpectations[i].symbol;
                foreach (ELNEVIA_GridSlot gridSlot in columnSlotsWithSymbol)
                {
                    if (gridSlot.Symbol == SymbolType.ES)
                    {
                        gridSlot.StopSoaringWildExpectationScale();
                    }
                }

            }
            #endregion



            OnColumnExpectationEndEvent?.Invoke(columnStepIndex);
        }

        /// <summary>
        /// Replaces the grid data and symbols, restores focus, then starts the ticket reveal
        /// without waiting for it.
        /// </summary>
        internal void OnTicketArrival(AbstractGridData data)
        {
            currentData = data;
            SetSymbols(currentData.symbols);
            SetFocusedReset();

            StartCoroutine(TicketReveal_Routine());
        }

        /// <summary>
        /// Merges this column's expectations into the shared list, skipping ones already present.
        /// Once 6 or more ES slots have been revealed, it retires every SW expectation and queues
        /// its slots for stopping. After UpdateExpectationStatusDelay it makes the remaining
        /// expectations' slots expect. It then unfocuses every slot that is not expecting.
        /// </summary>
        private IEnumerator UpdateExpectationStatus(int columnStepIndex, List<ExpectationData> activeExpectations)
        {
            ExpectationData[] columnExpectations = GetColumnExpectations(currentData.expectationsData, columnStepIndex);

            //Adds the column expectations to the active Expectation List
            if (columnExpectations != null && columnExpectations.Length > 0)
            {
                for (int i = 0; i < columnExpectations.Length; i++)
                {
                    ExpectationData currentExpectation = columnExpectations[i];
                    if (!activeExpectations.Contains(currentExpectation))
                    {
                        activeExpectations.Add(currentExpectation);
                    }
                }
            }

            for (int i = 0; i < activeExpectations.Count; i++)
            {
                ExpectationData currentExpectation = activeExpectations[i];
                if (currentExpectation.symbol == SymbolType.SW && revealedSoaringWildsSlots >= 6)
                {
                    // Take(Length - 1) leaves out the final index; for slotIndexes of length 4
                    // only the first 3 slots are queued.
                    ELNEVIA_GridSlot[] expectationSlots = this.GetGridSlots<ELNEVIA_GridSlot>(currentExpectation.slotIndexes.Take(currentExpectation.slotIndexes.Length - 1).ToArray());
                    foreach (ELNEVIA_GridSlot gridSlot in expectationSlots)
                    {
                        slotsToStopExpectation.Add(gridSlot);
                    }

                    // Remove the last SoaringWILD from the expectation list
                    activeExpectations.Remove(currentExpectation);
                    // Steps back after the removal so the element that moved into this position is
                    // not skipped.
                    i--;
                }
            }

            yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "UpdateExpectationStatusDelay"));
            for (int i = 0; i < activeExpectations.Count; i++)
            {
                ELNEVIA_GridSlot[] expectationSlots = this.GetGridSlots<ELNEVIA_GridSlot>(activeExpectations[i].slotIndexes.Take(activeExpectations[i].slotIndexes.Length - 1).ToArray());
                foreach (ELNEVIA_GridSlot gridSlot in expectationSlots)
                {
                    if (!gridSlot.isExpecting)
                    {
                        gridSlot.Expect();
                        
                        // Played again for every slot that newly starts expecting in this pass.
                        Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("Expectation");
                    }
                }
            }

            // Slots outside any expectation are dimmed, including ones not yet revealed.
            foreach (ELNEVIA_GridSlotBase expectationSlot in slotsList)
            {
                if (!expectationSlot.isExpecting)
                {
                    expectationSlot.SetFocused(false, true);
                }
            }

        }

        /// <summary>
        /// Gets all the column Indexes that have an Expectation
        /// </summary>
        /// <returns></returns>
        private List<int> GetExpectationColumnIndexes()
        {
            // For each expectation it takes the column of LastIndex and adds that column and every
            // later one up to column 4, skipping duplicates. Example: LastIndex values in columns
            // 3 and 2 give [3,4] and then [2], sorted to [2,3,4].
            List<int> expectationIndexes = new List<int>();

            for (int expectationIndex = 0; expectationIndex < currentData.expectationsData.Length; expectationIndex++)
            {
                int lastIndex = currentData.expectationsData[expectationIndex].LastIndex;
                int slotStartIndex = this.GetSlotColumnRow(lastIndex).Item1;

                for (int i = slotStartIndex; i < 5; i++)
                {
                    if (!expectationIndexes.Contains(i))
                    {
                        expectationIndexes.Add(i);
                    }
                }
            }

            expectationIndexes.Sort();
            return expectationIndexes;
        }



        #endregion

        #region Anticipation

        /// <summary>
        /// Waits AnticipationStartDelay, then raises the start event with AnticipationDuration and
        /// holds anticipation lights for that long. After the end event and AnticipationEndDelay
        /// the lights return to idle. A plain stepped reveal follows.
        /// </summary>
        private IEnumerator RevealInAnticipation_Routine()
        {
            yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "AnticipationStartDelay"));
            float anticipationDuration = AbstractGameController.GetFloatSetting("Grid", "AnticipationDuration");
            OnAnticipationStartEvent?.Invoke(anticipationDuration);

            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("Anticipation");
            yield return WaitForSecondsCustom.Get(anticipationDuration);

            OnAnticipationEndEvent?.Invoke();

            yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "AnticipationEndDelay"));
            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");


            InvokeRevealSymbolsInStartedEvent();
            int revealSteps = defaultRevealSlotSteps.Length;
            for (int revealStep = 0; revealStep < revealSteps; revealStep++)
            {

                int[] currentStep = defaultRevealSlotSteps[revealStep];

                if (canSpin)
                {
                    elnevia_Reels[revealStep].SetLoopStatus(false);
                    yield return new WaitForSeconds(reelDelay);
                }

                for (int i = 0; i < currentStep.Length; i++)
                {
                    int slotIndex = currentStep[i];
                    AbstractGridSlot slot = slots[slotIndex] as ELNEVIA_GridSlot;
                    // Each slot gets the current reveal-in behaviour just before it appears.
                    slot.GetSlotSymbol<ELNEVIA_GridSlotSymbolBase>().revealInAnimationBehaviour = revealInAnimationBehaviour;

                    slot.Appear();
                }

                OnRevealInStep(revealStep, currentStep);

                // WaitForRevealStep decides whether RevealInColumnInterval is waited before the
                // next step.
                if (WaitForRevealStep(revealStep, defaultRevealSlotSteps))
                {
                    yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "RevealInColumnInterval"));
                }

            }

            yield return waitSymbolsAppearing;

            // The extra end delay applies only when there is a prize or a collectable.
            if (currentData.totalPrize > 0 || currentData.hasCollectable)
            {
                yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "RevealInEndDelay")); //Adds an extra delay before the end of the reveal animations
            }

            InvokeRevealSymbolsInEndedEvent();
        }

        #endregion
        /// <summary>
        /// Adds the reveal-in sound to every reveal step, including steps revealed by
        /// ColumnExpectation_Routine.
        /// </summary>
        protected override void OnRevealInStep(int stepsIndex, int[] steps)
        {
            base.OnRevealInStep(stepsIndex, steps);
            Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_reveal_in");
        }

        /// <summary>
        /// Registered in Start on the reveal-out started event.
        /// </summary>
        private void PlayRevealOutSfx()
        {
            Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_reveal_out");
        }


        /// <summary>
        /// The slot used last time, so the next PlayIdleBreaker picks a different one.
        /// </summary>
        private ELNEVIA_GridSlot lastIdleBreakerPlayedSymbol;

        /// <summary>
        /// Puts startingSymbols[i] on slot i, so startingSymbols needs at least slots.Count
        /// entries; called from Start.
        /// </summary>
        public void ResetGridSymbols()

        {
            for (int i = 0; i < slots.Count; i++)
            {
                slots[i].SetSymbol(startingSymbols[i]);
            }
        }

        /// <summary>
        /// Based on a random slot, Chooses slot to play the Idle Breaker and only plays if this slot has an idle breaker
        /// Done this way for better randomization
        /// </summary>
        public void PlayIdleBreaker()
        {
            // Rerolls while the slot has no idle breaker or is the last one used. After 50 rerolls
            // the current pick plays even if it fails both checks, so the loop always ends.
            ELNEVIA_GridSlot slot = slots.GetRandom() as ELNEVIA_GridSlot;
            bool slotHasIdleBreaker = slot.SymbolHasIdleAnimationBreaker();

            int sequenceLimit = 50;
            while ((!slotHasIdleBreaker || lastIdleBreakerPlayedSymbol == slot) && sequenceLimit > 0) //Should always have an idle breaker and another than the last played one
            {
                sequenceLimit--;
                slot = slots.GetRandom() as ELNEVIA_GridSlot;
                slotHasIdleBreaker = slot.SymbolHasIdleAnimationBreaker();
            }

            lastIdleBreakerPlayedSymbol = slot;
            slot.PlayIdleBreaker();
        }

        /// <summary>
        /// Plays on every slot at once, ignoring lastIdleBreakerPlayedSymbol.
        /// </summary>
        public void PlayIdleBreakerForAll()
        {
            foreach (ELNEVIA_GridSlot slot in this.slots)
            {
                slot.PlayIdleBreaker();
            }
        }

        /// <summary>
        /// After the base call, each slot listed in the reveal steps gets symbols[slotIndex] and is
        /// shown with AppearRaw, so symbols must be indexed like slotsList.
        /// </summary>
        public override void SetRevealToEndState(SymbolType[] symbols, Action onEndReveal)
        {
            base.SetRevealToEndState(symbols, onEndReveal);

            for (int revealStep = 0; revealStep < defaultRevealSlotSteps.Length; revealStep++)
            {

                int[] currentStep = defaultRevealSlotSteps[revealStep];

                for (int i = 0; i < currentStep.Length; i++)
                {
                    int slotIndex = currentStep[i];
                    SymbolType symbolType = symbols[slotIndex];
                    slotsList[slotIndex].SetSymbol(symbolType);
                    slotsList[slotIndex].AppearRaw();
                }
            }
        }

        /// <summary>
        /// With null data nothing happens, and EndReveal is not called. Otherwise every reel stops
        /// looping, and after 0.1 s each slot gets the reveal-in behaviour. The steps then appear
        /// 0.1 s apart, and EndReveal follows a final 1 s wait.
        /// </summary>
        private IEnumerator TicketReveal_Routine()
        {
            if (currentData != null)
            {
                foreach (ELNEVIA_Reel elnevia_Reel in elnevia_Reels)
                {
                    elnevia_Reel.SetLoopStatus(false);
                }

                yield return WaitForSecondsCustom.Get(0.1f);

                for (int i = 0; i < slots.Count; i++)
                {
                    AbstractGridSlot slot = slots[i];
                    slot.GetSlotSymbol<ELNEVIA_GridSlotSymbol>().revealInAnimationBehaviour = revealInAnimationBehaviour;
                }

                for (int revealStep = 0; revealStep < defaultRevealSlotSteps.Length; revealStep++)
                {

                    int[] currentStep = defaultRevealSlotSteps[revealStep];

                    for (int i = 0; i < currentStep.Length; i++)
                    {
                        int slotIndex = currentStep[i];
                        slotsList[slotIndex].Appear( true);
                        // SetSymbolValues refreshes all slots on each call, so here it repeats
                        // once for every slot revealed.
                        SetSymbolValues();

                    }
                    yield return WaitForSecondsCustom.Get(0.1f);
                }

                yield return WaitForSecondsCustom.Get(1f);
                EndReveal();
            }

        }

    }

}
