/*
 * Drives the extended-plays winlines. Once the winlines are built, each module's loop speed is
 * scaled by how many there are, and the loop runs at most once before the winlines end. While one
 * line loops, every other slot is unfocused and moved to the background layer, then restored after
 * that module's LoopAnimation returns. WaitWhileLoopingIsRunning lets callers wait until looping
 * stops.
 */
using System.Collections;
using UnityEngine;

namespace DoubleEagle
{
    public class DE_ExtendedPlaysWinlineController : DE_WinlineControllerBase<DE_GridSlotExtendedPlays, DE_GridSlotSymbol>
    {
        [SerializeField]
        private float loopSpeedMultiplier = 1f;

        public WaitWhile WaitWhileLoopingIsRunning;

        protected override void Awake()
        {
            base.Awake();

            // Created once and reused; it checks IsLoopingRunning every frame.
            WaitWhileLoopingIsRunning = new WaitWhile(() => IsLoopingRunning);
        }

        protected override bool ValidateLoopCondition()
        {
            // Loops < 1 caps the cycle at a single pass.
            return base.ValidateLoopCondition() && Loops < 1;
        }

        protected override IEnumerator AfterLoopRoutine()
        {
            // Winlines are ended before the base after-loop work runs.
            EndWinlines(false);

            return base.AfterLoopRoutine();
        }

        protected override void OnWinlinesBuilded()
        {
            base.OnWinlinesBuilded();

            var winlinesCount = Winlines.Count;
            // More lines speed each one up: 3 lines with a multiplier of 1 give 4. Each module
            // must be a DE_ExtendedPlaysWinlineModule, or the as-cast gives null and the
            // assignment throws.
            for (var i = 0; i < winlinesCount; i++)
            {
                (Winlines[i] as DE_ExtendedPlaysWinlineModule).loopSpeedMultiplier = (winlinesCount + 1) * loopSpeedMultiplier;
            }
        }

        protected override IEnumerator SingleWinlineLoopRoutine(DE_WinlineModuleBase<DE_GridSlotExtendedPlays, DE_GridSlotSymbol> winlineModule)
        {
            // Slots outside all winlines are dimmed first, then slots of the other lines.
            for (var j = 0; j < NonWinlineSlots.Count; j++)
            {
                NonWinlineSlots[j].SetFocused(false);
                NonWinlineSlots[j].SetLayer(backgroundLayer);
            }

            for (var k = 0; k < Winlines.Count; k++)
            {
                if (Winlines[k] != winlineModule)
                {
                    for (var i = 0; i < Winlines[k].WinlineSlots.Count; i++)
                    {
                        Winlines[k].WinlineSlots[i].SetFocused(false);
                        Winlines[k].WinlineSlots[i].SetLayer(backgroundLayer);
                    }
                }
            }

            yield return winlineModule.LoopAnimation();

            for (var j = 0; j < NonWinlineSlots.Count; j++)
            {
                NonWinlineSlots[j].SetFocused(true);
                NonWinlineSlots[j].SetLayer(defaultLayer);
            }

            for (var k = 0; k < Winlines.Count; k++)
            {
                if (Winlines[k] != winlineModule)
                {
                    for (var i = 0; i < Winlines[k].WinlineSlots.Count; i++)
                    {
                        Winlines[k].WinlineSlots[i].SetFocused(true);
                        Winlines[k].WinlineSlots[i].SetLayer(defaultLayer);
                    }
                }
            }
        }
    }
}
