/*
 * Supplies drop-in reveal animations for slot symbols. A BFSlotSymbolRevealInAnimation edited in
 * the inspector serves as a template. Each request spawns a pooled instance and copies every
 * tuning value from the template onto it, so one configured component can drive many separate
 * animations.
 */
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFRevealInSlotAnimationBehaviour : SlotSymbolAnimationBehaviour
    {
        /// <summary>
        /// Template only: its values are copied onto each pooled instance that GetAnimation
        /// returns.
        /// </summary>
        [SerializeField] protected BFSlotSymbolRevealInAnimation revealAnimation;
        
        /// <summary>
        /// Reads and writes the template, so a change affects only animations fetched afterwards,
        /// not instances already copied.
        /// </summary>
        public float OverShootDuration
        {
            get => revealAnimation.overshootDuration;
            set => revealAnimation.overshootDuration = value;
        }

        protected override SlotSymbolAnimation GetPooledInstance() => ObjectPoolManager<BFSlotSymbolRevealInAnimation>.Spawn();

        protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation)
        {
            // Relies on GetPooledInstance spawning this same type. The parameter name hides the
            // field, which is why the template is reached through this.revealAnimation.
            var pooledAnimation = revealAnimation as BFSlotSymbolRevealInAnimation;
            pooledAnimation.startPosOffset = this.revealAnimation.startPosOffset;
            pooledAnimation.globalSpeed = this.revealAnimation.globalSpeed;
            pooledAnimation.speed = this.revealAnimation.speed;
            pooledAnimation.decay = this.revealAnimation.decay;
            pooledAnimation.frequency = this.revealAnimation.frequency;
            pooledAnimation.amplitude = this.revealAnimation.amplitude;
            pooledAnimation.overshootDuration = this.revealAnimation.overshootDuration;
            pooledAnimation.motionBlurAmount = this.revealAnimation.motionBlurAmount;
            pooledAnimation.fallEaseStyle = this.revealAnimation.fallEaseStyle;
            pooledAnimation.overshootEaseStyle = this.revealAnimation.overshootEaseStyle;
            return pooledAnimation as ANIMATION;
        }
    }
}
