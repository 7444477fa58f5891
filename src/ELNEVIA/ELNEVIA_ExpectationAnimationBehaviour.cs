/*
 * A pooled slot-symbol animation that pulses a symbol's scale between its default render scale and
 * a target scale while an expectation is shown. The matching behaviour takes instances from the
 * pool and copies its inspector duration and scale into each one. Stop returns the symbol to its
 * default scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ELNEVIA
{
    [System.Serializable]
    public class ELNEVIA_ExpectationAnimation : SlotSymbolAnimation
    {
        public float duration = 1f;
        public Vector3 scale = Vector3.one * 1.05f;

        /// <summary>
        /// Lets Play restart the pulse and Stop end it. It is null when the animation is not
        /// running.
        /// </summary>
        private Coroutine expectationCoroutine;

        /// <summary>
        /// Each call raises the begin event and restarts the pulse from a zero blend, stopping any
        /// earlier run first.
        /// </summary>
        public override void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            slotsymbol.InvokeOnExpectationBeginEvent();

            if (expectationCoroutine != null)
            {
                slotsymbol.StopCoroutine(expectationCoroutine);
            }

            expectationCoroutine = slotsymbol.StartCoroutine(ExpectationCoroutine());

            IEnumerator ExpectationCoroutine()
            {
                // Rises from 0 by frame time until it passes 1, about a second. It blends the
                // pulse in from the default scale so the start has no jump.
                var transition = 0f;
                while (true)
                {
                    if (transition < 1f)
                    {
                        transition += Time.smoothDeltaTime;
                    }

                    // Based on time since level load, so symbols with the same duration pulse in
                    // step. With a duration of 0.5 at 0.75s, PingPong(1.5, 1) is 0.5, which gives
                    // a scale halfway between the default and the target.
                    var factor = Mathf.PingPong(Time.timeSinceLevelLoad * (1f / duration), 1f);
                    var scaleFirst = Vector3.Lerp(slotsymbol.defaultRenderScale, scale, factor);
                    var scaleSecond = Vector3.Lerp(slotsymbol.defaultRenderScale, scaleFirst, transition);
                    slotsymbol.scale = scaleSecond;
                    yield return _Core._Scripts.Utility.YieldInstructionUtility.WaitForUpdate;
                }
            }
        }

        /// <summary>
        /// The end event fires only if a pulse was running, but the scale is reset in every case.
        /// </summary>
        public override void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            if (expectationCoroutine != null)
            {
                slotsymbol.StopCoroutine(expectationCoroutine);
                slotsymbol.InvokeOnExpectationEndEvent();
            }
            expectationCoroutine = null;
            slotsymbol.scale = slotsymbol.defaultRenderScale;
        }

        public override void Release()
        {
            ObjectPoolManager<ELNEVIA_ExpectationAnimation>.Despawn(this);
        }
    }

    public class ELNEVIA_ExpectationAnimationBehaviour : SlotSymbolAnimationBehaviour
    {
        [SerializeField]
        private ELNEVIA_ExpectationAnimation expectationAnimation;
        protected override SlotSymbolAnimation GetPooledInstance()
        {
            return ObjectPoolManager<ELNEVIA_ExpectationAnimation>.Spawn();
        }

        /// <summary>
        /// The cast relies on the pooled instance being an ELNEVIA_ExpectationAnimation. Copying
        /// the settings makes a reused instance take on this behaviour's duration and scale.
        /// </summary>
        protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation)
        {
            var animation = revealAnimation as ELNEVIA_ExpectationAnimation;
            animation.duration = expectationAnimation.duration;
            animation.scale = expectationAnimation.scale;
            return animation as ANIMATION;
        }
    }
}
