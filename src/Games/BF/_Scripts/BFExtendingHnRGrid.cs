/*
 * Runs the hold-and-respin grid, whose 40 slots are revealed in five waves of eight. Slots listed
 * in the controller's sticky coins are left untouched by symbol changes, reveal-in and reveal-out.
 * Awake hooks value highlighting onto the reveal-in start event, so prize values are applied as a
 * spin's symbols appear. SetGridEqualToFirstSpin seeds the sticky set from the first play, and
 * SetHnRToLastPlay jumps straight to a final layout, stopping any reveal in progress.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts.Utility;
using DG.Tweening;
using ScriptsSharedByGames.Utils;
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFExtendingHnRGrid : BFGrid
    {
        [SerializeField] protected BFExtendedPlaysBonus HnRController;
        
        /// <summary>
        /// Each wave holds the eight ids that share a remainder mod 5. For example, wave 1 is 1, 6,
        /// 11 … 36, and together the waves cover ids 0 to 39 once each.
        /// </summary>
        override protected int[][] defaultRevealSlotSteps { get; } = {
            new[] {0, 5, 10, 15, 20, 25, 30, 35},
            new[] {1, 6, 11, 16, 21, 26, 31, 36},
            new[] {2, 7, 12, 17, 22, 27, 32, 37},
            new[] {3, 8, 13, 18, 23, 28, 33, 38},
            new[] {4, 9, 14, 19, 24, 29, 34, 39}
        };

        /// <summary>
        /// Sorting order for sticky coins that carry a value, above the 15 used for freshly
        /// revealed slots.
        /// </summary>
        private const int FRONT_LAYER_ORDER = 50;
        private const int DEFAULT_LAYER_ORDER = 10;

        /// <summary>
        /// Stops early if fewer symbols than slots arrive, leaving the remaining slots as they
        /// were, and sticky coins keep their current symbol so a respin never replaces them.
        /// </summary>
        public override void SetSymbols(SymbolType[] symbols)
        {
            for (var j = 0; j < Slots.Count; j++)
            {
                if (j > symbols.Length - 1)
                {
                    break;
                }

                var slot = Slots[j] as BFGridSlot;
                if (!HnRController.StickyCoins.Contains(slot))
                {
                    slot.SetSymbol(symbols[j]);
                }
            }
        }
        
        protected override IEnumerator RevealIn_Routine()
        {
            InvokeRevealSymbolsInStartedEvent();
            var revealSteps = defaultRevealSlotSteps.Length;

            for (var revealStep = 0; revealStep < revealSteps; revealStep++)
            {
                var step = defaultRevealSlotSteps[revealStep];
                foreach (var id in step)
                {
                    var slot = slots[id] as BFGridSlot;
                    slot.GetSlotSymbol<BFGridSlotSymbolBase>().revealInAnimationBehaviour = GetSlotAnimationInBehaviour();
                    
                    // Sticky coins are already on show, so only the other slots get the appear
                    // animation and order 15.
                    if (!HnRController.StickyCoins.Contains(slot))
                    {
                        // The highlight roll plays only for symbols that neither stick nor are the
                        // wild; a wild gets false from the second check.
                        var hasHighlightRoll = !HnRController.SymbolsToStick.Contains(slot.Symbol);
                        if (hasHighlightRoll)
                        {
                            hasHighlightRoll = slot.Symbol != HnRController.wildSymbol;
                        }
                        slot.AppearForHnR(hasHighlightRoll);
                        slot.SetSortingOrder(15);
                    }
                }

                OnRevealInStep(revealStep, step);

                if (WaitForRevealStep(revealStep, defaultRevealSlotSteps))
                {
                    yield return WaitForSecondsCustom.Get(GetRevealInColumnInterval());
                }
            }

            // Wait for all the symbols to appear
            yield return waitSymbolsAppearing;
            InvokeRevealSymbolsInEndedEvent();
            OnRevealInStartedStep();
        }

        protected override void Awake()
        {
            base.Awake();
            // Subscribed here so prize values are applied when each reveal-in starts, before the
            // waves run.
            OnRevealSymbolsInStartedEvent += SetSymbolValues;
        }

        protected override IEnumerator RevealOut_Routine()
        {
            InvokeRevealSymbolsOutStartedEvent();
            var revealSteps = defaultRevealSlotSteps.Length;

            for (var revealStep = 0; revealStep < revealSteps; revealStep++)
            {
                var step = defaultRevealSlotSteps[revealStep];
                foreach (var id in step)
                {
                    var slot = slots[id] as BFGridSlot;
                    slot.GetSlotSymbol<BFGridSlotSymbolBase>().revealOutAnimationBehaviour = revealOutAnimationBehaviour;
                    if (!HnRController.StickyCoins.Contains(slot))
                    {
                        // Non-sticky slots are hidden and dropped back to the default order while
                        // sticky coins stay visible, and unlike reveal-in no pause is taken
                        // between waves.
                        slot.HideForHnR();
                        slot.SetSortingOrder(DEFAULT_LAYER_ORDER);                    
                    }
                }
                OnRevealOutStep(revealStep, step);
            }

            yield return waitSymbolsHiding;
            // Extra delay read from the Grid settings, with 0 as the fallback.
            yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "RevealOutEndDelay", 0));
            InvokeRevealSymbolsOutEndedEvent();
        }

        /// <summary>
        /// Highlights each slot holding a sticking, non-jackpot symbol with the value at the same
        /// index, so slot 7 uses symbolValues[7]. It does nothing when the data has no symbol
        /// values.
        /// </summary>
        protected override void SetSymbolValues()
        {
            if (currentData.hasSymbolValues)
            {
                for (var j = 0; j < slotsList.Count; j++)
                {
                    var slot = slotsList[j] as BFGridSlot;
                    if (HnRController.JackpotSymbols.Contains(slot.Symbol) ||
                        !slot.Symbol.In(HnRController.SymbolsToStick))
                    {
                        continue;
                    }

                    {
                        slot.HighlightSlot(currentData.symbolValues[j]);
                    }
                }
            }
        }

        public void SetHnRToLastPlay(SymbolType[] symbols, int[] values, System.Action onEndReveal)
        {
            // A reveal still running is stopped and ended first so its coroutine cannot overwrite
            // the layout set below.
            if (revealRoutine != null)
            {
                StopCoroutine(revealRoutine);
                EndReveal();
            }

            var blankCoin = Singleton<AbstractGameController>
                .InstanceAs<BFGameController>().BlankCoinSymbol;
            
            for (var revealStep = 0; revealStep < defaultRevealSlotSteps.Length; revealStep++)
            {
                var step = defaultRevealSlotSteps[revealStep];
                foreach (var id in step)
                {
                    var slot = slotsList[id] as BFGridSlot;
                    var symbol = symbols[id];
                    slot.SetSortingOrder(15);
                    slot.SetSymbol(symbol);
                    // Jackpot symbols show a zero prize and blank coins show their entry from
                    // values; other symbols get no ShowPrize call.
                    if (HnRController.JackpotSymbols.Contains(symbol))
                    {
                        slot.SetSymbol(symbol);
                        slot.ShowPrize(0);
                    }
                    else if (symbol == blankCoin)
                    {
                        slot.ShowPrize(values[id]);
                    }

                    // The callback runs synchronously once every id in the wave table has been set
                    // and shown.
                    slotsList[id].AppearRaw();
                }
            }

            onEndReveal?.Invoke();
        }

        /// <summary>
        /// Needs at least one play. The first play's symbols become startingSymbols, and each slot
        /// is set from them with its prize cleared.
        /// </summary>
        public void SetGridEqualToFirstSpin(BFFreeplaysData data)
        {
            var gridData = data.plays[0];
            startingSymbols = gridData.symbols.ToList();
            for (var id = 0; id < slotsList.Count; id++)
            {
                var slot     = slotsList[id] as BFGridSlot;
                var symbol   = gridData.symbols[id];
                slot.SetSymbol(symbol);
                slot.ShowPrize(0);
                
                // Only sticking symbols go further, and they are added to StickyCoins whether or
                // not they carry a value.
                if (!HnRController.SymbolsToStick.Contains(symbol))
                {
                    continue;
                }
                
                slot.SetSymbol(symbol);
                slot.ShowPrize(0);
                
                // A positive value highlights the slot and brings it to the front order; jackpot
                // symbols are then re-highlighted with 0 instead of their value.
                if (gridData.symbolValues[id] > 0)
                {
                    slot.HighlightSlot(gridData.symbolValues[id]);
                    if (HnRController.JackpotSymbols.Contains(symbol))
                    {
                        slot.HighlightSlot(0);
                    }

                    slot.SetSortingOrder(FRONT_LAYER_ORDER);
                }

                HnRController.StickyCoins.Add(slot);
            }

        }
    }
}
