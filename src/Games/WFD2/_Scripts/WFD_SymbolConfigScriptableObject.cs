/*
 * Asset that lists display settings per symbol type. GetConfigOfSymbol returns the first entry
 * with a matching type, or logs an error and returns a default struct whose references are all
 * null.
 */
using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.Timeline;

namespace Games.WFD2._Scripts
{
    public class WFD_SymbolConfigScriptableObject : ScriptableObject
    {
        [field: SerializeField] public List<SymbolConfig> SymbolConfigs { get; private set; }

        public SymbolConfig GetConfigOfSymbol(SymbolType type)
        {
            foreach (var config in SymbolConfigs)
            {
                if (config.SymbolType == type)
                {
                    return config;
                }
            }
            Debug.LogError("SymbolConfig Not Found for " + type.ToString());
            return default;
        }

    }
    [Serializable]
    public struct SymbolConfig
    {
        [Header("Symbol Configs")]
        public SymbolType SymbolType;

        /// <summary>
        /// Read as four outward margins in anchor units, not as a position and size.
        /// </summary>
        public Rect SymbolScale;

        public bool PreserveAspectRatio;

        [Header("Symbol Composition")]

        public SymbolComposition background;

        public SymbolComposition upBorder;

        public SymbolComposition downBorder;

        public TimelineAsset SymbolIdleAnimationDirector;

        [Header("WinLine Timeline Animation")]
        public TimelineAsset SymbolAnimationDirector;

        [Header("Spine")]

        public string SymbolAnimationName;
        /// <summary>
        /// Number of skeleton copies created up front when the pool for SymbolSkeletonPrefab is
        /// built.
        /// </summary>
        public int cacheCount;
        public GameObject SymbolSkeletonPrefab;
        /// <summary>
        /// True only when an idle timeline is assigned.
        /// </summary>
        public bool HasIdleAnimation => SymbolIdleAnimationDirector;
    }
}
