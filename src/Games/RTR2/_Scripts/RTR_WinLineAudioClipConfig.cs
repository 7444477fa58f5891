/*
 * Serializable pairing of a symbol type with an audio clip for it.
 */
using System;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    [Serializable]
    public struct RTR_WinLineAudioClipConfig
    {
        public SymbolType Type;
        public CustomAudioClip SymbolAudioClip;
    }
}
