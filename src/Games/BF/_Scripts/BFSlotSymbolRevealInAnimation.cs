/*
 * Drops a grid symbol into place. Play puts the symbol at its rest position plus startPosOffset,
 * raises appear-begin, then runs an overshoot movement coroutine on the symbol that updates
 * position and motion blur each step. On landing it calls OnSymbolLanded and raises appear-end,
 * and a further callback runs Stop, which clears the blur and snaps the symbol to its rest
 * position. Instances come from and return to a pool through Release.
 */
using System.Collections;
using F = System.Func<System.Collections.IEnumerator>;
using UnityEngine;
using QuavoVia.Easing;
using System;

namespace Games.BF._Scripts
{
    /// <summary>
    /// An adaption of SlotSymbolRevealInAnimationBehaviour to use GridSlotSymbolBase class.
    /// </summary>
    [Serializable]
    public class BFSlotSymbolRevealInAnimation : SlotSymbolAnimation
    {
        /// <summary>
        /// Tuning values are passed straight into OvershootMovement; the behaviour overwrites them
        /// from its template on each spawn.
        /// </summary>
        public float globalSpeed = 1f;
        public float speed = 35f;
        public float decay = 8f;
        public float frequency = 1.25f;
        public float amplitude = 1.25f;
        public float overshootDuration = 1f;
        public float motionBlurAmount = 200f;

        /// <summary>
        /// Handle of the running movement, kept so a replay or Stop can cancel it.
        /// </summary>
        private Coroutine moveToCoroutine;
        public Vector3 startPosOffset;
        public EaseStyle fallEaseStyle;
        public EaseStyle overshootEaseStyle;
        
        public override void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            // The rest position comes from the BF symbol, so Play needs a BFGridSlotSymbolBase.
            var defaultRenderLocalPosition = (slotsymbol as BFGridSlotSymbolBase).defaultRenderLocalPosition;
            slotsymbol.localPosition = defaultRenderLocalPosition + startPosOffset;
            slotsymbol.InvokeOnAppearBeginEvent();
            
            // Cancels an earlier run by this instance so that two coroutines don't both write the
            // position.
            if (moveToCoroutine != null)
            {
                slotsymbol.StopCoroutine(moveToCoroutine);
            }

            moveToCoroutine = slotsymbol.StartCoroutine(CoroutineAnimationUtil.OvershootMovement(startPosOffset, defaultRenderLocalPosition, 
                globalSpeed, speed, amplitude, frequency, decay, overshootDuration, fallEaseStyle, overshootEaseStyle, (result, velocity) =>
            {
                // Each step writes the eased position, then sets blur to velocity.y /
                // smoothDeltaTime × motionBlurAmount: for example, 0.1 / 0.02 × 200 gives 1000.
                slotsymbol.localPosition = result;
                (slotsymbol as BFGridSlotSymbolBase).SetMotionBlurAmount(velocity.y / Time.smoothDeltaTime * motionBlurAmount);
            }, () =>
            {
                (slotsymbol as BFGridSlotSymbolBase).OnSymbolLanded();

                // Raised only after OnSymbolLanded has run.
                slotsymbol.InvokeOnAppearEndEvent();
            }, () =>
            {
                // The last callback resets blur and position through Stop.
                Stop(slotsymbol);
            }));
        }

        /// <summary>
        /// Works whether or not a movement is running: it cancels any coroutine, zeroes the blur
        /// and snaps to the rest position, so an interrupted drop doesn't stay offset.
        /// </summary>
        public override void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            if (moveToCoroutine != null)
            {
                slotsymbol.StopCoroutine(moveToCoroutine);
            }

            moveToCoroutine = null;
            var bfGridSlotSymbolBase = slotsymbol as BFGridSlotSymbolBase;
            bfGridSlotSymbolBase.SetMotionBlurAmount(0f);
            slotsymbol.localPosition = bfGridSlotSymbolBase.defaultRenderLocalPosition;
        }

        /// <summary>
        /// Hands this instance back to the same pool that the behaviour spawns from.
        /// </summary>
        public override void Release()
        {
            ObjectPoolManager<BFSlotSymbolRevealInAnimation>.Despawn(this);
        }
    }
}
