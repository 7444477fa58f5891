/*
 * Winline module with two stages. During the intro the base playing check and animation apply;
 * once the loop starts, a PlayableDirector plays the cycling animation at loopSpeed times the
 * multiplier set by the controller. On build the prize text is placed at the average line slot
 * position and kept hidden until the loop. Each loop shows the slot frames, focuses the slots and
 * moves them to the default layer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace DoubleEagle
{
    public class DE_ExtendedPlaysWinlineModule : DE_WinlineModuleBase<DE_GridSlotExtendedPlays, DE_GridSlotSymbol>
    {
        [SerializeField]
        private float loopSpeed = 1f;

        [SerializeField]
        private PlayableDirector cyclingWinlineDirector;

        private bool introStage = true;

        [ReadOnly]
        public float loopSpeedMultiplier = 1f;

        public override void Build(List<DE_GridSlotExtendedPlays> allSlots, WinlineData winlineData, Action onBeforeBuild = null, DE_WinlineControllerData data = default)
        {
            base.Build(allSlots, winlineData, onBeforeBuild, data);

            prizeText.rectTransform.position = GetMiddlePoint();
            prizeText.gameObject.SetActive(false);
        }

        protected override bool PlayingCheck()
        {
            // In the loop stage, playing means the director is in the Playing state.
            if (introStage)
                return base.PlayingCheck();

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
                // Sorting is raised by 2 only while the animation starts, then reset.
                winlineSlots[i].OffsetSortingOrder(2);
                winlineSlots[i].SetLayer(defaultLayer);
            }

            // Scatter lines show their frames but start no director animation.
            if (!winlineData.IsScatter)
            {
                PlayAnimation();
            }

            for (var i = 0; i < winlineSlots.Count; i++)
            {
                winlineSlots[i].ResetSortingOrder();
            }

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
            if (introStage)
            {
                base.PlayAnimation();
                return;
            }

            // Stop in StopAnimation can leave the graph invalid, so it is rebuilt before use.
            if (!cyclingWinlineDirector.playableGraph.IsValid())
            {
                cyclingWinlineDirector.RebuildGraph();
            }

            // loopSpeed 1 with a multiplier of 4 plays at 4x speed.
            cyclingWinlineDirector.SetSpeed(loopSpeed * loopSpeedMultiplier);
            cyclingWinlineDirector.Play();
        }

        public override void StopAnimation()
        {
            base.StopAnimation();

            // Rewinding and evaluating before Stop leaves the director's targets in their
            // first-frame pose.
            cyclingWinlineDirector.time = 0d;
            cyclingWinlineDirector.Evaluate();
            cyclingWinlineDirector.Stop();
        }
    }
}
