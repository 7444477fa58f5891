/*
 * Holds a reveal-in animation configured in the inspector as a template. GetPooledInstance spawns
 * an instance from the pool, and UpdateAnimationParameters copies every tuning field from the
 * template onto that instance. OverShootDuration reads and writes the template, so a change
 * reaches only instances prepared after it.
 */
using QuavoVia.Pool;

using Spine.Unity;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public class FG2Slot_RevealInSlotAnimationBehaviour : SlotSymbolAnimationBehaviour
    {
        [SerializeField]
        protected FG2Slot_SlotSymbolRevealInAnimation revealAnimation;

        public float OverShootDuration
        {
            get => revealAnimation.overshootDuration;
            set => revealAnimation.overshootDuration = value;
        }

        protected override SlotSymbolAnimation GetPooledInstance()
        {
            return ObjectPoolManager<FG2Slot_SlotSymbolRevealInAnimation>.Spawn();
        }

        protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation)
        {
            // The instance passed in is expected to be the pooled reveal-in type from
            // GetPooledInstance.
            var cast = (revealAnimation as FG2Slot_SlotSymbolRevealInAnimation);

            cast.startPosOffset = this.revealAnimation.startPosOffset;
            cast.globalSpeed = this.revealAnimation.globalSpeed;
            cast.speed = this.revealAnimation.speed;
            cast.decay = this.revealAnimation.decay;
            cast.frequency = this.revealAnimation.frequency;
            cast.amplitude = this.revealAnimation.amplitude;
            cast.overshootDuration = this.revealAnimation.overshootDuration;
            cast.motionBlurAmount = this.revealAnimation.motionBlurAmount;
            cast.fallEaseStyle = this.revealAnimation.fallEaseStyle;
            cast.overshootEaseStyle = this.revealAnimation.overshootEaseStyle;

            // Values are copied field by field, so changing the template later does not alter an
            // instance already prepared.
            return cast as ANIMATION;
        }
    }
}
