/*
 * Enumerations for grid phases, reveal event kinds and reveal spin styles, plus a win line record.
 * That record holds the line's prize, the indexes of its slots, target positions and a pooled line
 * object.
 */
using System.Collections.Generic;
using QuavoVia.Pool;
using UnityEngine;

namespace Grid.OldModularGrid
{
    public enum GridState
    {
        None,
        Anticipation,
        Reveal,
        Collect,
        WinLine,
        Prize,
        WinLineLoop,
        WaitingWinLineLoopFinish,
        Substitution,
        Hide,
        WinSignal
    }

    public enum RevealEventKind
    {
        None,
        Hide,
        Show,
        Expectation
    }

    public enum RevealSpinType
    {
        None,
        Cascade,
        Reel
    }

    public struct WinLineConfig
    {
        public int prize;
        public List<int> slotIndexes;
        public List<Vector3> targetPositions;

        public PoolObjectBehaviour lineInstance;
    }
}
