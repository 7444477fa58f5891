/*
 * Inspector holder for the drop-in reveal. The serialized revealAnimation is only a template of
 * settings and is never played itself. The base GetAnimation spawns a pooled
 * ELNEVIA_SlotSymbolRevealInAnimation and copies the template's ten settings onto it, so each
 * symbol plays its own instance and hands it back to the pool through Release.
 */
using UnityEngine;

namespace ELNEVIA
{
    public class ELNEVIA_RevealInSlotAnimationBehaviour : SlotSymbolAnimationBehaviour
    {
        [SerializeField]
        protected ELNEVIA_SlotSymbolRevealInAnimation revealAnimation;

        /// <summary>
        /// Writes the template, so it reaches the animations taken after the change.
        /// </summary>
        public float OverShootDuration
        {
            get => revealAnimation.overshootDuration;
            set => revealAnimation.overshootDuration = value;
        }

        /// <summary>
        /// Spawns from the pool of the concrete reveal-in type, which the cast in
        /// UpdateAnimationParameters depends on.
        /// </summary>
        protected override SlotSymbolAnimation GetPooledInstance()
        {
            return ObjectPoolManager<ELNEVIA_SlotSymbolRevealInAnimation>.Spawn();
        }

        /// <summary>
        /// Pooled instances keep the values of an earlier use, so every setting is copied.
        /// </summary>
        protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation)
        {
            // The parameter shadows the template field, so the template is reached through this.
            var animation = revealAnimation as ELNEVIA_SlotSymbolRevealInAnimation;
            animation.startPosOffset = this.revealAnimation.startPosOffset;
            animation.globalSpeed = this.revealAnimation.globalSpeed;
            animation.speed = this.revealAnimation.speed;
            animation.decay = this.revealAnimation.decay;
            animation.frequency = this.revealAnimation.frequency;
            animation.amplitude = this.revealAnimation.amplitude;
            animation.overshootDuration = this.revealAnimation.overshootDuration;
            animation.motionBlurAmount = this.revealAnimation.motionBlurAmount;
            animation.fallEaseStyle = this.revealAnimation.fallEaseStyle;
            animation.overshootEaseStyle = this.revealAnimation.overshootEaseStyle;
            return animation as ANIMATION;
        }
    }
}
