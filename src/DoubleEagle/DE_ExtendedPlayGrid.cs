/*
 * Reveals a 40-slot grid in five steps. Each step takes every fifth slot, starting from that
 * step's index. isRevealing is raised for the whole reveal so callers can wait on
 * WaitWhileRevealing, and the first reveal-out after SetInitialState is skipped because nothing is
 * shown yet.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace DoubleEagle
{
    public class DE_ExtendedPlayGrid : DE_GridBase<DE_GridSlotExtendedPlays>
    {
        /// <summary>
        /// True until the first RevealOut_Routine runs, and SetInitialState sets it again.
        /// </summary>
        private bool firstReveal = true;

        /// <summary>
        /// Assigned in Start, so it is null before Start has run.
        /// </summary>
        public WaitWhile WaitWhileRevealing;

        private bool isRevealing;

        /// <summary>
        /// Step k holds slots k, k+5, … k+35, so step 0 is 0, 5, 10 … 35. A new array is built on
        /// every read.
        /// </summary>
        protected override int[][] defaultRevealSlotSteps => new[]
        {
            new[] { 0,5,10,15,20,25,30,35 },
            new[] { 1, 6, 11, 16, 21, 26, 31, 36},
            new[] { 2, 7, 12, 17, 22, 27, 32, 37},
            new[] { 3, 8, 13, 18, 23, 28, 33, 38},
            new[] { 4, 9, 14, 19, 24, 29, 34, 39},
        };

        protected override void Start()
        {
            base.Start();
            WaitWhileRevealing = new WaitWhile(() => isRevealing);
        }

        /// <summary>
        /// Stays revealing until both the base step sequence and the symbol appear animations have
        /// finished.
        /// </summary>
        protected override IEnumerator Reveal_Routine()
        {
            isRevealing = true;
            yield return base.Reveal_Routine();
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

        /// <summary>
        /// Places every symbol at once without animating it. symbols must cover indices 0 to 39.
        /// </summary>
        public override void SetRevealToEndState(SymbolType[] symbols, System.Action onEndReveal)
        {
            base.SetRevealToEndState(symbols, onEndReveal);
            for (int column = 0; column < defaultRevealSlotSteps.Length; column++)
            {
                foreach (int slotIndex in defaultRevealSlotSteps[column])
                {
                    SymbolType symbol = symbols[slotIndex];
                    slotsList[slotIndex].SetSymbol(symbol);
                    slotsList[slotIndex].AppearRaw();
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
            yield return base.RevealOut_Routine();
        }

        /// <summary>
        /// Hides every slot and re-arms the skip of the first reveal-out.
        /// </summary>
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
