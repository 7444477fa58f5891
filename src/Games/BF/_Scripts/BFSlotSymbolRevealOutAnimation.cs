/*
 * Slides a grid symbol out. Play resets the symbol to its rest position, raises hide-begin, then
 * moves it by endPosOffset over duration seconds along movementCurve. Motion blur is set from how
 * fast the eased value changes. On completion it raises hide-end, and Stop clears only the blur,
 * not the position.
 */
using System;
using UnityEngine;

namespace Games.BF._Scripts
{
    /// <summary>
    /// An adaption of SlotSymbolRevealOutAnimationBehaviour to use GridSlotSymbolBase class.
    /// </summary>
    [Serializable]
    public class BFSlotSymbolRevealOutAnimation : SlotSymbolAnimation
    {
        public Vector3 endPosOffset;
        public float duration;
        public AnimationCurve movementCurve;
        public float motionBlurAmountMultiplier;
        
        public override void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            // The previous eased value, held by the step callback so each step can take a
            // difference.
            float lastV = 0f;
            var defaultRenderLocalPosition = (slotsymbol as BFGridSlotSymbolBase).defaultRenderLocalPosition;
            slotsymbol.localPosition = defaultRenderLocalPosition;
            slotsymbol.InvokeOnHideBeginEvent();
            slotsymbol.MoveTo(duration, 0f, endPosOffset, true, Interpolator.Get(movementCurve), (t, v) =>
            {
                // For example, v going from 0.40 to 0.46 with smoothDeltaTime 0.02 gives a
                // velocity of 3, which is then scaled by motionBlurAmountMultiplier.
                var velocity = (v - lastV) / Time.smoothDeltaTime;
                (slotsymbol as BFGridSlotSymbolBase).SetMotionBlurAmount(velocity * motionBlurAmountMultiplier);
                lastV = v;
            }, () =>
            {
                slotsymbol.InvokeOnHideEndEvent();
                Stop(slotsymbol);
            });
        }

        public override void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            (slotsymbol as BFGridSlotSymbolBase).SetMotionBlurAmount(0f);
        }

        public override void Release()
        {
            ObjectPoolManager<BFSlotSymbolRevealOutAnimation>.Despawn(this);
        }
    }
}
