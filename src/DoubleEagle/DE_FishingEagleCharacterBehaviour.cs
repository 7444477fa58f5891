/*
 * Drives the eagle character. At rest it idles on the tree at a random size and plays idle
 * breakers at random intervals. FishingRoutine plays the take-off, hides the tree eagle and hands
 * over to the fishing timeline.
 */
using System.Collections;
using UnityEngine;
using _Core._Scripts.Utility;
using UnityEngine.Playables;

namespace DoubleEagle
{
    public class DE_FishingEagleCharacterBehaviour : MonoBehaviour
    {
        [SerializeField] private Animator treeEagleAnimation;
        [SerializeField] private PlayableDirector fishingTimeline;

        private readonly int standToFlyTriggerID = Animator.StringToHash("StandToFlyHeavy");

        private readonly int idleAnimationId = Animator.StringToHash("ANIM_idle");
        private readonly int idleBreakerAnimationId = Animator.StringToHash("IdleBreaker");

        /// <summary>
        /// Ranges for the random uniform scale and for the gap between idle breakers, in seconds.
        /// </summary>
        private float minScale = 45f, maxScale = 56f;
        private float minTimeToIdleBreaker = 3f, maxTimeToIdleBreaker = 8f;


        /// <summary>
        /// StopAllCoroutines ends the coroutines this behaviour started, including the
        /// self-restarting idle-breaker loop, once the tree eagle is hidden.
        /// </summary>
        public IEnumerator FishingRoutine()
        {
            yield return TriggerAndWaitAnimation(treeEagleAnimation, standToFlyTriggerID);

            treeEagleAnimation.gameObject.SetActive(false);
            StopAllCoroutines();
            yield return WaitForSecondsCustom.Get(1f);
            yield return fishingTimeline.PlayDelayed(0f);

        }

        /// <summary>
        /// false only hides the eagle. true restarts the idle state, picks a new size and starts a
        /// fresh idle-breaker loop.
        /// </summary>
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
            var randomScale = Random.Range(minScale, maxScale);
            treeEagleAnimation.transform.localScale = new Vector3(randomScale, randomScale, randomScale);
        }

        /// <summary>
        /// Waits 3 to 8 s and fires the breaker. It then waits 0.5 s and the length of the clip now
        /// playing, and starts itself again, so it loops until stopped.
        /// </summary>
        private IEnumerator RandomIdleBreaker()
        {
            var timeReference = Random.Range(minTimeToIdleBreaker, maxTimeToIdleBreaker);
            yield return WaitForSecondsCustom.Get(timeReference);
            treeEagleAnimation.SetTrigger(idleBreakerAnimationId);
            yield return WaitForSecondsCustom.Get(0.5f);
            yield return WaitForSecondsCustom.Get(treeEagleAnimation.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            StartCoroutine(RandomIdleBreaker());
        }

        /// <summary>
        /// The frame yields let the animator apply the trigger before the code reads the transition
        /// duration and later the new state's length. It waits through both.
        /// </summary>
        private IEnumerator TriggerAndWaitAnimation(Animator animator, int animationTrigger)
        {
            animator.SetTrigger(animationTrigger);
            yield return null;
            var waitTime = animator.GetAnimatorTransitionInfo(0).duration;

            yield return WaitForSecondsCustom.Get(waitTime);

            yield return null;
            yield return WaitForSecondsCustom.Get(animator.GetCurrentAnimatorStateInfo(0).length);
        }
    }
}
