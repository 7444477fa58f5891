/*
 * Serializable record pairing an order number and symbol type with an RTR_LuckyLeaseGridSlot.
 */
using System;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    [Serializable]
    public struct LuckyLeaseBonusReveal
    {
        public int OrderId;
        public SymbolType SymbolType;
        public RTR_LuckyLeaseGridSlot RTR_LuckyLeaseGridSlot;
    }
}
