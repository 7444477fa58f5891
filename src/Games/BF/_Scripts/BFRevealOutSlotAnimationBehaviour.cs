/*
 * Gives slot symbols pooled slide-out animations. GetAnimation spawns a
 * BFSlotSymbolRevealOutAnimation and copies the duration, end offset, blur multiplier and curve of
 * the serialized template onto it.
 */
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFRevealOutSlotAnimationBehaviour : SlotSymbolAnimationBehaviour
    {
        [SerializeField] protected BFSlotSymbolRevealOutAnimation _revealAnimation;

        /// <summary>
        /// The copy assigns the same AnimationCurve object, so editing its keys later also changes
        /// animations already handed out.
        /// </summary>
        public AnimationCurve Curve
        {
            get => _revealAnimation.movementCurve;
            set => _revealAnimation.movementCurve = value;
        }

        protected override SlotSymbolAnimation GetPooledInstance() => ObjectPoolManager<BFSlotSymbolRevealOutAnimation>.Spawn();

        protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation)
        {
            var pooledAnimation = revealAnimation as BFSlotSymbolRevealOutAnimation;
            pooledAnimation.duration = _revealAnimation.duration;
            pooledAnimation.endPosOffset = _revealAnimation.endPosOffset;
            pooledAnimation.motionBlurAmountMultiplier = _revealAnimation.motionBlurAmountMultiplier;
            pooledAnimation.movementCurve = _revealAnimation.movementCurve;
            return pooledAnimation as ANIMATION;
        }
    }
}
