/*
 * Drives the eagle character of the fishing bonus. ResetState(true) shows the perched eagle at a
 * random scale, plays idle and starts an idle-breaker coroutine that repeats itself.
 * ResetState(false) stops that coroutine and hides the eagle. FishingRoutine fires the take-off
 * trigger and waits for its transition and state to finish, then hides the perched eagle, stops
 * this component's coroutines, waits one second and plays the fishing timeline.
 */
namespace Slot.ELNEVIA
{
    using System.Collections.Generic;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.Events;
    using _Core._Scripts.Utility;
    using UnityEngine.Playables;
    using UnityEngine.SceneManagement;

    public class FG2Slot_FishingEagleCharacterBehaviour : MonoBehaviour
    {
        [SerializeField] private Animator treeEagleAnimation;
        [SerializeField] private PlayableDirector fishingTimeline;
        private int standToFlyTriggerID = Animator.StringToHash("StandToFlyHeavy");
        private int idleAnimationId = Animator.StringToHash("ANIM_idle"); 
        private int idleBreakerAnimationId = Animator.StringToHash("IdleBreaker");

        private float minScale = 45f;
        private float maxScale = 56f;
        private float minTimeToIdleBreaker = 3f;
        private float maxTimeToIdleBreaker = 8f;
        /// <summary>
        /// Handle of the latest idle-breaker run, kept so ResetState can stop it before starting
        /// another.
        /// </summary>
        private Coroutine idleBreakerRoutine;

        public IEnumerator FishingRoutine()
        {
            yield return TriggerAndWaitAnimation(treeEagleAnimation, standToFlyTriggerID);
            treeEagleAnimation.gameObject.SetActive(false);
            StopAllCoroutines();
            yield return WaitForSecondsCustom.Get(1f);
            yield return fishingTimeline.PlayDelayed(0f);
        }

        public void ResetState(bool state)
        {
            if (idleBreakerRoutine != null)
            {
                StopCoroutine(idleBreakerRoutine);
                idleBreakerRoutine = null;
            }
            treeEagleAnimation.gameObject.SetActive(state);
            if (state)
            {
                treeEagleAnimation.Play(idleAnimationId);
                ResizeEagle();
                idleBreakerRoutine = StartCoroutine(RandomIdleBreaker());
            }
        }

        private void ResizeEagle()
        {
            // Uniform scale between 45 and 56, applied equally on all three axes.
            var newScale = Random.Range(minScale, maxScale);
            treeEagleAnimation.transform.localScale = new Vector3(newScale, newScale, newScale);
        }

        private IEnumerator RandomIdleBreaker()
        {
            float randomTimeToWait = Random.Range(minTimeToIdleBreaker, maxTimeToIdleBreaker);
            yield return WaitForSecondsCustom.Get(randomTimeToWait);
            treeEagleAnimation.SetTrigger(idleBreakerAnimationId);
            yield return WaitForSecondsCustom.Get(0.5f);
            // The clip length is read only after this extra half second, once the breaker trigger
            // has had time to take effect.
            yield return WaitForSecondsCustom.Get(treeEagleAnimation.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            // Restarts itself and stores the new handle, so breakers keep coming every 3-8 seconds
            // until stopped.
            idleBreakerRoutine = StartCoroutine(RandomIdleBreaker());
        }

        private IEnumerator TriggerAndWaitAnimation(Animator animator, int animationTrigger)
        {
            animator.SetTrigger(animationTrigger);
            // Waits one frame so the trigger has started a transition before its duration is read.
            yield return null;
            float animDuration = animator.GetAnimatorTransitionInfo(0).duration;
            yield return WaitForSecondsCustom.Get(animDuration);
            yield return null;

            // After the transition and one more frame, waits out the length of the state that is
            // now playing.
            yield return WaitForSecondsCustom.Get(animator.GetCurrentAnimatorStateInfo(0).length);
        }
    }
}
