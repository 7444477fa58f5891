/*
 * Supplies pooled reveal-in animations whose settings are copied from a serialized template, so
 * each instance plays with the values set on this behaviour. OverShootDuration reads and writes
 * the template, so a change reaches instances configured afterwards.
 */
using QuavoVia.Easing;
using UnityEngine;

namespace DoubleEagle
{
    public class DE_RevealInSlotAnimationBehaviour : SlotSymbolAnimationBehaviour
    {
        [SerializeField]
        protected DE_SlotSymbolRevealInAnimation revealAnimation;

        public float OverShootDuration
        {
            get
            {
                return revealAnimation.overshootDuration;
            }
            set
            {
                revealAnimation.overshootDuration = value;
            }
        }


        protected override SlotSymbolAnimation GetPooledInstance()
        {
            // Instances come from the shared pool, and the animation's Release returns them.
            return ObjectPoolManager<DE_SlotSymbolRevealInAnimation>.Spawn();
        }

        protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation)
        {
            // Every tuning field is copied because a pooled instance may still hold values from an
            // earlier use; the cast expects the reveal-in type.
            var newRevealAnimation = revealAnimation as DE_SlotSymbolRevealInAnimation;
            newRevealAnimation.startPosOffset = this.revealAnimation.startPosOffset;
            newRevealAnimation.globalSpeed = this.revealAnimation.globalSpeed;
            newRevealAnimation.speed = this.revealAnimation.speed;
            newRevealAnimation.decay = this.revealAnimation.decay;
            newRevealAnimation.frequency = this.revealAnimation.frequency;
            newRevealAnimation.amplitude = this.revealAnimation.amplitude;
            newRevealAnimation.overshootDuration = this.revealAnimation.overshootDuration;
            newRevealAnimation.motionBlurAmount = this.revealAnimation.motionBlurAmount;
            newRevealAnimation.fallEaseStyle = this.revealAnimation.fallEaseStyle;
            newRevealAnimation.overshootEaseStyle = this.revealAnimation.overshootEaseStyle;


            return newRevealAnimation as ANIMATION;
        }
    }
}
