/*
 * Holds the coin kinds enum and the serializable data the winline controller uses.
 */
using System;
using System.Collections.Generic;
using static PaytableValues.Logic;

namespace Slot.ELNEVIA
{
    public enum COIN_TYPE { PRIZE, LEVELUP, COIN, JUNK }

    [Serializable]
    public struct FG2Slot_WinlineControllerData
    {
        public List<LineMatchPattern> lineMatchPattern;
        public bool bonusTriggering;
    }
}
