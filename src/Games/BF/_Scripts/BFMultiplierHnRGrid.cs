/*
 * Grid for the multiplier HnR bonus. It reveals and hides its slots step by step from a fixed
 * table of 25 indexes, skipping any slot that HnRController lists as a sticky coin so that slot
 * keeps its symbol and display. Symbol values are applied to locked coin symbols when each
 * reveal-in starts, with sticky coins keeping their stored prize. SetHnRToLastPlay stops any
 * running reveal and sets every slot at once from given symbol and value arrays.
 */
using System;
using System.Collections;
using _Core._Scripts.Utility;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using ScriptsSharedByGames.Utils;

namespace Games.BF._Scripts
{
    public class BFMultiplierHnRGrid : BFGrid
    {
        /// <summary>
        /// Each inner array is one reveal step of five slot indexes spaced by 5; the 25 indexes
        /// each appear once, so the grid needs at least 25 slots.
        /// </summary>
        protected override int[][] defaultRevealSlotSteps { get; } =
        {
            new[] {0, 5, 10, 15, 20},
            new[] {1, 6, 11, 16, 21},
            new[] {2, 7, 12, 17, 22},
            new[] {3, 8, 13, 18, 23},
            new[] {4, 9, 14, 19, 24},
        };

        protected static BFGameController GameController => Singleton<AbstractGameController>.Instance as BFGameController;

        [SerializeField] protected BFMultiplierHnRPlaysBonus HnRController;

        private const int FRONT_LAYER_ORDER = 50;
        private const int DEFAULT_LAYER_ORDER = 10;

        #region LIFETIME METHODS

        protected override void Awake()
        {
            base.Awake();

            // Hooked to the reveal-in start event, so values are applied before any slot appears.
            OnRevealSymbolsInStartedEvent += SetSymbolValues;
        }

        #endregion

        #region EVENTS

        protected override IEnumerator RevealIn_Routine()
        {
            InvokeRevealSymbolsInStartedEvent();

            var revealSteps = defaultRevealSlotSteps.Length;
            for (var revealStep = 0; revealStep < revealSteps; revealStep++)
            {
                var indexes = defaultRevealSlotSteps[revealStep];
                for (var index = 0; index < indexes.Length; index++)
                {
                    var slotIndex = indexes[index];

                    var bfSlot = slots[slotIndex] as BFGridSlot;
                    // The animation behaviour is assigned before the sticky check, so sticky coins
                    // get it too even though they are not shown again.
                    bfSlot.GetSlotSymbol<BFGridSlotSymbolBase>().revealInAnimationBehaviour = GetSlotAnimationInBehaviour();

                    if (HnRController.StickyCoins.Contains(bfSlot)) {
                        continue;
                    }
                    // Buffalo symbols pass false to AppearForHnR and all other symbols pass true.
                    bfSlot.AppearForHnR(!GameController.BuffaloSymbols.Contains(bfSlot.Symbol));
                    bfSlot.SetSortingOrder(DEFAULT_LAYER_ORDER);
                    bfSlot.PrizeText.gameObject.layer = bfSlot.gameObject.layer;
                }

                OnRevealInStep(revealStep, indexes);

                // The column interval is waited only on steps where WaitForRevealStep allows it.
                if (WaitForRevealStep(revealStep, defaultRevealSlotSteps))
                    yield return WaitForSecondsCustom.Get(GetRevealInColumnInterval(), true, false);
            }

            yield return waitSymbolsAppearing;

            InvokeRevealSymbolsInEndedEvent();
        }

        protected override IEnumerator RevealOut_Routine() {
            InvokeRevealSymbolsOutStartedEvent();

            var revealSteps = defaultRevealSlotSteps.Length;
            for (var revealStep = 0; revealStep < revealSteps; revealStep++) {
                var indexes = defaultRevealSlotSteps[revealStep];
                for (var index = 0; index < indexes.Length; index++) {
                    var slotIndex = indexes[index];

                    var bfSlot = slots[slotIndex] as BFGridSlot;
                    bfSlot.GetSlotSymbol<BFGridSlotSymbolBase>().revealOutAnimationBehaviour =
                        revealOutAnimationBehaviour;

                    if (HnRController.StickyCoins.Contains(bfSlot)) {
                        continue;
                    }
                    bfSlot.HideForHnR();
                    bfSlot.SetSortingOrder(DEFAULT_LAYER_ORDER);
                }

                OnRevealOutStep(revealStep, indexes);
            }

            yield return waitSymbolsHiding;

            // An extra delay from the Grid RevealOutEndDelay setting, with 0 as its default.
            yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "RevealOutEndDelay", 0), true, false);

            InvokeRevealSymbolsOutEndedEvent();
            OnRevealInStartedStep();
        }

        #endregion

        #region GRID MANIPULATION

        public override void SetSymbols(SymbolType[] symbols)
        {
            for (var i = 0; i < Slots.Count; i++)
            {
                // Stops at the shorter of the slot list and the symbols array; sticky coin slots
                // keep their current symbol.
                if (i > symbols.Length - 1) break;
                var bfSlot = Slots[i] as BFGridSlot;
                if (HnRController.StickyCoins.Contains(bfSlot)) {
                    continue;
                }
                bfSlot.SetSymbol(symbols[i]);
            }
        }

        protected override void SetSymbolValues()
        {
            if (currentData.hasSymbolValues)
            {
               
                for (var i = 0; i < slotsList.Count; i++)
                {                  
                    var bfSlot = slotsList[i] as BFGridSlot;
                    // Jackpot symbols get no value. Other locked coin symbols show the stored
                    // SlotPrize when sticky, or otherwise the value at the same index in
                    // currentData.symbolValues, so that array must follow slotsList order.
                    if (!HnRController.JackpotSymbols.Contains(bfSlot.Symbol) && bfSlot.Symbol.In(GameController.LockedCoinSymbols)) {
                        if (HnRController.StickyCoins.Contains(bfSlot))
                        {
                            bfSlot.HighlightSlot(bfSlot.SlotPrize);
                        }
                        else {
                            bfSlot.HighlightSlot(currentData.symbolValues[i]);
                        }                  
                    }
                }
            }
        }
        

        public void SetHnRToLastPlay(SymbolType[] symbols, int[] values, Action onEndReveal)
        {
            // The running reveal is stopped and ended first so it cannot overwrite the slots set
            // below.
            if (revealRoutine != null)
            {
                StopCoroutine(revealRoutine);
                EndReveal();
            }

            // Visits all 25 table indexes, so symbols and values need at least 25 entries each;
            // unlike the reveal routines, sticky coins are not skipped here.
            for (var i = 0; i < defaultRevealSlotSteps.Length; i++)
            {
                foreach (var index in defaultRevealSlotSteps[i]) {
                    var val = values[index];
                    var sym = symbols[index];

                    slotsList[index].SetSymbol(sym);

                    // Jackpot symbols are highlighted with 0 whatever value was passed.
                    if (HnRController.JackpotSymbols.Contains(sym)) {
                        val = 0;
                    }

                    (slotsList[index] as BFGridSlot).HighlightSlot(val);

                    slotsList[index].AppearRaw();
                }

            }

            // Called right after the last slot appears, with no wait for any animation.
            onEndReveal?.Invoke();
        }

        #endregion
    }
}
