/*
 * Plays the slide-out reveal on one symbol through the symbol's MoveTo, raising the hide-begin and
 * hide-end events around it and turning the curve's rate of change into motion blur. Stop only
 * clears the blur.
 */
using System;
using UnityEngine;

namespace ELNEVIA
{
    /// <summary>
    /// Moves the symbol from its resting position by endPosOffset along movementCurve, blurring it
    /// by the curve's speed.
    /// </summary>
    [Serializable]
    public class ELNEVIA_SlotSymbolRevealOutAnimation : SlotSymbolAnimation
    {
        public Vector3 endPosOffset;
        public float duration;
        public AnimationCurve movementCurve;

        public float motionBlurAmountMultiplier;

        public override void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            // Holds the previous curve value between steps. Because it is local, each Play starts
            // from 0.
            float lastV = 0;
            var symbol = slotsymbol as ELNEVIA_GridSlotSymbolBase;

            slotsymbol.localPosition = symbol.defaultRenderLocalPosition;
            slotsymbol.InvokeOnHideBeginEvent();
            slotsymbol.MoveTo(duration, 0f, endPosOffset, true, Interpolator.Get(movementCurve), (t, v) =>
            {
                // For example, curve values of 0.20 and then 0.25 over a smoothDeltaTime of 0.02
                // give a speed of 2.5, which is then scaled by motionBlurAmountMultiplier.
                var speed = (v - lastV) / Time.smoothDeltaTime;
                symbol.SetMotionBlurAmount(speed * motionBlurAmountMultiplier);
                lastV = v;
            }, () =>
            {
                slotsymbol.InvokeOnHideEndEvent();
                Stop(slotsymbol);
            });
        }

        public override void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            (slotsymbol as ELNEVIA_GridSlotSymbolBase).SetMotionBlurAmount(0);
        }

        public override void Release()
        {
            ObjectPoolManager<ELNEVIA_SlotSymbolRevealOutAnimation>.Despawn(this);
        }
    }
}
