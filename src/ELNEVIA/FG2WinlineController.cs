/*
 * Base-game winline controller. It hard-stops the prize director when winlines end, skips per-line
 * loops during autoplay, and waits for the prize director after intro winlines unless a bonus is
 * triggering.
 */
using System.Collections;
using _Core._Scripts.Utility;
using UnityEngine;
using UnityEngine.Playables;

namespace ELNEVIA
{
    public sealed class FG2WinlineController : FG2WinlineControllerBase<ELNEVIA_GridSlotBase, ELNEVIA_GridSlotSymbol>
    {
        [Header("Animation Timing")]
        [SerializeField]
        private float singleWinlineLoopEndDelay = 0.15F;

        protected override void OnEndWinlinesStarted()
        {
            base.OnEndWinlinesStarted();

            coroutineHandler.StopCoroutine(showWinlinesCoroutine);

            if (prizeDirector.state == PlayState.Playing)
            {
                // Jumping to the end and evaluating applies the director's final frame before it
                // stops, leaving the prize display in its end state.
                prizeDirector.time = prizeDirector.duration;
                prizeDirector.Evaluate();
                prizeDirector.Stop();
            }
        }

        protected override IEnumerator SingleWinlineLoopRoutine(FG2WinlineModuleBase<ELNEVIA_GridSlotBase, ELNEVIA_GridSlotSymbol> winlineModule)
        {
            // During autoplay the single-line loop and its end delay are skipped entirely.
            if (!MainButtonBar.instance.IsAutoPlayOn)
            {
                yield return base.SingleWinlineLoopRoutine(winlineModule);
                yield return WaitForSecondsCustom.Get(singleWinlineLoopEndDelay);
            }
        }

        protected override IEnumerator BeforeShowIntroWinlinesRoutine()
        {
            yield return base.BeforeShowIntroWinlinesRoutine();
        }

        protected override IEnumerator AfterShowIntroWinlinesRoutine()
        {
            yield return base.AfterShowIntroWinlinesRoutine();

            if (!Data.bonusTriggering)
            {
                yield return waitPrizeDirector;
            }
        }
    }
}
