/*
 * Supplies pooled reveal-out animations configured from a serialized template; Curve reads and
 * writes the template's movement curve.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace DoubleEagle
{
    public class DE_RevealOutSlotAnimationBehaviour : SlotSymbolAnimationBehaviour
    {
        [SerializeField]
        protected DE_SlotSymbolRevealOutAnimation _revealAnimation;

        public AnimationCurve Curve
        {
            get
            {
                return _revealAnimation.movementCurve;
            }
            set
            {
                _revealAnimation.movementCurve = value;
            }
        }

        protected override SlotSymbolAnimation GetPooledInstance()
        {
            // Taken from the shared pool; the animation's Release returns it.
            return ObjectPoolManager<DE_SlotSymbolRevealOutAnimation>.Spawn();
        }

        protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation)
        {
            var newRevealAnimation = revealAnimation as DE_SlotSymbolRevealOutAnimation;
            newRevealAnimation.duration = _revealAnimation.duration;
            newRevealAnimation.endPosOffset = _revealAnimation.endPosOffset;
            newRevealAnimation.motionBlurAmountMultiplier = _revealAnimation.motionBlurAmountMultiplier;
            // The curve is assigned by reference, so pooled instances share the template's
            // AnimationCurve object, and edits made through Curve reach them all.
            newRevealAnimation.movementCurve = _revealAnimation.movementCurve;

            return newRevealAnimation as ANIMATION;
        }
    }
}
