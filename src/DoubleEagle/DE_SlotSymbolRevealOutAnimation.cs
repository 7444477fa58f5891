/*
 * Moves a grid symbol from its resting position by endPosOffset over duration, following
 * movementCurve. It raises the hide begin and end events, and on each step writes motion blur from
 * how fast the curve value changes.
 */
using System;
using UnityEngine;

namespace DoubleEagle
{
    [Serializable]
    public class DE_SlotSymbolRevealOutAnimation : SlotSymbolAnimation
    {
        public Vector3 endPosOffset;
        public float duration; //transition duration
        public AnimationCurve movementCurve;
        public float motionBlurAmountMultiplier;

        public override void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            // Holds the previous curve value, local to this play so each run starts from zero.
            float lastV = 0;

            var defaultRenderLocalPosition = ((DE_GridSlotSymbolBase)((object)slotsymbol)).defaultRenderLocalPosition;

            slotsymbol.localPosition = defaultRenderLocalPosition;
            slotsymbol.InvokeOnHideBeginEvent();
            slotsymbol.MoveTo(duration, 0, endPosOffset, true, Interpolator.Get(movementCurve), (t,v) =>
            {
                // For example, v going from 0.30 to 0.35 at a frame time of 0.02 gives 2.5, which
                // is then scaled by motionBlurAmountMultiplier.
                float velocity = (v - lastV) / Time.smoothDeltaTime;

                ((DE_GridSlotSymbolBase)((object)slotsymbol)).SetMotionBlurAmount(velocity * motionBlurAmountMultiplier);

                lastV = v;
            }

            , () =>
            {
                slotsymbol.InvokeOnHideEndEvent();
                // The blur is cleared after the hide end event, so the hidden symbol is left with
                // no smear.
                Stop(slotsymbol);
            });
        }

        public override void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            ((DE_GridSlotSymbolBase)((object)slotsymbol)).SetMotionBlurAmount(0);
        }

        public override void Release()
        {
            ObjectPoolManager<DE_SlotSymbolRevealOutAnimation>.Despawn(this);
        }
    }
}
