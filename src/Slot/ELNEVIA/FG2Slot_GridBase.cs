/*
 * Generic slot grid that replaces its symbols in two animated phases. Reveal_Routine runs an
 * optional hook, hides every slot in step order and waits for the hiding to finish. It then writes
 * the new symbols, runs a second hook, and shows the slots step by step, with an interval between
 * steps. A third hook and a configured delay follow, and then the reveal-finished event. Each
 * phase's waits poll flags on every slot, and column begin and end events come from the row 0 slot
 * of columns 0 to 4.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using UnityEngine;
using UnityEngine.Rendering;

namespace Slot.ELNEVIA {
    public class FG2Slot_GridBase<GRIDSLOT> : AbstractGrid where GRIDSLOT : FG2Slot_GridSlotBase {
        [SerializeField] protected FG2Slot_RevealInSlotAnimationBehaviour revealInAnimationBehaviour;
        [SerializeField] protected FG2Slot_RevealOutSlotAnimationBehaviour revealOutAnimationBehaviour;

        /// <summary>
        /// Serialized slots in index order. Entry i receives symbols[i] in SetSymbols.
        /// </summary>
        [field: SerializeField] public List<GRIDSLOT> slotsList { get; protected set; }
        private readonly List<SymbolType> removedSymbolsForScatterExpectations = new List<SymbolType>();
        private readonly List<SymbolType> expectationSymbols = new List<SymbolType>();

        /// <summary>
        /// The four waits below are built once in Start. Each holds while any slot has the matching
        /// flag set.
        /// </summary>
        protected WaitWhile waitSymbolsAppearing;
        protected WaitWhile waitSymbolsTriggering;
        protected WaitWhile waitSymbolsHiding;
        protected WaitWhile waitSymbolsExpecting;

        public override List<SymbolType> ExpectationSymbols => expectationSymbols;

        /// <summary>
        /// Optional coroutine hooks for each phase. An unset hook yields null, which costs one
        /// frame.
        /// </summary>
        public Func<IEnumerator> BeforeRevealInRoutine;
        public Func<IEnumerator> AfterRevealInRoutine;
        public Func<IEnumerator> BeforeRevealOutRoutine;
        public override List<SymbolType> RemovedSymbolsForScatterExpectations => removedSymbolsForScatterExpectations;

        public event Action<int> OnColumnRevealInEnded;
        public event Action<int> OnColumnRevealInBegin;
        public event Action<int> OnRevealAppearStepStarted;

        /// <summary>
        /// Jagged array of slot indices; each inner array is one reveal step. Subclasses must
        /// supply it, since the base getter returns null.
        /// </summary>
        protected virtual int[][] defaultRevealSlotSteps { get; }

        protected virtual void Start() {
            waitSymbolsAppearing = new WaitWhile(() => {
                for (var i = 0; i < slots.Count; i++) {
                    if (slots[i].isAppearing) return true;
                }

                return false;
            });

            waitSymbolsTriggering = new WaitWhile(() => {
                for (var i = 0; i < slots.Count; i++) {
                    if (slots[i].isTriggering) return true;
                }

                return false;
            });

            waitSymbolsHiding = new WaitWhile(() => {
                for (var i = 0; i < slots.Count; i++) {
                    if (slots[i].isHiding) return true;
                }

                return false;
            });

            waitSymbolsExpecting = new WaitWhile(() => {
                for (var i = 0; i < slots.Count; i++) {
                    if (slots[i].isExpecting) return true;
                }

                return false;
            });

            // Reports the slot's column index, read from its x coordinate, rather than the slot
            // itself.
            void onSymbolColumnRevealInEnded(AbstractGridSlot slot) {
                OnColumnRevealInEnded?.Invoke(slot.GetCoords().x);
            }
            
            void onSymbolColumnRevealInBegin(AbstractGridSlot slot) {
                OnColumnRevealInBegin?.Invoke(slot.GetCoords().x);
            }
            
            // Only the row 0 slot of each column is subscribed, so each column raises one begin
            // and one end event. This assumes slots exist at row 0 of columns 0 to 4.
            DefaultGridSlot0().OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
            DefaultGridSlot1().OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
            DefaultGridSlot2().OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
            DefaultGridSlot3().OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
            DefaultGridSlot4().OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
            
            DefaultGridSlot0().OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
            DefaultGridSlot1().OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
            DefaultGridSlot2().OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
            DefaultGridSlot3().OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
            DefaultGridSlot4().OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
            
            FG2Slot_GridSlotBase DefaultGridSlot0() {
                return this.GetGridSlot<GRIDSLOT>(0, 0);
            }
            
            FG2Slot_GridSlotBase DefaultGridSlot1() {
                return this.GetGridSlot<GRIDSLOT>(1, 0);
            }
            
            FG2Slot_GridSlotBase DefaultGridSlot2() {
                return this.GetGridSlot<GRIDSLOT>(2, 0);
            }
            
            FG2Slot_GridSlotBase DefaultGridSlot3() {
                return this.GetGridSlot<GRIDSLOT>(3, 0);
            }
            
            FG2Slot_GridSlotBase DefaultGridSlot4() {
                return this.GetGridSlot<GRIDSLOT>(4, 0);
            }
        }

        /// <summary>
        /// Gives each listed slot coordinates derived from its list index and the grid bounds, then
        /// adds it to slots in the same order.
        /// </summary>
        protected override void AssembleSlots() {
            for (var i = 0; i < slotsList.Count; i++) {
                var gridSlot = slotsList[i];
                gridSlot.SetCoords(GridExtensions.OneToBiDimensionalIterator(bounds, i));
                slots.Add(gridSlot);
            }
        }

        protected override void EndReveal() {
            base.EndReveal();
            InvokeRevealFinishedEvent();
        }

        protected override IEnumerator Reveal_Routine() {
            // Hide phase first. The new symbols must not be written until every slot has finished
            // hiding.
            yield return BeforeRevealOutRoutine?.Invoke();
            yield return RevealOut_Routine();

            SetSymbols(currentData.symbols);
            yield return BeforeRevealInRoutine?.Invoke();
            yield return RevealIn_Routine();
            yield return AfterRevealInRoutine?.Invoke();

            // Setting defaults to 0, so with no value configured there is no extra delay.
            yield return WaitForSecondsCustom.Get((float)AbstractGameController.GetFloatSetting("Grid", "RevealEndDelay", 0));
            EndReveal();
        }

        /// <summary>
        /// Writes only as many symbols as there are both slots and symbols. With 15 slots and 12
        /// symbols, the last 3 slots keep their old symbols.
        /// </summary>
        public override void SetSymbols(SymbolType[] symbols) {
            for (int i = 0; i < Slots.Count; i++) {
                if (i > symbols.Length - 1) { break; }
                (Slots[i] as FG2Slot_GridSlotBase).SetSymbol(symbols[i]);
            }
        }

        protected virtual IEnumerator RevealIn_Routine() {
            InvokeRevealSymbolsInStartedEvent();
            var revealSteps = defaultRevealSlotSteps.Length;
            for (var revealStep = 0; revealStep < revealSteps; revealStep++) {
                var column = defaultRevealSlotSteps[revealStep];
                for (var symbolIndex = 0; symbolIndex < column.Length; symbolIndex++) {
                    var index = column[symbolIndex];
                    var slot = slots[index] as GRIDSLOT;
                    // The behaviour is set before Appear so the symbol uses it for this reveal;
                    // subclasses can swap it via GetSlotAnimationInBehaviour.
                    slot.GetSlotSymbol<FG2Slot_GridSlotSymbolBase>().revealInAnimationBehaviour = GetSlotAnimationInBehaviour();
                    slot.Appear();
                }

                OnRevealInStep(revealStep, column);

                // No pause after the last step. With 5 steps and a 0.1 interval, the steps span
                // 0.4 seconds before the final wait.
                if (WaitForRevealStep(revealStep, defaultRevealSlotSteps)) {
                    yield return WaitForSecondsCustom.Get(GetRevealInColumnInterval());
                }
            }

            // Waits until every slot, not only the last step's slots, has finished appearing.
            yield return waitSymbolsAppearing;
            InvokeRevealSymbolsInEndedEvent();
        }

        protected virtual float GetRevealInColumnInterval() => (float)AbstractGameController.GetFloatSetting("Grid", "RevealInColumnInterval", 0);

        /// <summary>
        /// Returns false only for the last step. Overrides can skip waits for other steps.
        /// </summary>
        protected virtual bool WaitForRevealStep(int currentStep, int[][] revealSteps) {
            return currentStep != revealSteps.Length - 1;
        }
        
        protected virtual IEnumerator RevealOut_Routine() {
            InvokeRevealSymbolsOutStartedEvent();
            var revealSteps = defaultRevealSlotSteps.Length;
            // Unlike the reveal-in phase, all steps start in the same frame, with no interval
            // between them.
            for (var revealStep = 0; revealStep < revealSteps; revealStep++) {
                var symbols = defaultRevealSlotSteps[revealStep];
                for (var symbolIndex = 0; symbolIndex < symbols.Length; symbolIndex++) {
                    var index = symbols[symbolIndex];
                    var slot = slots[index] as GRIDSLOT;
                    slot.GetSlotSymbol<FG2Slot_GridSlotSymbolBase>().revealOutAnimationBehaviour = revealOutAnimationBehaviour;
                    slot.Hide();
                }
                OnRevealOutStep(revealStep, symbols);
            }

            yield return waitSymbolsHiding;
            // Extra configured pause after all slots are hidden, defaulting to 0.
            yield return WaitForSecondsCustom.Get((float)AbstractGameController.GetFloatSetting("Grid", "RevealOutEndDelay", 0));
            InvokeRevealSymbolsOutEndedEvent();
        }

        /// <summary>
        /// Lets subclasses raise OnRevealAppearStepStarted, since the event can only be invoked
        /// from inside this class.
        /// </summary>
        protected void InvokeOnStepRevealStarted(int step) {
            OnRevealAppearStepStarted?.Invoke(step);
        }

        protected virtual void OnRevealInStep(int stepsIndex, int[] steps) { }

        protected virtual void OnRevealOutStep(int stepsIndex, int[] steps) { }

        protected virtual SlotSymbolAnimationBehaviour GetSlotAnimationInBehaviour() { return revealInAnimationBehaviour; }
    }
}
