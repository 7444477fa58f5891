/*
 * Defines the poolable animation base, whose Play, Stop, Release and ClearReferences do nothing
 * until overridden. It also defines the component base, whose GetAnimation spawns a pooled
 * instance and copies the configured parameters onto it in one call.
 */
using System;
using UnityEngine;

namespace Games.BF._Scripts
{
    [Serializable]
    public class SlotSymbolAnimation : IPoolableObject
    {
        public bool isReleased { get; set; }
        public bool isPooled { get; set; }
        
        public virtual void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol) where SLOTSYMBOL : SlotSymbolBase
        { }

        public virtual void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol) where SLOTSYMBOL : SlotSymbolBase
        { }

        public virtual void Release()
        { }

        public virtual void ClearReferences()
        { }
    }
    
    public abstract class SlotSymbolAnimationBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Implementations copy their template's values onto the given instance and return it.
        /// </summary>
        protected abstract ANIMATION UpdateAnimationParameters<ANIMATION>(ANIMATION revealAnimation) where ANIMATION : SlotSymbolAnimation, new();

        protected abstract SlotSymbolAnimation GetPooledInstance();

        /// <summary>
        /// Callers get a configured animation; returning it to the pool goes through its Release.
        /// </summary>
        public virtual SlotSymbolAnimation GetAnimation()
        {
            return UpdateAnimationParameters(GetPooledInstance());
        }
    }
}
