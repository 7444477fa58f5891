/*
 * Holds a reveal-out animation configured in the inspector as a template. GetPooledInstance spawns
 * an instance from the pool, and UpdateAnimationParameters copies duration, end offset, blur
 * multiplier and curve onto that instance. Curve reads and writes the template's curve.
 */
using QuavoVia.Pool;

using Spine.Unity;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public class FG2Slot_RevealOutSlotAnimationBehaviour : SlotSymbolAnimationBehaviour
    {
        [SerializeField]
        protected FG2Slot_SlotSymbolRevealOutAnimation _revealAnimation;

        public AnimationCurve Curve
        {
            get => _revealAnimation.movementCurve;
            set => _revealAnimation.movementCurve = value;
        }

        protected override SlotSymbolAnimation GetPooledInstance()
        {
            return ObjectPoolManager<FG2Slot_SlotSymbolRevealOutAnimation>.Spawn();
        }

        protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation)
        {
            var cast = (revealAnimation as FG2Slot_SlotSymbolRevealOutAnimation);
            cast.duration = this._revealAnimation.duration;
            cast.endPosOffset = this._revealAnimation.endPosOffset;
            cast.motionBlurAmountMultiplier = this._revealAnimation.motionBlurAmountMultiplier;
            // AnimationCurve is a reference type, so pooled instances share the template's curve
            // object rather than a copy.
            cast.movementCurve = this._revealAnimation.movementCurve;
            return cast as ANIMATION;
        }
    }
}
