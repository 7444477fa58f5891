/*
 * Serializable pair of line match patterns and a bonus-triggering flag, editable in the inspector.
 */
using System;
using System.Collections.Generic;
using static PaytableValues.Logic;
using UnityEngine;

namespace ELNEVIA
{
    [Serializable]
    public struct ELNEVIA_WinlineControllerData
    {
        public List<LineMatchPattern> lineMatchPattern;
        public bool bonusTriggering;
    }
}
