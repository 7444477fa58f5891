/*
 * Supplies pooled expectation animations, each configured from the serialized template on this
 * component.
 */
using UnityEngine;

namespace Slot.ELNEVIA {
    public class FG2Slot_ExpectationAnimationBehaviour: SlotSymbolAnimationBehaviour {
        [SerializeField] private FG2Slot_ExpectationAnimation expectationAnimation;

        protected override SlotSymbolAnimation GetPooledInstance() {
            return ObjectPoolManager<FG2Slot_ExpectationAnimation>.Spawn();
        }

        /// <summary>
        /// Copies the template's duration and scale onto the pooled instance, because pooled
        /// instances keep the values from their last use. The argument must be an
        /// FG2Slot_ExpectationAnimation.
        /// </summary>
        protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation) {
            var expectationAnimationParams = revealAnimation as FG2Slot_ExpectationAnimation;
            expectationAnimationParams.duration = expectationAnimation.duration;
            expectationAnimationParams.scale = expectationAnimation.scale;
            return expectationAnimationParams as ANIMATION;
        }
    }
}
