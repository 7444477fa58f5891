/*
 * Win line module with two stages. The intro stage uses the base animation and the base playing
 * check. The loop stage plays a PlayableDirector timeline instead. InternalIntroAnimation sets the
 * intro flag and InternalLoopAnimation clears it, so PlayingCheck and PlayAnimation follow
 * whichever of the two ran last. The loop stage timeline plays at loopSpeed times a multiplier
 * that the controller sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace ELNEVIA
{
    public class ELNEVIA_ExtendedPlaysWinlineModule : FG2WinlineModuleBase<ELNEVIA_GridSlotExtendedPlays, ELNEVIA_GridSlotSymbol>
    {
        [SerializeField] private PlayableDirector cyclingWinlineDirector;
        [SerializeField] private float loopSpeed = 1f;
       

        private bool introStage = true;
        [ReadOnly] public float loopSpeedMultiplier = 1f;
        /// <summary>
        /// The prize text is placed at the average position of the line's slots and stays hidden
        /// until the loop stage starts.
        /// </summary>
        public override void Build(List<ELNEVIA_GridSlotExtendedPlays> allSlots, WinlineData winlineData,
            Action onBeforeBuild = null, ELNEVIA_WinlineControllerData data = default)
        {
            base.Build(allSlots, winlineData, onBeforeBuild, data);
            prizeText.transform.position = GetMiddlePoint();
            prizeText.gameObject.SetActive(false);
        }

        protected override bool PlayingCheck()
        {
            if (introStage)
            {
                return base.PlayingCheck();
            }
            return cyclingWinlineDirector.state == PlayState.Playing;
        }

        protected override IEnumerator InternalLoopAnimation()
        {
            introStage = false;
            prizeText.gameObject.SetActive(true);
            for(int i = 0; i < winlineSlots.Count; i++)
            {
                slotFrames[i].gameObject.SetActive(true);
                slotFrames[i].SetVisible(true);
                winlineSlots[i].SetFocused(true, true);
                // Slots are raised by two sorting orders while the timeline is started, then
                // reset.
                winlineSlots[i].OffsetSortingOrder(2);
                winlineSlots[i].SetLayer(defaultLayer);
            }
            
            // Scatter lines get their frames and focus but do not start the timeline.
            if (!winlineData.IsScatter)
            {
                PlayAnimation();
            }

            for (int i = 0; i < winlineSlots.Count; i++)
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
            // A graph that is not valid is rebuilt before the speed is set. Example: loopSpeed 1
            // and multiplier 4 play the timeline at four times speed.
            if( ! cyclingWinlineDirector.playableGraph.IsValid())
            {
                cyclingWinlineDirector.RebuildGraph();
            }
            cyclingWinlineDirector.SetSpeed(loopSpeed * loopSpeedMultiplier);
            cyclingWinlineDirector.Play();
        }

        /// <summary>
        /// Rewinding to time 0 and evaluating before stopping leaves the timeline's objects on
        /// their first frame, so the next Play starts from a clean state.
        /// </summary>
        public override void StopAnimation()
        {
            base.StopAnimation();
            cyclingWinlineDirector.time = 0;
            cyclingWinlineDirector.Evaluate();
            cyclingWinlineDirector.Stop();
        }
    }
}
