using System;
using System.Collections.Generic;
using static PaytableValues.Logic;

namespace DoubleEagle
{
    /// <summary>
    /// Data handed to the winline controllers: the paytable's line patterns, indexed by winline
    /// line, and whether the shown winlines trigger a bonus.
    /// </summary>
    [Serializable]
    public struct DE_WinlineControllerData
    {
        public List<LineMatchPattern> lineMatchPattern;
        public bool bonusTriggering;
    }
}
