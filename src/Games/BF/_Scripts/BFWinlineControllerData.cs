/*
 * Serializable pairing of line match patterns with a flag that marks whether they trigger a bonus.
 */
using System.Collections.Generic;

namespace Games.BF._Scripts
{
    [System.Serializable]
    public struct BFWinlineControllerData
    {
        public List<PaytableValues.Logic.LineMatchPattern> lineMatchPattern;
        public bool bonusTriggering;
    }
}
