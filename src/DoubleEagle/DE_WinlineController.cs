using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using _Core._Scripts.Utility;

namespace DoubleEagle
{
    /// <summary>
    /// Base-game winline controller: a pause after each single winline loop, and the prize
    /// timeline awaited after the intro unless a bonus is triggering.
    /// </summary>
    public sealed class DE_WinlineController : DE_WinlineControllerBase<DE_GridSlotBase, DE_GridSlotSymbol>
    {
        [Header("Animation Timing")]
        [SerializeField] private float singleWinlineLoopEndDelay = 0.15f;

        /// <summary>
        /// Stops the winline display. A prize timeline still playing jumps to its end, so its last
        /// frame is applied before it stops.
        /// </summary>
        protected override void OnEndWinlinesStarted()
        {
            base.OnEndWinlinesStarted();

            coroutineHandler.StopCoroutine(showWinlinesCoroutine);

            if (prizeDirector.state == PlayState.Playing)
            {
                prizeDirector.time = prizeDirector.duration;
                prizeDirector.Evaluate();
                prizeDirector.Stop();
            }
        }

        protected override IEnumerator SingleWinlineLoopRoutine(DE_WinlineModuleBase<DE_GridSlotBase, DE_GridSlotSymbol> winlineModule)
        {
            yield return base.SingleWinlineLoopRoutine(winlineModule);
            yield return WaitForSecondsCustom.Get(singleWinlineLoopEndDelay);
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
