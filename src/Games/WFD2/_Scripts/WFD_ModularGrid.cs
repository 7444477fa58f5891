using System;
using DG.Tweening;
using UnityEngine;
using Games.WFD2._Scripts;
using Spine;
using Spine.Unity;
using UnityEngine.UI;
using _Core._Scripts.Utility;

namespace Games.WFD2._Scripts
{
    /// <summary>
    /// Serializable so Inspector lists can map a symbol type to its win-line sound.
    /// </summary>
    [Serializable]
    public struct WinLineAudioClipConfig
    {
        public SymbolType Type;
        public CustomAudioClip SymbolAudioClip;
    }

    /// <summary>
    /// Struct for the composition of a symbol
    /// </summary>
    [Serializable]
    public struct SymbolComposition
    {
        /// <summary>
        /// The sprite for the symbol
        /// </summary>
        public Sprite Sprite;
        
        /// <summary>
        /// The local position of this sprite
        /// </summary>
        public Rect Position;
        
        /// <summary>
        /// The local rotation of this sprite
        /// </summary>
        public Quaternion Rotation;
    }
    
    /// <summary>
    /// Copying this struct copies the array reference, so copies share the same plays.
    /// </summary>
    public struct WildFreeplaysData
    {
        public Play[] plays;
        
        public int initialPlaysCount;

        /// <summary>
        /// The outcome of one play: symbols, win lines, substitution, prize and playsAward.
        /// </summary>
        public struct Play
        {
            public WinlineData[] winlinesData;
            
            public SymbolType[] symbols;
            
            public SubstitutionData SubstitutionData;
            
            public int prize;
            
            public int playsAward;
            
            public bool expandedWild;
        }
    }
}
