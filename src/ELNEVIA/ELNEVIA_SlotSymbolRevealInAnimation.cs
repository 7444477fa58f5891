/*
 * Plays the drop-in reveal on one symbol. Play places the symbol at its rest position plus
 * startPosOffset and runs the overshoot movement as a coroutine on the symbol, writing position
 * and blur at each step. Landing raises OnSymbolLanded and then the appear-end event. Stop cancels
 * the coroutine and snaps the symbol back to rest with no blur. Instances come from a pool and go
 * back to it through Release.
 */
using System;
using QuavoVia.Easing;
using UnityEngine;

namespace ELNEVIA
{
    /// <summary>
    /// Drops the symbol from startPosOffset onto its resting position with an overshoot, blurring
    /// it by its vertical speed.
    /// </summary>
    [Serializable]
    public class ELNEVIA_SlotSymbolRevealInAnimation : SlotSymbolAnimation
    {
        public float globalSpeed = 1;
        public float speed = 35;
        public float decay = 8;
        public float frequency = 1.25f;
        public float amplitude = 1.25f;
        public float overshootDuration = 1;

        public float motionBlurAmount = 200;

        public Vector3 startPosOffset;

        public EaseStyle fallEaseStyle;
        public EaseStyle overshootEaseStyle;

        /// <summary>
        /// Kept on the instance so that a new Play or a Stop can cancel the movement. The coroutine
        /// runs on the symbol, so it must be stopped on that same symbol.
        /// </summary>
        private Coroutine moveToCoroutine;

        public override void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            var symbol = slotsymbol as ELNEVIA_GridSlotSymbolBase;
            var defaultLocalPos = symbol.defaultRenderLocalPosition;

            slotsymbol.localPosition = defaultLocalPos + startPosOffset;
            slotsymbol.InvokeOnAppearBeginEvent();

            if (moveToCoroutine != null)
            {
                slotsymbol.StopCoroutine(moveToCoroutine);
            }

            moveToCoroutine = slotsymbol.StartCoroutine(CoroutineAnimationUtil.OvershootMovement(
                startPosOffset, defaultLocalPos, globalSpeed,
                speed, amplitude, frequency, decay, overshootDuration, fallEaseStyle, overshootEaseStyle,
                (result, velocity) =>
                {
                    slotsymbol.localPosition = result;
                    // Blur is the vertical change per step divided by smoothDeltaTime. For
                    // example, a change of 0.02 over 0.02 s with motionBlurAmount 200 gives 200.
                    symbol.SetMotionBlurAmount(velocity.y / Time.smoothDeltaTime * motionBlurAmount);
                }, () =>
                {
                    symbol.OnSymbolLanded();
                    slotsymbol.InvokeOnAppearEndEvent();
                }, () => Stop(slotsymbol)));
        }

        public override void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            if (moveToCoroutine != null)
            {
                slotsymbol.StopCoroutine(moveToCoroutine);
            }
            // Cleared so that a pooled instance used again later does not stop a stale coroutine.
            moveToCoroutine = null;

            var symbol = slotsymbol as ELNEVIA_GridSlotSymbolBase;
            symbol.SetMotionBlurAmount(0);
            symbol.localPosition = symbol.defaultRenderLocalPosition;
        }

        public override void Release()
        {
            ObjectPoolManager<ELNEVIA_SlotSymbolRevealInAnimation>.Despawn(this);
        }
    }
}
