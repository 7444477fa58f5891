/*
 * A winline module with two stages. In the intro stage it uses the base animation and the base
 * playing check. In the looping stage it drives a PlayableDirector at loopSpeed times the
 * multiplier the controller assigns. InternalIntroAnimation and InternalLoopAnimation switch the
 * stage, so PlayAnimation and PlayingCheck follow whichever of them ran last. Build places the
 * prize text at the average position of the line slots and hides it until the loop stage shows it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Slot.ELNEVIA
{
    public class FG2Slot_ExtendedPlaysWinlineModule : FG2Slot_WinlineModuleBase<FG2Slot_GridSlotExtendedPlays, FG2Slot_GridSlotSymbol>
    {
        [SerializeField] private PlayableDirector cyclingWinlineDirector;
        [SerializeField] private float loopSpeed = 1f;

        /// <summary>
        /// Starts true. It decides whether PlayAnimation and PlayingCheck use the base behaviour or
        /// the cycling director.
        /// </summary>
        private bool introStage = true;

        [ReadOnly] public float loopSpeedMultiplier = 1f;

        public override void Build(List<FG2Slot_GridSlotExtendedPlays> allSlots, WinlineData winlineData, System.Action onBeforeBuild = null, FG2Slot_WinlineControllerData data = default)
        {
            base.Build(allSlots, winlineData, onBeforeBuild, data);
            // Placed after base.Build at GetMiddlePoint, which is the average position of
            // lineSlots. It stays hidden until InternalLoopAnimation.
            prizeText.transform.position = GetMiddlePoint();
            prizeText.gameObject.SetActive(false);
        }

        protected override bool PlayingCheck()
        {
            if (introStage) return base.PlayingCheck();
            return cyclingWinlineDirector.state == PlayState.Playing;
        }

        protected override IEnumerator InternalLoopAnimation()
        {
            introStage = false;
            prizeText.gameObject.SetActive(true);
            for (var i = 0; i < winlineSlots.Count; i++)
            {
                slotFrames[i].gameObject.SetActive(true);
                slotFrames[i].SetVisible(true);
                winlineSlots[i].SetFocused(true);
                // Sorting order is raised by 2 only until PlayAnimation has been called, then
                // reset before the wait.
                winlineSlots[i].OffsetSortingOrder(2);
                winlineSlots[i].SetLayer(defaultLayer);
            }

            // Scatter winlines show their frames and prize text, but no director playback is
            // started for them.
            if (!winlineData.IsScatter) PlayAnimation();

            for (var i = 0; i < winlineSlots.Count; i++) winlineSlots[i].ResetSortingOrder();

            yield return WaitWhilePlaying;
        }

        protected override IEnumerator InternalIntroAnimation()
        {
            introStage = true;
            return base.InternalIntroAnimation();
        }

        protected override Vector3 GetMiddlePoint()
        {
            return lineSlots.AverageSlotsPosition();
        }

        public override void PlayAnimation()
        {
            if (introStage) base.PlayAnimation();
            else
            {
                // PlayableDirector.Stop destroys the graph, so after StopAnimation it is rebuilt
                // here before the speed is set on it.
                if (!cyclingWinlineDirector.playableGraph.IsValid()) cyclingWinlineDirector.RebuildGraph();

                // Example: a loopSpeed of 1 with a multiplier of 4 plays the cycling timeline at
                // four times normal speed.
                cyclingWinlineDirector.SetSpeed(loopSpeed * loopSpeedMultiplier);
                cyclingWinlineDirector.Play();
            }
        }

        public override void StopAnimation()
        {
            base.StopAnimation();
            // Rewinds to time 0 and evaluates, so the first frame of the timeline is applied
            // before playback stops.
            cyclingWinlineDirector.time = 0;
            cyclingWinlineDirector.Evaluate();
            cyclingWinlineDirector.Stop();
        }
    }
}
