/*
 * Component wrapper that applies LayerUtils.SetLayerRecursively to its own GameObject and all of
 * its children.
 */
using UnityEngine;

namespace _Core._Scripts.Utils
{
    public class LayerUtilsMonoBehaviour : MonoBehaviour
    {
        public void SetLayerRecursively(int layer)
        {
            LayerUtils.SetLayerRecursively(gameObject, layer);
        }
    }
}
