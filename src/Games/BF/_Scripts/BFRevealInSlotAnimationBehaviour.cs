using UnityEngine;

namespace Games.BF._Scripts
{
    /// <summary>
    /// Inspector-set template for the reveal-in; each GetAnimation call spawns a pooled instance
    /// and copies these settings into it.
    /// </summary>
    public class BFRevealInSlotAnimationBehaviour : SlotSymbolAnimationBehaviour
    {
        [SerializeField] protected BFSlotSymbolRevealInAnimation revealAnimation;
        
        public float OverShootDuration
        {
            get => revealAnimation.overshootDuration;
            set => revealAnimation.overshootDuration = value;
        }

        protected override SlotSymbolAnimation GetPooledInstance() => ObjectPoolManager<BFSlotSymbolRevealInAnimation>.Spawn();

        /// <summary>
        /// Copies every tunable field from the serialized template onto the pooled instance, so a
        /// reused instance gets these values overwritten. A new field on the animation class needs
        /// a line here too.
        /// </summary>
        protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation)
        {
            var revealAnimation1 = revealAnimation as BFSlotSymbolRevealInAnimation;
            revealAnimation1.startPosOffset = this.revealAnimation.startPosOffset;
            revealAnimation1.globalSpeed = this.revealAnimation.globalSpeed;
            revealAnimation1.speed = this.revealAnimation.speed;
            revealAnimation1.decay = this.revealAnimation.decay;
            revealAnimation1.frequency = this.revealAnimation.frequency;
            revealAnimation1.amplitude = this.revealAnimation.amplitude;
            revealAnimation1.overshootDuration = this.revealAnimation.overshootDuration;
            revealAnimation1.motionBlurAmount = this.revealAnimation.motionBlurAmount;
            revealAnimation1.fallEaseStyle = this.revealAnimation.fallEaseStyle;
            revealAnimation1.overshootEaseStyle = this.revealAnimation.overshootEaseStyle;
            return revealAnimation1 as ANIMATION;
        }
    }
}
