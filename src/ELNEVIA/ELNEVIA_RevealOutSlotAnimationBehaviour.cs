/*
 * Inspector holder for the slide-out reveal. Its revealAnimation is a settings template, and the
 * base GetAnimation spawns a pooled ELNEVIA_SlotSymbolRevealOutAnimation and copies the four
 * settings onto it.
 */
using UnityEngine;

namespace ELNEVIA
{
    public class ELNEVIA_RevealOutSlotAnimationBehaviour : SlotSymbolAnimationBehaviour
    {
        [SerializeField]
        protected ELNEVIA_SlotSymbolRevealOutAnimation revealAnimation;

        /// <summary>
        /// Writes the template, so it reaches the animations taken after the change.
        /// </summary>
        public AnimationCurve Curve
        {
            get => revealAnimation.movementCurve;
            set => revealAnimation.movementCurve = value;
        }

        /// <summary>
        /// Must return the reveal-out type, because the cast in UpdateAnimationParameters expects
        /// it.
        /// </summary>
        protected override SlotSymbolAnimation GetPooledInstance()
        {
            return ObjectPoolManager<ELNEVIA_SlotSymbolRevealOutAnimation>.Spawn();
        }

        protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation)
        {
            var animation = revealAnimation as ELNEVIA_SlotSymbolRevealOutAnimation;
            animation.duration = this.revealAnimation.duration;
            animation.endPosOffset = this.revealAnimation.endPosOffset;
            animation.motionBlurAmountMultiplier = this.revealAnimation.motionBlurAmountMultiplier;
            // AnimationCurve is a class, so the instance shares the template's curve object, and
            // editing its keys changes every instance holding it.
            animation.movementCurve = this.revealAnimation.movementCurve;
            return animation as ANIMATION;
        }
    }
}
