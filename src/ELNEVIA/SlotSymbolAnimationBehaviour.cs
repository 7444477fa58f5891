using UnityEngine;

namespace ELNEVIA
{
    /// <summary>
    /// Inspector holder of one animation's settings: each GetAnimation takes a pooled instance and
    /// copies the settings onto it.
    /// </summary>
    public abstract class SlotSymbolAnimationBehaviour : MonoBehaviour
    {
        public virtual SlotSymbolAnimation GetAnimation()
        {
            return UpdateAnimationParameters(GetPooledInstance());
        }

        protected abstract ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation) where ANIMATION : SlotSymbolAnimation, new();

        protected abstract SlotSymbolAnimation GetPooledInstance();
    }
}
