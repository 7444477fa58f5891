using UnityEngine;

namespace DoubleEagle
{
    /// <summary>
    /// Hands out pooled expectation animations carrying the inspector's duration and scale.
    /// </summary>
    public class DE_ExpectationAnimationBehaviour : SlotSymbolAnimationBehaviour
    {
        [SerializeField] private DE_ExpectationAnimation expectationAnimation;

        protected override SlotSymbolAnimation GetPooledInstance()
        {
            return ObjectPoolManager<DE_ExpectationAnimation>.Spawn();
        }

        /// <summary>
        /// Pooled instances may keep values from an earlier use, so the settings are copied on
        /// every hand-out.
        /// </summary>
        protected override ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION animation)
        {
            var pooled = animation as DE_ExpectationAnimation;
            pooled.duration = expectationAnimation.duration;
            pooled.scale = expectationAnimation.scale;
            return pooled as ANIMATION;
        }
    }
}
