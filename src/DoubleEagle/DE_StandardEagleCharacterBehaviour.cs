/*
 * Plays the standing eagle: ResetState shows it at a random scale and starts a chain of
 * idle-breaker animations at random intervals. FishingRoutine plays the take-off animation, hides
 * the eagle, stops the chain and then plays the fishing timeline.
 */
using System.Collections;
using _Core._Scripts.Utility;
using UnityEngine;
using UnityEngine.Playables;

namespace DoubleEagle
{
    public class DE_StandardEagleCharacterBehaviour : MonoBehaviour
    {
        private int standToFlyTriggerID = Animator.StringToHash("StandToFlyHeavy");

        [SerializeField] private Animator treeEagleAnimation;
        [SerializeField] private PlayableDirector fishingTimeline;
        private int idleAnimationId = Animator.StringToHash("ANIM_idle");
        private int idleBreakerAnimationId = Animator.StringToHash("IdleBreaker");

        private float minScale = 45f;
        private float maxScale = 56f;

        private float minTimeToIdleBreaker = 3f;
        private float maxTimeToIdleBreaker = 8f;

        public IEnumerator FishingRoutine()
        {
            yield return TriggerAndWaitAnimation(treeEagleAnimation, standToFlyTriggerID);
            
            treeEagleAnimation.gameObject.SetActive(false);
            // StopAllCoroutines ends the idle-breaker chain started by ResetState.
            StopAllCoroutines();

            yield return WaitForSecondsCustom.Get(1f);
            yield return fishingTimeline.PlayDelayed(0);
        }

        public void ResetState(bool state)
        {
            treeEagleAnimation.gameObject.SetActive(state);
            if (state)
            {
                treeEagleAnimation.Play(idleAnimationId);

                ResizeEagle();
                
                StartCoroutine(RandomIdleBreaker());
            }
        }

        private void ResizeEagle()
        {
            // The eagle is scaled the same on all three axes, to a random value from 45 to 56.
            var randomScale = Random.Range(minScale, maxScale);
            treeEagleAnimation.transform.localScale = new Vector3(randomScale, randomScale, randomScale);
        }

        private IEnumerator RandomIdleBreaker()
        {
            var randomTime = Random.Range(minTimeToIdleBreaker, maxTimeToIdleBreaker);
            yield return WaitForSecondsCustom.Get(randomTime);
            
            treeEagleAnimation.SetTrigger(idleBreakerAnimationId);
            yield return WaitForSecondsCustom.Get(0.5f);
            // The half-second wait lets the trigger start the breaker clip before its length is
            // read from layer 0.
            yield return WaitForSecondsCustom.Get(treeEagleAnimation.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            
            // Instead of looping, the routine starts a fresh copy of itself, so the chain runs
            // until the coroutines on this object are stopped.
            StartCoroutine(RandomIdleBreaker());
        }

        private IEnumerator TriggerAndWaitAnimation(Animator animator, int animationTrigger)
        {
            animator.SetTrigger(animationTrigger);

            // One frame is awaited so the trigger has started the transition before its duration
            // is read.
            yield return null;

            var transitionTime = animator.GetAnimatorTransitionInfo(0).duration;
            
            yield return WaitForSecondsCustom.Get(transitionTime);
            
            // A second frame is awaited after the transition so the current state info refers to
            // the new state, whose length is then awaited.
            yield return null;
            
            yield return WaitForSecondsCustom.Get(animator.GetCurrentAnimatorStateInfo(0).length);
        }
    }
}
