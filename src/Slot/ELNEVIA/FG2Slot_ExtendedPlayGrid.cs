/*
 * Reveals a 40-slot grid of FG2Slot_GridSlotExtendedPlays in five steps, one per reel column, on
 * top of FG2Slot_GridBase. Reveal_Routine holds a flag that WaitWhileRevealing, built in Start,
 * lets other coroutines wait on until the whole reveal ends. SetInitialState hides every slot and
 * arms a first-reveal flag, so the next reveal-out does nothing because nothing is on screen yet.
 * SetRevealToEndState skips the animation and places the final symbols directly.
 */
namespace Slot.ELNEVIA
{
    using System;
    using System.Collections;
    using UnityEngine;

    public class FG2Slot_ExtendedPlayGrid : FG2Slot_GridBase<FG2Slot_GridSlotExtendedPlays>
    {
        /// <summary>
        /// Null until Start runs; yielding it blocks while isRevealing is true.
        /// </summary>
        public WaitWhile WaitWhileRevealing;
        private bool isRevealing;
        private bool firstReveal = true;
        /// <summary>
        /// Step i lists slot indices i, i+5, ..., i+35, so step 2 is {2, 7, 12, ..., 37}; the five
        /// steps together cover 0-39 once each.
        /// </summary>
        protected override int[][] defaultRevealSlotSteps { get; } =
        {
            // 1  6 11 16 21 26 31 36      //REEL_COL_1
            // 2  7 12 17 22 27 32 37      //REEL_COL_2
            // 3  8 13 18 23 28 33 38      //REEL_COL_3
            // 4  9 14 19 24 29 34 39      //REEL_COL_4
            // 5 10 15 20 25 30 35 40      //REEL_COL_5
            new[] { 0,  5, 10, 15, 20, 25, 30, 35, },
            new[] { 1,  6, 11, 16, 21, 26, 31, 36, },
            new[] { 2,  7, 12, 17, 22, 27, 32, 37, },
            new[] { 3,  8, 13, 18, 23, 28, 33, 38, },
            new[] { 4,  9, 14, 19, 24, 29, 34, 39, },
        };

        protected override void Start()
        {
            base.Start();
            WaitWhileRevealing = new WaitWhile(() => isRevealing);
        }

        protected override IEnumerator Reveal_Routine()
        {

            isRevealing = true;
            yield return base.Reveal_Routine();
            // The flag is cleared only after waitSymbolsAppearing, so waiters stay blocked until
            // the symbols have finished appearing and not just until the base steps end.
            yield return waitSymbolsAppearing;
            isRevealing = false;
        }

        protected override void OnRevealInStep(int stepsIndex, int[] steps)
        {
            base.OnRevealInStep(stepsIndex, steps);
        }



        protected override void OnRevealOutStep(int stepsIndex, int[] steps)
        {
            base.OnRevealOutStep(stepsIndex, steps);
        }

        public override void SetRevealToEndState(SymbolType[] symbols, Action onEndReveal)
        {
            base.SetRevealToEndState(symbols, onEndReveal);
            for (int i = 0; i < defaultRevealSlotSteps.Length; i++)
            {
                foreach (int index in defaultRevealSlotSteps[i])
                {
                    // symbols must hold at least 40 entries, because the indices run up to 39.
                    SymbolType symbol = symbols[index];
                    slotsList[index].SetSymbol(symbol);
                    slotsList[index].AppearRaw();
                }
            }
        }

        protected override IEnumerator RevealOut_Routine()
        {
            if (firstReveal)
            {
                firstReveal = false;
                yield break;
            }
            else
            {
                yield return base.RevealOut_Routine();
            }
        }

        public void SetInitialState()
        {
            for (int i = 0; i < slotsList.Count; i++)
            {
                slotsList[i].SetVisible(false, false);
            }
            firstReveal = true;
        }
    }
}
