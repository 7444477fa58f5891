/*
 * Drives the slot grid's reveal sequence. It gives each symbol the grid's reveal animations, hands
 * feeder-collector symbols to the collector after reveal-in, and plays a column's reveal sound
 * only while that column holds fewer locked coin symbols than its current height. Two other
 * reveal-in coroutines stage expectation and anticipation. The expectation path treats each reveal
 * step as a column, and UpdateExpectationStatus and ColumnExpectation_Routine share
 * activeExpectations, slotsToStopExpectation and revealedSoaringWildsSlots. Reveal-out rebuilds
 * the collected counts that OnRevealInStep later reads. A server ticket failure restores
 * startingSymbols after a delay and re-enables the button bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts.Utility;
using SlotsGame.SharedResources;
using ScriptsSharedByGames.Utils;
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFGrid : BFGridBase<BFGridSlotBase>
    {
        /// <summary>
        /// Indexed by slot position, so it needs at least as many entries as there are slots:
        /// ResetGridSymbols and the failure reset both read startingSymbols[i] for every slot.
        /// </summary>
        public List<SymbolType> startingSymbols = new();
        
        /// <summary>
        /// Raised with the sorted list of expectation columns when the first of them is reached.
        /// </summary>
        public Action<List<int>> OnExpectationStartEvent;
        /// <summary>
        /// Raised once all columns are revealed on the expectation path, with whether the round is
        /// a bonus.
        /// </summary>
        public Action<bool> OnExpectationEndEvent;

        /// <summary>
        /// Receives the reveal step index, which this class also uses as the column index.
        /// </summary>
        public Action<int> OnColumnExpectationStartEvent;
        public Action<int> OnColumnExpectationEndEvent;

        /// <summary>
        /// Receives the anticipation duration setting, so listeners can match its length.
        /// </summary>
        public Action<float> OnAnticipationStartEvent;
        public Action OnAnticipationEndEvent;

        [SerializeField] protected BFExpectationAnimationBehaviour expectationAnimationBehaviour;
        [SerializeField] protected AnimationCurve collectorCoinRevealOutAnimationCurve;

        [SerializeField] protected BFFeederCollector m_FeederCollector;
        /// <summary>
        /// Any revealed symbol in this set is handed to m_FeederCollector together with its slot
        /// index after reveal-in.
        /// </summary>
        [SerializeField] protected SymbolType[] m_FeederCollectorSymbols;

        /// <summary>
        /// Used twice by the failure reset: once before restoring symbols and again before
        /// re-enabling the buttons.
        /// </summary>
        [SerializeField] protected float gridResetDelay;

        public bool bypassAnticipation;

        public bool bypassExpectation;

        /// <summary>
        /// Captured in Start, so ChangeRevealCurves(true) can restore the base-game values after
        /// the collector-coin settings replaced them.
        /// </summary>
        protected float baseGameRevealInAnimationBounceTime;

        protected AnimationCurve baseGameRevealOutAnimationCurve;

        protected bool IsExpecting;

        /// <summary>
        /// Counts wild4 symbols revealed so far on the expectation path. Six or more drops wild
        /// expectations.
        /// </summary>
        protected int revealedSoaringWildsSlots;

        /// <summary>
        /// Per-column capacity compared against collected. IncrementColumnHeight raises an entry
        /// and ResetColumnHeights restores these defaults. Example: column 2 starts at 4.
        /// </summary>
        private int[] m_ColumnHeights = { 3, 5, 4, 5, 3 };
        private readonly int[] m_ColumnHeightsDefault = {3, 5, 4, 5, 3};

        /// <summary>
        /// Fixed pause between the end of the base reveal and feeder collection. One instance is
        /// reused on every spin.
        /// </summary>
        readonly WaitForSeconds m_WaitForSpinFinish = new (0.15f);
        
        //Needed to keep track of expectation
        readonly List<BFGridSlot> slotsToStopExpectation = new();

        /// <summary>
        /// One count per column of enabled slots showing a locked coin symbol. It is sized for five
        /// columns, so bounds.x and the number of reveal steps must not exceed five.
        /// </summary>
        protected readonly int[] collected = new int[5];

        Coroutine gridResetRoutine;

        /// <summary>
        /// The last slot given an idle breaker, kept so the same slot isn't picked twice in a row.
        /// </summary>
        protected BFGridSlot lastIdleBreakerPlayedSymbol;

        /// <summary>
        /// There is no bounds check, so colIndex must be between 0 and 4.
        /// </summary>
        public virtual void IncrementColumnHeight(int colIndex)
        {
            m_ColumnHeights[colIndex]++;
        }

        public virtual void ResetColumnHeights()
        {
            // Clones the defaults so later increments change a copy and leave the defaults intact.
            m_ColumnHeights = (int[])m_ColumnHeightsDefault.Clone();
        }

        protected override void Start()
        {
            base.Start();

            OnRevealSymbolsOutStartedEvent += PlayRevealOutSfx;
            
            //Init from current, set new for subsequent spins.
            ResetGridSymbols();

            // Read after base.Start so the base-game overshoot and curve can be restored after the
            // collector-coin values replace them.
            baseGameRevealInAnimationBounceTime = revealInAnimationBehaviour.OverShootDuration;
            baseGameRevealOutAnimationCurve = revealOutAnimationBehaviour.Curve;

            // This is a static event, so OnDestroy removes the handler to stop a destroyed grid
            // from being reset.
            BFGameController.OnServerTicketFail += SetInitSymbol;
        }

        private void OnDestroy()
        {
            BFGameController.OnServerTicketFail -= SetInitSymbol;
        }

        void SetInitSymbol()
        {
            // Stopping the previous routine means repeated failures restart the delay instead of
            // running overlapping resets.
            if (gridResetRoutine != null)
            {
                StopCoroutine(gridResetRoutine);
            }

            gridResetRoutine = StartCoroutine(GridReset());

            IEnumerator GridReset()
            {
                yield return new WaitForSeconds(gridResetDelay);

                for (var i = 0; i < slots.Count; i++)
                {
                    slots[i].SetSymbol(startingSymbols[i]);
                    slots[i].ResetAnimation();
                    // Puts the symbol back at the slot origin in case an animation moved it.
                    slots[i].SlotSymbol.transform.localPosition = Vector3.zero;
                }

                yield return new WaitForSeconds(gridResetDelay);

                // The buttons come back only after the second delay, once the restored symbols are
                // in place.
                MainButtonBar.instance.ToggleButtons(true);
            }
        }

        /// <summary>
        /// true restores the values captured in Start. false removes the reveal-in overshoot and
        /// uses the collector-coin reveal-out curve.
        /// </summary>
        public void ChangeRevealCurves(bool enableBaseGameCurve)
        {
            if (enableBaseGameCurve)
            {
                revealInAnimationBehaviour.OverShootDuration = baseGameRevealInAnimationBounceTime;
                revealOutAnimationBehaviour.Curve = baseGameRevealOutAnimationCurve;
            }
            else
            {
                //reveal in
                revealInAnimationBehaviour.OverShootDuration = 0;

                //reveal out
                revealOutAnimationBehaviour.Curve = collectorCoinRevealOutAnimationCurve;
            }
        }

        protected override IEnumerator RevealIn_Routine()
        {
            _ = this.GetCurrentData<BFGridData>().hasAnticipation;
            _ = this.GetCurrentData<BFGridData>().hasExpectation;
            
            // Copies the grid's current behaviours, which ChangeRevealCurves may have swapped,
            // into every symbol before the base reveal runs.
            for (int i = 0; i < slots.Count; i++)
            {
                var symbol = slots[i].GetSlotSymbol<BFGridSlotSymbol>();
                symbol.revealInAnimationBehaviour = revealInAnimationBehaviour;
                symbol.revealOutAnimationBehaviour = revealOutAnimationBehaviour;
            }

            yield return base.RevealIn_Routine();
            
            //Need to validate collector symbols before
            for (int i = 0; i < currentData.symbols.Length; i++)
            {
                // Runs after the base reveal so the symbols are final. Matching slots are queued
                // on the feeder collector by index.
                if (currentData.symbols[i].In(m_FeederCollectorSymbols))
                {
                    m_FeederCollector.AddSlotToCollect(i, slots[i] as BFGridSlot);
                }
            }

            yield return m_WaitForSpinFinish;
            // In a base round, collection starts without blocking, so reveal-in finishes after the
            // short pause. In a bonus round the routine waits for collection. Within each branch
            // the conditional argument is fixed: -1 outside a bonus and bonusIndex inside one.
            if (!currentData.IsBonus)
            {
                StartCoroutine(m_FeederCollector.CollectSlot(currentData.IsBonus
                    ? currentData.bonusIndex
                    : -1));
            }
            else
            {
                yield return m_FeederCollector.CollectSlot(currentData.IsBonus
                    ? currentData.bonusIndex
                    : -1);
            }
        }

        protected override IEnumerator RevealOut_Routine()
        {
            // The base routine is started here, and the same enumerator is also returned to the
            // caller.
            var coroutine = base.RevealOut_Routine();
            StartCoroutine(coroutine);
            
            // Zeroes collected, then OnRevealInStartedStep recounts locked coins from the slots as
            // they stand now.
            for (int i = 0; i < collected.Length; i++)
            {
                collected[i] = 0;
            }

            OnRevealInStartedStep();

            return coroutine;
        }

        /// <summary>
        /// Reveals column by column. Once the first expectation column is reached, every later
        /// column is revealed by ColumnExpectation_Routine with highlighting instead of a plain
        /// Appear. It needs at least one expectation entry, because expectationValidColumns[0] is
        /// read on every step.
        /// </summary>
        IEnumerator RevealInExpectation_Routine()
        {
            IsExpecting = false;
            revealedSoaringWildsSlots = 0;
            int revealSteps = defaultRevealSlotSteps.Length;

            var expectationValidColumns = GetExpectationColumnIndexes();
            var activeExpectations = new List<ExpectationData>();

            InvokeRevealSymbolsInStartedEvent();

            for (int revealStep = 0; revealStep < revealSteps; revealStep++)
            {
                int[] currentStep = defaultRevealSlotSteps[revealStep];

                slotsToStopExpectation.Clear();

                // Expectation starts only on the first valid column and never on step 4. Example:
                // valid columns {2,3,4} start it at step 2, while {4} alone never sets IsExpecting
                // and never refreshes expectations.
                if (expectationValidColumns[0] == revealStep && revealStep != 4)
                {
                    OnExpectationStartEvent(expectationValidColumns);
                    StartCoroutine(UpdateExpectationStatus(revealStep, activeExpectations));
                    IsExpecting = true;

                    //Expecting...
                    float expectationStartDelay = AbstractGameController.GetFloatSetting("Grid", "FirstExpectationEndDelay");

                    yield return WaitForSecondsCustom.Get(expectationStartDelay, realTime: true);
                }
                else if (revealStep > expectationValidColumns[0])
                {
                    // Later columns refresh the active expectations. The first valid column's
                    // refresh is started by the branch above.
                    StartCoroutine(UpdateExpectationStatus(revealStep, activeExpectations));
                }

                // Counted after UpdateExpectationStatus has already run up to its first wait, so
                // its six-wild4 check sees only earlier steps.
                for (int i = 0; i < currentStep.Length; i++)
                {
                    var slotIndex = currentStep[i];
                    var slot = slots[slotIndex] as BFGridSlotBase;
                    revealedSoaringWildsSlots += slot.Symbol == SymbolType.wild4 ? 1 : 0;
                }

                if (IsExpecting)
                {
                    StartCoroutine(ColumnExpectation_Routine(revealStep, currentStep, expectationValidColumns, activeExpectations));

                    // Only bonus rounds space out expectation columns. Otherwise the loop moves to
                    // the next column without waiting.
                    if (currentData.IsBonus)
                    {
                        float columnExpectationInterval = AbstractGameController.GetFloatSetting("Grid", "ExpectationColumnInterval");

                        yield return WaitForSecondsCustom.Get(columnExpectationInterval, realTime: true);
                    }
                }
                else
                {
                    // Before expectation begins, a column's slots appear plainly and the step
                    // sound is handled at once.
                    for (var i = 0; i < currentStep.Length; i++)
                    {
                        int slotIndex = currentStep[i];

                        var s = slots[slotIndex] as BFGridSlotBase;

                        s.Appear(false);
                    }

                    OnRevealInStep(revealStep, currentStep);
                }
            }

            yield return waitSymbolsAppearing;
            OnExpectationEndEvent?.Invoke(currentData.IsBonus);

            float expectationEndDelay = AbstractGameController.GetFloatSetting("Grid", "ExpectationRevealEndDelay");

            yield return WaitForSecondsCustom.Get(expectationEndDelay, realTime: true);

            // Clears expectation on every slot, not only those that were expecting.
            for (int i = 0; i < slotsList.Count; i++)
            {
                (slotsList[i] as BFGridSlot).StopExpect();
            }

            IsExpecting = false;

            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");

            InvokeRevealSymbolsInEndedEvent();
        }

        /// <summary>
        /// Reveals one column under expectation. After a delay its slots appear and lose focus.
        /// Slots matching any active expectation's symbol start expecting and queued slots stop.
        /// After the rest of ExpectationDuration, wild4 slots in the column stop their scale
        /// effect.
        /// </summary>
        IEnumerator ColumnExpectation_Routine(int columnStepIndex, int[] columnSteps, List<int> expectationValidColumns, List<ExpectationData> activeExpectations)
        {
            OnColumnExpectationStartEvent?.Invoke(columnStepIndex);

            float expectationDuration = AbstractGameController.GetFloatSetting("Grid", "ExpectationDuration");
            float expectationSymbolRevealInDelay = AbstractGameController.GetFloatSetting("Grid", "ExpectationSymbolRevealInDelay");

            yield return WaitForSecondsCustom.Get(expectationSymbolRevealInDelay, realTime: true);

            for (int i = 0; i < columnSteps.Length; i++)
            {
                var slotIndex = columnSteps[i];
                var s = slots[slotIndex] as BFGridSlotBase;
                s.AppearRaw();
                s.SetFocused(false, false);
            }

            OnRevealInStep(columnStepIndex, columnSteps);

            // The isExpecting check keeps Expect from being called twice on a slot when two active
            // expectations share a symbol.
            for (int i = 0; i < activeExpectations.Count; i++)
            {
                var expectationSymbol = activeExpectations[i].symbol;
                var columnSlots = this.GetColumnSlots<BFGridSlot>(columnStepIndex);

                foreach (BFGridSlot slot in columnSlots)
                {
                    if (!slot.isExpecting && slot.Symbol == expectationSymbol)
                    {
                        slot.Expect();
                    }
                }
            }

            // Holds the slots queued by UpdateExpectationStatus when it dropped wild expectations.
            // They stop expecting and lose focus.
            foreach (BFGridSlot slot in slotsToStopExpectation)
            {
                slot.StopExpect();
                slot.SetFocused(false);
            }

            // The reveal-in delay is subtracted so the routine lasts ExpectationDuration overall.
            // Example: 1.0 and 0.3 wait 0.7 here.
            yield return WaitForSecondsCustom.Get(expectationDuration - expectationSymbolRevealInDelay, realTime: true);

            // Repeats the same column scan once per active expectation, so with none active, no
            // wild4 scale effect is stopped.
            for (int i = 0; i < activeExpectations.Count; i++)
            {
                var columnSlots = this.GetColumnSlots<BFGridSlot>(columnStepIndex);

                foreach (BFGridSlot slot in columnSlots)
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
        /// Merges this column's expectations into the shared list and drops wild expectations once
        /// enough wild4 symbols have shown. After a delay it makes the remaining expected slots
        /// expect and unfocuses all other slots.
        /// </summary>
        IEnumerator UpdateExpectationStatus(int columnStepIndex, List<ExpectationData> activeExpectations)
        {
            ExpectationData[] columnExpectations = GetColumnExpectations(currentData.expectationsData, columnStepIndex);

            //Add column expectation to expectationDatas
            if (columnExpectations != null && columnExpectations.Length > 0)
            {
                for (int j = 0; j < columnExpectations.Length; j++)
                {
                    ExpectationData columnExpectation = columnExpectations[j];

                    // Skips entries already in the list, so a refresh on a later column doesn't
                    // duplicate them.
                    if (!activeExpectations.Contains(columnExpectation))
                    {
                        activeExpectations.Add(columnExpectation);
                    }
                }
            }

            for (int i = 0; i < activeExpectations.Count; i++)
            {
                ExpectationData expectationData = activeExpectations[i];

                // A wild expectation is dropped once six or more wild4 slots have been
                // revealed. Its slots, all but the last index, are queued to stop expecting. For
                // example, slotIndexes {2, 7, 12} queues slots 2 and 7.
                if (expectationData.symbol == SymbolType.wild && revealedSoaringWildsSlots >= 6)
                {
                    var expectedSlots = this.GetGridSlots<BFGridSlot>(expectationData.slotIndexes.Take(expectationData.slotIndexes.Length - 1).ToArray());
                    foreach (var currentSlot in expectedSlots)
                    {
                        slotsToStopExpectation.Add(currentSlot);
                    }

                    activeExpectations.Remove(expectationData); //Remove expectation since the expected wild is already on
                    // Steps back so the element shifted into position i by the removal is still
                    // checked.
                    i--;
                }
            }

            yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "UpdateExpectationStatusDelay"), realTime: true);

            for (int i = 0; i < activeExpectations.Count; i++)
            {
                // The last slot index is left out here too, so only the leading slots of each
                // remaining expectation are made to expect.
                var expectedSlots = this.GetGridSlots<BFGridSlot>(activeExpectations[i].slotIndexes.Take(activeExpectations[i].slotIndexes.Length - 1).ToArray());
                foreach (var currentSlot in expectedSlots)
                {
                    if (!currentSlot.isExpecting)
                        currentSlot.Expect();
                }
            }

            // Runs after Expect, so only slots left without expectation lose focus.
            foreach (var currentSlot in slotsList)
            {
                if (!currentSlot.isExpecting)
                    currentSlot.SetFocused(false);
            }
        }

        /// <summary>
        /// For each expectation, takes the column of its last slot and adds that column and every
        /// later one up to 4, skipping duplicates, then sorts. Example: last slots in columns 3 and
        /// 1 give {1,2,3,4}. Empty expectationsData returns an empty list.
        /// </summary>
        List<int> GetExpectationColumnIndexes()
        {
            var expectationValidColumns = new List<int>();

            for (int i = 0; i < currentData.expectationsData.Length; i++)
            {
                var expectationData = currentData.expectationsData[i];
                var lastIndex = expectationData.LastIndex;
                var column = this.GetSlotColumnRow(lastIndex).column;

                // Fills out valid columns for expectation
                for (int j = column; j < 5; j++)
                {
                    if (!expectationValidColumns.Contains(j))
                    {
                        expectationValidColumns.Add(j);
                    }
                }
            }

            expectationValidColumns.Sort();

            return expectationValidColumns;
        }

        /// <summary>
        /// Runs the anticipation sequence before any symbol shows, then reveals the steps in order,
        /// pausing between them where WaitForRevealStep returns true.
        /// </summary>
        IEnumerator RevealInAnticipation_Routine()
        {
            var anticipationStartDelay = AbstractGameController.GetFloatSetting("Grid", "AnticipationStartDelay");
            var anticipationDuration = AbstractGameController.GetFloatSetting("Grid", "AnticipationDuration");
            var anticipationEndDelay = AbstractGameController.GetFloatSetting("Grid", "AnticipationEndDelay");
            var revealInColumnInterval = AbstractGameController.GetFloatSetting("Grid", "RevealInColumnInterval");
            var revealInEndDelay = AbstractGameController.GetFloatSetting("Grid", "RevealInEndDelay");

            yield return WaitForSecondsCustom.Get(anticipationStartDelay, realTime: true);

            OnAnticipationStartEvent?.Invoke(anticipationDuration);

            //Anticipation...
            yield return WaitForSecondsCustom.Get(anticipationDuration, realTime: true);

            OnAnticipationEndEvent?.Invoke();
            
            yield return WaitForSecondsCustom.Get(anticipationEndDelay, realTime: true);
            
            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");
            InvokeRevealSymbolsInStartedEvent();

            //RevealIn steps
            int revealSteps = defaultRevealSlotSteps.Length;
            for (int revealStep = 0; revealStep < revealSteps; revealStep++)
            {
                int[] currentStep = defaultRevealSlotSteps[revealStep];

                for (int i = 0; i < currentStep.Length; i++)
                {
                    int slotIndex = currentStep[i];
                    var s = slots[slotIndex] as BFGridSlot;
                    // Assigns the current reveal-in behaviour before Appear, so the animation
                    // follows any ChangeRevealCurves change.
                    s.GetSlotSymbol<BFGridSlotSymbolBase>().revealInAnimationBehaviour = revealInAnimationBehaviour;
                    s.Appear(false);
                }

                OnRevealInStep(revealStep, currentStep);
                if (WaitForRevealStep(revealStep, defaultRevealSlotSteps))
                {
                    yield return WaitForSecondsCustom.Get(revealInColumnInterval, realTime: true);
                }
            };

            yield return waitSymbolsAppearing;

            // The extra end delay applies only when there is a prize or a collectable. Otherwise
            // reveal-in ends as soon as the symbols have appeared.
            if (currentData.totalPrize > 0 || currentData.hasCollectable)
            {
                yield return WaitForSecondsCustom.Get(revealInEndDelay, realTime: true);
            }

            InvokeRevealSymbolsInEndedEvent();
        }

        /// <summary>
        /// Slots are row-major, so column i, row j is slots[i + j * bounds.x]. Example: with
        /// bounds.x 5, column 1 row 2 is slot 11. Only slots with an enabled sprite renderer and a
        /// locked coin symbol are counted.
        /// </summary>
        protected virtual void OnRevealInStartedStep()
        {
            var gameController = Singleton<AbstractGameController>.InstanceAs<BFGameController>();

            for (int i = 0; i < bounds.x; i++) //Columns
            {
                collected[i] = 0;
                for (int j = 0; j < bounds.y; j++) //Rows
                {
                    var slot = slots[i + ((j) * bounds.x)] as BFGridSlot;
                    if (slot.SpriteRenderer.enabled && slot.Symbol.In(gameController.LockedCoinSymbols))
                    {
                        collected[i]++;
                    }
                }
            }
        }

        protected override void OnRevealInStep(int stepsIndex, int[] steps)
        {
            base.OnRevealInStep(stepsIndex, steps);

            // The step sound plays only while the column has fewer locked coins than its height.
            // Example: column 0 with height 3 and 3 collected stays silent, but after
            // IncrementColumnHeight(0) the height is 4 and the sound plays.
            if (collected[stepsIndex] < m_ColumnHeights[stepsIndex])
            {
                Singleton<SoundManager>.Instance.PlaySingle("BF_reveal_in_" + stepsIndex);
            }
        }

        protected static void PlayRevealOutSfx()
        {
            Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_reveal_out");
        }

        public void ResetSortingOrder()
        {
            AssembleSlots();
        }

        /// <summary>
        /// Clears slots first so base.AssembleSlots fills an empty list.
        /// </summary>
        protected override void AssembleSlots()
        {
            slots.Clear();
            base.AssembleSlots();
        }

        /// <summary>
        /// Value i goes to slot i, so symbolValues needs an entry for each slot. Without values,
        /// every slot shows a prize of 0.
        /// </summary>
        protected virtual void SetSymbolValues()
        {
            if (currentData.hasSymbolValues)
            {
                for (var i = 0; i < slotsList.Count; i++)
                {
                    var s = slotsList[i] as BFGridSlot;
                    s.HighlightSlot(currentData.symbolValues[i]);
                }
            }
            else
            {
                for (var i = 0; i < slotsList.Count; i++)
                {
                    var s = slotsList[i] as BFGridSlot;
                    s.ShowPrize(0);
                }
            }
        }

        public void ResetGridSymbols()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                slots[i].SetSymbol(startingSymbols[i]);
            }
        }

        /// <summary>
        /// Redraws up to 50 times, looking for a slot that has an idle breaker and differs from the
        /// last one played. If none is found, the final draw is used anyway, even when it fails
        /// both tests.
        /// </summary>
        public void PlayIdleBreaker()
        {
            var slot = slots.GetRandom() as BFGridSlot;
            var hasIdleAnimationBreaker = slot.SymbolHasIdleAnimationBreaker();

            int validationIterations = 50;
            while ((!hasIdleAnimationBreaker || lastIdleBreakerPlayedSymbol == slot) && 
                                                         validationIterations > 0)
            {
                validationIterations--;
                slot = slots.GetRandom() as BFGridSlot;
                hasIdleAnimationBreaker = slot.SymbolHasIdleAnimationBreaker();
            }

            lastIdleBreakerPlayedSymbol = slot;
            slot.PlayIdleBreaker();
        }

        public void PlayIdleBreakerForAll()
        {
            foreach (var slot in slots)
            {
                (slot as BFGridSlot).PlayIdleBreaker();
            }
        }

        /// <summary>
        /// The base runs first. Then each slot listed in the reveal steps takes its symbol from
        /// symbols by slot index and appears without animation, before onEndReveal is called.
        /// </summary>
        public override void SetRevealToEndState(SymbolType[] symbols, Action onEndReveal)
        {
            //Needed for grid reset
            base.SetRevealToEndState(symbols, onEndReveal);
            
            //Grid base reference have a variation
            for (int i = 0; i < defaultRevealSlotSteps.Length; i++)
            {
                var currentStep = defaultRevealSlotSteps[i];

                for (int y = 0; y < currentStep.Length; y++)
                {
                    var slotIndex = currentStep[y];
                    var s = slotsList[slotIndex];
                    var endSymbol = symbols[slotIndex];
                    s.SetSymbol(endSymbol);
                    s.AppearRaw();
                }
            }

            onEndReveal?.Invoke();
        }
    }
}
