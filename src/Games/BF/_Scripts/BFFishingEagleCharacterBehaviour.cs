/*
 * Animates the eagle perched in the tree and then hands off to a fishing timeline.
 * ResetState(true) shows the eagle at a random scale, plays its idle animation and starts a
 * self-restarting loop of idle breakers. FishingRoutine plays the take-off and hides the perched
 * eagle. It then stops that loop with StopAllCoroutines and plays the timeline after a one-second
 * wait.
 */
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using UnityEngine;
using UnityEngine.Playables;

namespace Games.BF._Scripts
{
    public class BFFishingEagleCharacterBehaviour : MonoBehaviour
    {
        [SerializeField] private Animator treeEagleAnimation;
        [SerializeField] private PlayableDirector fishingTimeline;

        private readonly int standToFlyTriggerID=Animator.StringToHash("StandToFlyHeavy");
        private readonly int idleAnimationId=Animator.StringToHash("ANIM_idle");
        private readonly int idleBreakerAnimationId=Animator.StringToHash("IdleBreaker");
        /// <summary>
        /// Bounds for the eagle's uniform scale, picked anew on each ResetState(true). For example,
        /// a pick of 50 gives localScale (50, 50, 50).
        /// </summary>
        private readonly float minScale=45f;
        private readonly float maxScale=56f;
        private readonly float minTimeToIdleBreaker=3f;
        private readonly float maxTimeToIdleBreaker=8f;
        public IEnumerator FishingRoutine()
        {
            yield return TriggerAndWaitAnimation(treeEagleAnimation, standToFlyTriggerID);
            treeEagleAnimation.gameObject.SetActive(false);
            // Ends the RandomIdleBreaker chain, so no breaker trigger fires on the hidden eagle.
            StopAllCoroutines();
            yield return WaitForSecondsCustom.Get(1f, true, false);
            yield return fishingTimeline.PlayDelayed(0);
        }

        public void ResetState(bool state)
        {
            treeEagleAnimation.gameObject.SetActive(state);
            // Passing false only hides the eagle and starts no idle loop.
            if(!state) return;
            treeEagleAnimation.Play(idleAnimationId,0);
            ResizeEagle();
            StartCoroutine(RandomIdleBreaker());
        }

        private void ResizeEagle()
        {
            var randomScale=UnityEngine.Random.Range(minScale,maxScale);
            treeEagleAnimation.transform.localScale = new Vector3(randomScale,randomScale,randomScale);
        }

        private IEnumerator RandomIdleBreaker()
        {
            var breakTime=UnityEngine.Random.Range(minTimeToIdleBreaker,maxTimeToIdleBreaker);
            yield return WaitForSecondsCustom.Get(breakTime, true, false);
            treeEagleAnimation.SetTrigger(idleBreakerAnimationId);
            // The half-second wait lets the breaker transition run, so the clip read below is the
            // breaker's own clip.
            yield return WaitForSecondsCustom.Get(0.5f, true, false);
            
            var clip=treeEagleAnimation.GetCurrentAnimatorClipInfo(0)[0].clip;
            yield return WaitForSecondsCustom.Get(clip.length, true, false);
            // Repeats with a fresh random delay of 3 to 8 seconds.
            StartCoroutine(RandomIdleBreaker());
        }

        private IEnumerator TriggerAndWaitAnimation(Animator animator,int animationTrigger)
        {
            animator.SetTrigger(animationTrigger);
            // Waiting one frame lets the Animator consume the trigger, so the transition info read
            // next belongs to the take-off transition.
            yield return null;
            var waitTime=animator.GetAnimatorTransitionInfo(0).duration;
            yield return WaitForSecondsCustom.Get(waitTime, true, false);

            // Another frame passes, so the state length read below is that of the state the
            // transition led to.
            yield return null;

            yield return WaitForSecondsCustom.Get(animator.GetCurrentAnimatorStateInfo(0).length, true, false);
        }
    }
}
