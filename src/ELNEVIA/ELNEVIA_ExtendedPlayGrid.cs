/*
 * Grid for the extended-plays feature that reveals its 40 slots in five groups and tracks when a
 * reveal is running. Reveal_Routine keeps a flag raised for the whole base reveal and the
 * symbol-appear wait. WaitWhileRevealing reads that flag, and it exists only after Start.
 * SetRevealToEndState skips the animation and shows the final symbols at once. The first
 * reveal-out after construction, or after SetInitialState, is skipped, and SetInitialState also
 * hides every slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ELNEVIA
{
    public class ELNEVIA_ExtendedPlayGrid : ELNEVIA_GridBase<ELNEVIA_GridSlotExtendedPlays>
    {
        public WaitWhile WaitWhileRevealing;
        
        private bool isRevealing = false;

        /// <summary>
        /// Each group holds every fifth slot index, starting at its group number: group 2 is 2, 7,
        /// 12, and so on up to 37.
        /// </summary>
        protected override int[][] defaultRevealSlotSteps { get; } =
        {
            new int[] { 0, 5, 10, 15, 20, 25, 30, 35},
            new int[] { 1, 6, 11, 16, 21, 26, 31, 36},
            new int[] { 2, 7, 12, 17, 22, 27, 32, 37},
            new int[] { 3, 8, 13, 18, 23, 28, 33, 38},
            new int[] { 4, 9, 14, 19, 24, 29, 34, 39}
        };


        protected override void Start()
        {
            base.Start();
            WaitWhileRevealing = new WaitWhile(() => { return isRevealing; });
        }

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

        public override void SetRevealToEndState(SymbolType[] symbols, Action onEndReveal)
        {
            base.SetRevealToEndState(symbols, onEndReveal);
            // symbols and slotsList must each hold at least 40 entries, since the indices reach
            // 39; each slot gets its symbol and appears without animation.
            for (int a = 0; a < defaultRevealSlotSteps .Length; a++)
            {
                foreach (int slotIndex in defaultRevealSlotSteps[a])
                {
                    SymbolType symbol = symbols[slotIndex];
                    slotsList[slotIndex].SetSymbol(symbol);
                    slotsList[slotIndex].AppearRaw();
                }
            }
        }
        
        private bool firstReveal = true;
        protected override IEnumerator RevealOut_Routine()
        {
            if(firstReveal)
            {
                firstReveal = false;
                yield break;
            }
            yield return base.RevealOut_Routine();
        }
        
        public void SetInitialState()
        {
            for(int a = 0; a < slotsList.Count; a++)
            {
                slotsList[a].SetVisible(false, false);
            }
            firstReveal = true;
        }
    }
}
