/*
 * Poolable base for a symbol animation: Play, Stop, Release and ClearReferences do nothing here,
 * and the two flags carry the state IPoolableObject requires.
 */
using System;


namespace DoubleEagle
{
    [Serializable]
    public class SlotSymbolAnimation : IPoolableObject
    {
        public bool isReleased { get; set; }
        public bool isPooled { get; set; }

        public virtual void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol) where SLOTSYMBOL : SlotSymbolBase { }
        public virtual void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol) where SLOTSYMBOL : SlotSymbolBase { }

        public virtual void Release() { }

        public virtual void ClearReferences() { }
    }
}
