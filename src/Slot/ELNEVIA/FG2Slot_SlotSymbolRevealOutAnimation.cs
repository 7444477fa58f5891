/*
 * A pooled hide motion for FG2Slot_GridSlotSymbolBase symbols. Play places the symbol at rest,
 * raises hide-begin and uses MoveTo to move it toward endPosOffset over duration, following
 * movementCurve. Along the way it sets blur from how fast the curve value changes. When the move
 * ends it raises hide-end and clears the blur. Release returns the instance to the pool.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using QuavoVia.Easing;
using QuavoVia.Pool;
using UnityEngine;

namespace Slot.ELNEVIA
{
    [Serializable]
    public class FG2Slot_SlotSymbolRevealOutAnimation : SlotSymbolAnimation
    {
        public Vector3 endPosOffset;
        public float duration;
        public AnimationCurve movementCurve;

        public float motionBlurAmountMultiplier;

        public override void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            // Starts at 0 on each Play, so the first step measures from the curve's start.
            float lastV = 0;
            var cast = (slotsymbol as FG2Slot_GridSlotSymbolBase);
            var defaultLocalPos = cast.defaultRenderLocalPosition;

            slotsymbol.localPosition = defaultLocalPos;
            
            slotsymbol.InvokeOnHideBeginEvent();
            slotsymbol.MoveTo(duration, 0f, endPosOffset, true, Interpolator.Get(movementCurve), (t, v) =>
            {
                // Rate of change of the curve value: going from 0.30 to 0.35 over a 0.016 smoothed
                // frame gives 3.125, which is then scaled by motionBlurAmountMultiplier.
                var speed = (v - lastV) / Time.smoothDeltaTime;
                cast.SetMotionBlurAmount(speed * motionBlurAmountMultiplier);
                lastV = v;
            }, () =>
            {
                slotsymbol.InvokeOnHideEndEvent();
                Stop(slotsymbol);
            });
        }

        public override void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            (slotsymbol as FG2Slot_GridSlotSymbolBase).SetMotionBlurAmount(0);
        }

        public override void Release()
        {
            // Returned to the pool for reuse by the next GetPooledInstance.
            ObjectPoolManager<FG2Slot_SlotSymbolRevealOutAnimation>.Despawn(this);
        }
    }
}
