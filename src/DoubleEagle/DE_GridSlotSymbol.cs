using System.Collections.Generic;
using UnityEngine;

namespace DoubleEagle
{
    /// <summary>
    /// Base-game symbol: adds the expectation pulse, idle breakers and named sprite animations to
    /// the falling symbol.
    /// </summary>
    public class DE_GridSlotSymbol : DE_GridSlotSymbolBase
    {
        /// <summary>
        /// Set by the grid before every reveal.
        /// </summary>
        [HideInInspector]
        public SlotSymbolAnimationBehaviour expectationAnimationBehaviour;

        private SlotSymbolAnimation expectationAnimation;
        protected IDDescriptor idleBreakerIDDescriptor = new IDDescriptor("idlebreaker");

        /// <summary>
        /// Each Expect takes a fresh animation from the behaviour; StopExpect stops and releases it.
        /// </summary>
        public override void Expect()
        {
            base.Expect();

            expectationAnimation = expectationAnimationBehaviour.GetAnimation();
            expectationAnimation.Play(this);
        }

        /// <summary>
        /// Resetting also ends a running expectation.
        /// </summary>
        public override void ResetAnimation()
        {
            base.ResetAnimation();
            StopExpect();
        }

        public void StopExpect()
        {
            expectationAnimation?.Stop(this);
            expectationAnimation?.Release();
            expectationAnimation = null;
        }

        /// <summary>
        /// Plays the idle breaker once, then rewinds the sprite to its first frame.
        /// </summary>
        public void PlayIdleBreaker()
        {
            spriteAnimationController.Play(idleBreakerIDDescriptor.idHash, SymbolTypeMapper.GetHashFromType(Symbol),
                1, false, 0, null, null, RewindToFirstFrame);
        }

        /// <summary>
        /// Looks only at the first animation definition of the symbol; none means no breaker.
        /// </summary>
        public bool HasIdleBreakerAnimation()
        {
            List<ObjectAnimationsDefinition<Sprite, string>> definitions =
                spriteAnimationController.Library.GetObjects(GetSymbolHash());
            if (definitions.Count == 0 || definitions[0] == null)
            {
                return false;
            }

            for (int i = 0; i < definitions[0].Animations.Count; i++)
            {
                if (definitions[0].Animations[i].HashID.Equals(idleBreakerIDDescriptor.idHash))
                {
                    return true;
                }
            }

            return false;
        }

        public void PlayAnimation(IDDescriptor animationID)
        {
            spriteAnimationController.Play(animationID.idHash, SymbolTypeMapper.GetHashFromType(Symbol));
        }

        private void RewindToFirstFrame()
        {
            spriteAnimationController.externalControlled = true;
            spriteAnimationController.SetNormalizedTime(0.0f);
            spriteAnimationController.externalControlled = false;
        }
    }
}
