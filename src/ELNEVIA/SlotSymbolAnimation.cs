using System;

namespace ELNEVIA
{
    /// <summary>
    /// Pooled symbol animation whose members do nothing; subclasses supply the behaviour.
    /// </summary>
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
