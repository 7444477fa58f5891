/*
 * Serializable per-symbol settings that pair a symbol type with the timeline assets for its win
 * line, landing and idle-breaker animations.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;

namespace Games.RTR2._Scripts.Grid
{
    [Serializable]
    public struct SymbolConfig
    {
        [Header("Symbol Configs")]
        public SymbolType SymbolType;

        [Header("Timeline Animations")]
        public TimelineAsset SymbolWinLineDirector;
        public TimelineAsset SymbolLandingDirector;
        public TimelineAsset SymbolIdleBreakerDirector;
    }
}
