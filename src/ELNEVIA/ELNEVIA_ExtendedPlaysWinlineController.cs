/*
 * Drives win line presentation for the extended-plays grid: each line loops, then the lines end.
 * Once the lines are built, every module's loop speed is scaled by the number of lines. While one
 * line loops, every other slot on the grid is unfocused. Afterwards all of them are refocused and
 * put back on the default layer. WaitWhileLoopingIsRunning is created in Awake and lets callers
 * wait until IsLoopingRunning turns false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ELNEVIA
{
    public class ELNEVIA_ExtendedPlaysWinlineController : FG2WinlineControllerBase<ELNEVIA_GridSlotExtendedPlays, ELNEVIA_GridSlotSymbol>
    {
        [SerializeField] private float loopSpeedMultiplier = 1f;
        
        public WaitWhile WaitWhileLoopingIsRunning;
        
        protected override void Awake()
        {
            base.Awake();
            WaitWhileLoopingIsRunning = new WaitWhile(() => { return IsLoopingRunning; });
        }

        /// <summary>
        /// The extra Loops &lt; 1 test stops looping once Loops reaches one, whatever the base
        /// condition allows.
        /// </summary>
        protected override bool ValidateLoopCondition()
        {
            return base.ValidateLoopCondition() && Loops < 1;
        }

        /// <summary>
        /// The win lines are ended, with false passed, before the base after-loop routine is
        /// returned.
        /// </summary>
        protected override IEnumerator AfterLoopRoutine()
        {
            base.EndWinlines(false);
            return base.AfterLoopRoutine();
        }

        /// <summary>
        /// Example: with 3 lines and a multiplier of 1, each module gets (3 + 1) * 1 = 4. Every
        /// entry must be an ELNEVIA_ExtendedPlaysWinlineModule, or the cast yields null.
        /// </summary>
        protected override void OnWinlinesBuilded()
        {
            base.OnWinlinesBuilded();
            int linesCount = Winlines.Count;
            for (int i = 0; i < linesCount; i++)
            {
                (Winlines[i] as ELNEVIA_ExtendedPlaysWinlineModule).loopSpeedMultiplier = (linesCount + 1) * loopSpeedMultiplier;
            }
        }

        protected override IEnumerator SingleWinlineLoopRoutine(FG2WinlineModuleBase<ELNEVIA_GridSlotExtendedPlays, ELNEVIA_GridSlotSymbol> winlineModule)
        {
            for (int i = 0; i < NonWinlineSlots.Count; i++)
            {
                NonWinlineSlots[i].SetFocused(false, true);
            }
            
            for (int i = 0; i < Winlines.Count; i++)
            {
                if(Winlines[i]==winlineModule) continue;
                for(int j = 0; j < Winlines[i].WinlineSlots.Count; j++)
                {
                    Winlines[i].WinlineSlots[j].SetFocused(false, true);
                }
            }
            // The module's loop runs to its end before the other slots are refocused.
            yield return winlineModule.LoopAnimation();
            for (int i = 0; i < NonWinlineSlots.Count; i++)
            {
                NonWinlineSlots[i].SetFocused(true, true);
                NonWinlineSlots[i].SetLayer(defaultLayer);
            }

            for (int i = 0; i < Winlines.Count; i++)
            {
                if(Winlines[i]==winlineModule) continue;
                for(int j = 0; j < Winlines[i].WinlineSlots.Count; j++)
                {
                    Winlines[i].WinlineSlots[j].SetFocused(true, true);
                    Winlines[i].WinlineSlots[j].SetLayer(defaultLayer);
                }
            }
        }

    }

}
