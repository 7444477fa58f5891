/*
 * Supplies a symbol animation: GetAnimation takes an instance from the subclass's pool and passes
 * it to the subclass to configure before returning it.
 */
using UnityEngine;


namespace DoubleEagle
{
    public abstract class SlotSymbolAnimationBehaviour : MonoBehaviour
    {
        protected abstract ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation) where ANIMATION : SlotSymbolAnimation, new();

        protected abstract SlotSymbolAnimation GetPooledInstance();

        public virtual SlotSymbolAnimation GetAnimation()
        {
            return UpdateAnimationParameters( GetPooledInstance(  ) );
        }
    }
}
