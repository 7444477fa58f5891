/*
 * Winline controller for the BF game that adjusts the base timing. Ending winlines stops the show
 * coroutine and jumps a playing prize timeline to its end. Each single winline loop is followed by
 * a short delay, and after the intro winlines it waits for the prize director unless a bonus is
 * triggering.
 */
using System.Collections;
using _Core._Scripts.Utility;
using UnityEngine;
using UnityEngine.Playables;

namespace Games.BF._Scripts
{
    public sealed class BFWinlineController : BFWinlineControllerBase<BFGridSlotBase, BFGridSlotSymbol>
    {
        [Header("Animation Timing")]
        [SerializeField]
        private float singleWinlineLoopEndDelay = 0.15f;

        protected override void OnEndWinlinesStarted()
        {
            base.OnEndWinlinesStarted();
            coroutineHandler.StopCoroutine(showWinlinesCoroutine);
            if (prizeDirector.state == PlayState.Playing)
            {
                // Setting time to duration and evaluating before Stop applies the timeline's final
                // frame instead of leaving it part-way through.
                prizeDirector.time = prizeDirector.duration;
                prizeDirector.Evaluate();
                prizeDirector.Stop();
            }
        }

        protected override IEnumerator SingleWinlineLoopRoutine(BFWinlineModuleBase<BFGridSlotBase, BFGridSlotSymbol> winlineModule)
        {
            yield return base.SingleWinlineLoopRoutine(winlineModule);
            // After every single winline loop the controller pauses for this delay, 0.15 s by
            // default.
            yield return WaitForSecondsCustom.Get(singleWinlineLoopEndDelay, true, false);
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
                // When a bonus is triggering, the controller skips this wait and moves on without
                // the prize director finishing.
                yield return waitPrizeDirector;
            }
        }
    }
}
