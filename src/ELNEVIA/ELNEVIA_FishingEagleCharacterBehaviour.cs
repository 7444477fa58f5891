/*
 * Controls the perched eagle shown before the fishing sequence. ResetState(true) shows it in idle
 * at a random size and starts a self-repeating idle-breaker loop. FishingRoutine plays the
 * take-off animation, hides the eagle, stops this component's coroutines (which ends the
 * idle-breaker chain), waits one second and then starts the fishing timeline.
 */
using System.Collections;
using _Core._Scripts.Utility;
using UnityEngine;
using UnityEngine.Playables;

namespace ELNEVIA
{
    public class ELNEVIA_FishingEagleCharacterBehaviour : MonoBehaviour
    {
        [SerializeField] private Animator treeEagleAnimation;

        [SerializeField] private PlayableDirector fishingTimeline;

        private int standToFlyTriggerID = Animator.StringToHash("StandToFlyHeavy");
        private int idleAnimationId = Animator.StringToHash("ANIM_idle");
        private int idleBreakerAnimationId = Animator.StringToHash("IdleBreaker");
        /// <summary>
        /// The uniform scale is drawn from this range, 45 to 56, on every reset.
        /// </summary>
        private float minScale = 45f;
        private float maxScale = 56f;
        /// <summary>
        /// The pause before each idle breaker is drawn from 3 to 8 seconds.
        /// </summary>
        private float minTimeToIdleBreaker = 3f;
        private float maxTimeToIdleBreaker = 8f;

        public IEnumerator FishingRoutine()
        {
            yield return TriggerAndWaitAnimation(treeEagleAnimation, standToFlyTriggerID);
            treeEagleAnimation.gameObject.SetActive(false);
            StopAllCoroutines();
            yield return WaitForSecondsCustom.Get(1);
            yield return fishingTimeline.PlayDelayed(0);
        }


        public void ResetState(bool state)
        {
            treeEagleAnimation.gameObject.SetActive(state);
            
            // Passing false only hides the eagle; the idle pose, size and idle-breaker loop are
            // set up only when it is shown.
            if (state)
            {
                treeEagleAnimation.Play(idleAnimationId, 0);
                ResizeEagle();
                StartCoroutine(RandomIdleBreaker());
            }
        }

        private void ResizeEagle()
        {
            // The same value is used on all three axes, so the eagle's proportions stay the same,
            // only its size changes.
            var treeEagleScale = Random.Range(minScale, maxScale);
            treeEagleAnimation.transform.localScale = new Vector3(treeEagleScale, treeEagleScale, treeEagleScale);
        }

        private IEnumerator RandomIdleBreaker()
        {
            var waitTime = Random.Range(minTimeToIdleBreaker, maxTimeToIdleBreaker);
            yield return WaitForSecondsCustom.Get(waitTime);
            treeEagleAnimation.SetTrigger(idleBreakerAnimationId);
            // The half-second pause lets the transition into the idle-breaker clip begin, so the
            // clip whose length is read next is that clip and not the idle one.
            yield return WaitForSecondsCustom.Get(0.5f);
            yield return WaitForSecondsCustom.Get(treeEagleAnimation.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            // Rather than looping, the routine starts a fresh copy of itself, so the chain runs
            // until StopAllCoroutines ends it.
            StartCoroutine(RandomIdleBreaker());
        }

        private IEnumerator TriggerAndWaitAnimation(Animator animator, int animationTrigger)
        {
            animator.SetTrigger(animationTrigger);
            // One frame passes so the animator has taken the trigger and the transition info below
            // is current.
            yield return null;
            var transactionLength = animator.GetAnimatorTransitionInfo(0).duration;
            yield return WaitForSecondsCustom.Get(transactionLength);
            // Another frame passes after the transition, so the state whose length is read is the
            // one the trigger led to.
            yield return null;
            yield return WaitForSecondsCustom.Get(animator.GetCurrentAnimatorStateInfo(0).length);
        }
    }
}
