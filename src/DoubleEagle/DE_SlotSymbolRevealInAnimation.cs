/*
 * Drops a grid symbol from an offset above its resting position and lets it overshoot and settle,
 * writing motion blur from its speed on each step. Play raises the appear begin event and runs the
 * movement coroutine on the symbol. On landing it calls OnSymbolLanded before raising the appear
 * end event. Stop clears the blur and snaps the symbol back to rest. The symbol passed in must be
 * a DE_GridSlotSymbolBase, because every method casts it.
 */
using System;
using DG.Tweening;
using QuavoVia.Easing;
using UnityEngine;

namespace DoubleEagle
{
    [Serializable]
    public class DE_SlotSymbolRevealInAnimation : SlotSymbolAnimation
    {
        /// <summary>
        /// Tuning values that the behaviour copies from its template onto each pooled instance.
        /// </summary>
        public float globalSpeed = 1;
        public float speed = 35;
        public float decay = 8;
        public float frequency = 1.25f;
        public float amplitude = 1.25f;
        public float overshootDuration = 1f;
        public float motionBlurAmount = 200f;
        public Vector3 startPosOffset;
        public EaseStyle fallEaseStyle;
        public EaseStyle overshootEaseStyle;

        private Coroutine moveToCoroutine;


        public override void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            var defaultRenderLocalPosition = ((DE_GridSlotSymbolBase)((object)slotsymbol)).defaultRenderLocalPosition;
            slotsymbol.localPosition = defaultRenderLocalPosition + startPosOffset;

            slotsymbol.InvokeOnAppearBeginEvent();


            // A movement left over from an earlier play is stopped, so two coroutines never set
            // the position at once.
            if (moveToCoroutine != null)
            {
                slotsymbol.StopCoroutine(moveToCoroutine);
            }


            moveToCoroutine = slotsymbol.StartCoroutine(CoroutineAnimationUtil.OvershootMovement(
                startPosOffset, defaultRenderLocalPosition, globalSpeed,
                speed, amplitude, frequency, decay, overshootDuration, fallEaseStyle, overshootEaseStyle,
                (result, velocity) =>
                {
                    // Blur is the vertical step divided by the smoothed frame time, times
                    // motionBlurAmount; for example, a step of 0.1 at a frame time of 0.02 gives
                    // 5, and times 200 that is 1000.
                    slotsymbol.localPosition = result;
                    ((DE_GridSlotSymbolBase)((object)slotsymbol)).SetMotionBlurAmount((velocity.y / Time.smoothDeltaTime) * motionBlurAmount);
                },
                () =>
                {
                    ((DE_GridSlotSymbolBase)((object)slotsymbol)).OnSymbolLanded();
                    // Runs after OnSymbolLanded, so the landing reaction happens before appear-end
                    // listeners run.
                    slotsymbol.InvokeOnAppearEndEvent();
                },
                () =>
                {
                    Stop(slotsymbol);
                }
            ));
        }

        public override void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            if (moveToCoroutine != null)
            {
                slotsymbol.StopCoroutine(moveToCoroutine);
            }
            // Nulled so a later Play or Stop does not try to stop a finished coroutine.
            moveToCoroutine = null;
            var symbol = (DE_GridSlotSymbolBase)((object)slotsymbol);
            symbol.SetMotionBlurAmount(0);
            symbol.localPosition = symbol.defaultRenderLocalPosition;
        }

        public override void Release()
        {
            // Returns this instance to the pool; callers drop their reference afterwards, as
            // ResetAnimation does.
            ObjectPoolManager<DE_SlotSymbolRevealInAnimation>.Despawn(this);
        }
    }
}
