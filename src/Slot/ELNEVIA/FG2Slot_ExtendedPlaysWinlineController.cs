/*
 * Drives the winline cycling for extended plays. After the winlines are built, each module gets a
 * loop speed multiplier scaled by the winline count. While one winline loops, every other slot is
 * unfocused and sent to the background, then restored afterwards. Looping is allowed only while
 * Loops is below 1, and winlines are ended before the base after-loop routine runs.
 * WaitWhileLoopingIsRunning is created in Awake and lets other coroutines wait on
 * IsLoopingRunning.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public class FG2Slot_ExtendedPlaysWinlineController : FG2Slot_WinlineControllerBase<FG2Slot_GridSlotExtendedPlays, FG2Slot_GridSlotSymbol>
    {
        [SerializeField] private float loopSpeedMultiplier = 1f;

        public WaitWhile WaitWhileLoopingIsRunning;

        protected override void Awake()
        {
            base.Awake();
            // A single reused instance that resumes a waiting coroutine once IsLoopingRunning
            // turns false.
            WaitWhileLoopingIsRunning = new WaitWhile(() => IsLoopingRunning);
        }

        protected override bool ValidateLoopCondition()
        {
            // Adds a limit on top of the base conditions: looping may continue only while Loops is
            // below 1.
            return base.ValidateLoopCondition() && Loops < 1;
        }

        protected override IEnumerator AfterLoopRoutine()
        {
            // This method has no yield, so EndWinlines runs at call time, before the returned base
            // enumerator starts.
            EndWinlines();
            return base.AfterLoopRoutine();
        }

        protected override void OnWinlinesBuilded()
        {
            base.OnWinlinesBuilded();

            var winlinesCount = Winlines.Count;
            // Example: with 3 winlines and a loopSpeedMultiplier of 1, each module gets 4, so more
            // winlines make each one cycle faster. The cast requires every module to be an
            // extended-plays module.
            for (var i = 0; i < winlinesCount; i++) ((FG2Slot_ExtendedPlaysWinlineModule)Winlines[i]).loopSpeedMultiplier = (winlinesCount + 1) * loopSpeedMultiplier;
        }

        protected override IEnumerator SingleWinlineLoopRoutine(FG2Slot_WinlineModuleBase<FG2Slot_GridSlotExtendedPlays, FG2Slot_GridSlotSymbol> winlineModule)
        {
            // Unfocuses slots outside any winline and slots of the other winlines and moves them
            // to the background layer, so only this winline stands out while it loops.
            for (var i = 0; i < NonWinlineSlots.Count; i++)
            {
                NonWinlineSlots[i].SetFocused(false);
                NonWinlineSlots[i].SetLayer(backgroundLayer);
            }

            var winlinesCount = Winlines.Count;
            for (var i = 0; i < winlinesCount; i++)
            {
                if (Winlines[i] == winlineModule) continue;

                var winlineSlotsCount = Winlines[i].WinlineSlots.Count;
                for (var j = 0; j < winlineSlotsCount; j++)
                {
                    Winlines[i].WinlineSlots[j].SetFocused(false);
                    Winlines[i].WinlineSlots[j].SetLayer(backgroundLayer);
                }
            }

            yield return winlineModule.LoopAnimation();

            // Once the loop animation ends, the same slots go back to focused and the default
            // layer. Slots of the looped winline are left to the module.
            for (var i = 0; i < NonWinlineSlots.Count; i++)
            {
                NonWinlineSlots[i].SetFocused(true);
                NonWinlineSlots[i].SetLayer(defaultLayer);
            }

            for (var i = 0; i < Winlines.Count; i++)
            {
                if (Winlines[i] == winlineModule) continue;

                var winlineSlotsCount = Winlines[i].WinlineSlots.Count;
                for (var j = 0; j < winlineSlotsCount; j++)
                {
                    Winlines[i].WinlineSlots[j].SetFocused(true);
                    Winlines[i].WinlineSlots[j].SetLayer(defaultLayer);
                }
            }
        }
    }
}
