/*
 * A poolable animation whose Play, Stop, Release and ClearReferences are empty virtual methods for
 * subclasses to fill. It comes with a component that hands out an instance by taking one from the
 * pool and applying its parameters.
 */
using UnityEngine;

namespace Slot.ELNEVIA
{
    [System.Serializable]
    public class SlotSymbolAnimation : IPoolableObject
    {
        public bool isReleased { get; set; }

        public bool isPooled { get; set; }

        public virtual void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol) where SLOTSYMBOL : SlotSymbolBase
        {
        }

        public virtual void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol) where SLOTSYMBOL : SlotSymbolBase
        {
        }

        public virtual void Release()
        {
        }

        public virtual void ClearReferences()
        {
        }
    }

    public abstract class SlotSymbolAnimationBehaviour : MonoBehaviour
    {
        public virtual SlotSymbolAnimation GetAnimation()
        {
            // Subclasses supply both steps; the pooled instance is configured before it is
            // returned.
            return UpdateAnimationParameters(GetPooledInstance());
        }

        protected abstract ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation) where ANIMATION : SlotSymbolAnimation, new();

        protected abstract SlotSymbolAnimation GetPooledInstance();
    }
}
