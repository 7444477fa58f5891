/*
 * Adjusts the base winline controller's timing. When winlines start ending, it stops the show
 * coroutine and jumps a playing prize timeline to its end. Each single winline loop is followed by
 * a configurable pause. After the intro winlines it waits for the prize timeline unless a bonus is
 * triggering.
 */
using System.Collections;
using _Core._Scripts.Utility;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public sealed class FG2Slot_WinlineController : FG2Slot_WinlineControllerBase<FG2Slot_GridSlotBase, FG2Slot_GridSlotSymbol>
    {
        [Header("Animation Timing")]
        [SerializeField]
        private float singleWinlineLoopEndDelay = 0.15f;

        protected override void Awake()
        {
            base.Awake();
        }
        
        protected override void OnEndWinlinesStarted()
        {
	        base.OnEndWinlinesStarted();
	        
				coroutineHandler.StopCoroutine(showWinlinesCoroutine);
				
				if (prizeDirector.state == UnityEngine.Playables.PlayState.Playing)
				{
					// Setting time to duration and evaluating applies the timeline's final frame
					// before stopping, so the prize display ends in its finished state rather than
					// where it was cut off.
					prizeDirector.time = prizeDirector.duration;
					prizeDirector.Evaluate();
					prizeDirector.Stop();
				}
        }
        
        protected override void OnShowWinlines()
        {
	        base.OnShowWinlines();
        }

        protected override IEnumerator SingleWinlineLoopRoutine(FG2Slot_WinlineModuleBase<FG2Slot_GridSlotBase, FG2Slot_GridSlotSymbol> winlineModule)
        {
            yield return base.SingleWinlineLoopRoutine(winlineModule);
            yield return WaitForSecondsCustom.Get(singleWinlineLoopEndDelay);
        }

        protected override IEnumerator BeforeShowIntroWinlinesRoutine()
        {
            yield return base.BeforeShowIntroWinlinesRoutine();

        }

        protected override IEnumerator AfterShowIntroWinlinesRoutine()
        {
            yield return base.AfterShowIntroWinlinesRoutine();

            // When a bonus is triggering, the wait for the prize timeline is skipped and the
            // routine returns right after the base intro.
            if (!Data.bonusTriggering)
            {
                yield return waitPrizeDirector;
            }
        }

        protected override void OnEndWinlinesFinished()
        {
            base.OnEndWinlinesFinished();
        }
    }
}
