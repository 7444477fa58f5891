using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFRevealOutSlotAnimationBehaviour : SlotSymbolAnimationBehaviour
    {
        [SerializeField] protected BFSlotSymbolRevealOutAnimation _revealAnimation;

        /// <summary>
        /// The setter edits the template, so it only affects animations fetched afterwards.
        /// </summary>
        public AnimationCurve Curve
        {
            get => _revealAnimation.movementCurve;
            set => _revealAnimation.movementCurve = value;
        }

        protected override SlotSymbolAnimation GetPooledInstance() => ObjectPoolManager<BFSlotSymbolRevealOutAnimation>.Spawn();

        /// <summary>
        /// Overwrites the pooled instance's settings from the serialized template; a new field on
        /// BFSlotSymbolRevealOutAnimation needs a line here or reused instances keep earlier
        /// values.
        /// </summary>
        protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation)
        {
            var revealAnimation1 = revealAnimation as BFSlotSymbolRevealOutAnimation;
            revealAnimation1.duration = _revealAnimation.duration;
            revealAnimation1.endPosOffset = _revealAnimation.endPosOffset;
            revealAnimation1.motionBlurAmountMultiplier = _revealAnimation.motionBlurAmountMultiplier;
            revealAnimation1.movementCurve = _revealAnimation.movementCurve;
            return revealAnimation1 as ANIMATION;
        }
    }
}
