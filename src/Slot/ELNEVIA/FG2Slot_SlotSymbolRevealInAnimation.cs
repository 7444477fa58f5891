/*
 * A pooled drop-in motion for FG2Slot_GridSlotSymbolBase symbols. Play places the symbol at its
 * resting position plus startPosOffset and raises appear-begin. It then runs an overshoot movement
 * coroutine on the symbol that writes position and a velocity-based blur each step. On landing it
 * calls OnSymbolLanded and then raises appear-end. Stop, also passed as the coroutine's last
 * callback, halts the motion, clears blur and snaps to rest. Release returns the instance to the
 * pool.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using QuavoVia.Easing;
using QuavoVia.Pool;
using UnityEngine;

namespace Slot.ELNEVIA
{
    [Serializable]
    public class FG2Slot_SlotSymbolRevealInAnimation : SlotSymbolAnimation
    {
        public float globalSpeed = 1;
        public float speed = 35;
        public float decay = 8;
        public float frequency = 1.25f;
        public float amplitude = 1.25f;
        public float overshootDuration = 1;

        /// <summary>
        /// Blur each step is velocity.y divided by Time.smoothDeltaTime, times this value; for
        /// example 0.02 / 0.016 * 200 = 250.
        /// </summary>
        public float motionBlurAmount = 200;

        public Vector3 startPosOffset;

        public QuavoVia.Easing.EaseStyle fallEaseStyle;
        public QuavoVia.Easing.EaseStyle overshootEaseStyle;

        private Coroutine moveToCoroutine;

        public override void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            var defaultLocalPos = (slotsymbol as FG2Slot_GridSlotSymbolBase).defaultRenderLocalPosition;

            slotsymbol.localPosition = defaultLocalPos + startPosOffset;

            slotsymbol.InvokeOnAppearBeginEvent();

            // A run left on this instance is stopped before a new one starts.
            if (moveToCoroutine != null)
            {
                slotsymbol.StopCoroutine(moveToCoroutine);
            }

            moveToCoroutine = slotsymbol.StartCoroutine(CoroutineAnimationUtil.OvershootMovement(
                startPosOffset,
                defaultLocalPos,
                globalSpeed,
                speed,
                amplitude: amplitude,
                frequence: frequency,
                decay: decay,
                overshootDuration: overshootDuration,
                fallEaseStyle, overshootEaseStyle,
                (result, velocity) =>
                {
                    slotsymbol.localPosition = result;
                    (slotsymbol as FG2Slot_GridSlotSymbolBase).SetMotionBlurAmount(velocity.y / Time.smoothDeltaTime * motionBlurAmount);
                }, () => {
                    (slotsymbol as FG2Slot_GridSlotSymbolBase).OnSymbolLanded();
                    slotsymbol.InvokeOnAppearEndEvent();
                },() => Stop(slotsymbol)
            ));
        }

        public override void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            if (moveToCoroutine != null)
            {
                slotsymbol.StopCoroutine(moveToCoroutine);
            }
            // Cleared so a later Stop only resets blur and position.
            moveToCoroutine = null;

            var cast = (slotsymbol as FG2Slot_GridSlotSymbolBase);

            cast.SetMotionBlurAmount(0);
            cast.localPosition = cast.defaultRenderLocalPosition;
        }

        public override void Release()
        {
            // Callers stop the motion before releasing it, since the pool may hand this instance
            // to another symbol.
            ObjectPoolManager<FG2Slot_SlotSymbolRevealInAnimation>.Despawn(this);
        }
    }
}
