using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;

namespace _Core._Scripts.Utility.Components
{
    public class Grid2DImagePlotter : MonoBehaviour
    {
        public bool enabledInPlayMode;
        public Vector2Int gridSize;
        public Vector2 SpacingPercentage;
        private List<RectTransform> children = new List<RectTransform>();
    }
}
