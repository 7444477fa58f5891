/*
 * Applies one layer to a GameObject and every descendant, recursing depth first through the child
 * transforms.
 */
using UnityEngine;

namespace _Core._Scripts.Utils
{
    public class LayerUtils
    {
        public static void SetLayerRecursively(GameObject go, int layer)
        {
            go.layer = layer;
            var t = go.transform;
            for (var i = 0; i < t.childCount; i++)
                SetLayerRecursively(t.GetChild(i).gameObject, layer);
        }
    }
}
