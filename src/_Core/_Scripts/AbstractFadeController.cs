/*
 * Base contract for moving objects into and out of a faded layer, one at a time or all at once,
 * with an optional high-priority route that subclasses implement.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _Core._Scripts
{
    public abstract class AbstractFadeController : MonoBehaviour
    {
        public abstract void CacheComponents<T>(List<T> components, bool forceCacheRefresh = false) where T : Component;
        public abstract void FadeTargetObject(Transform objectToFade, bool isHighPriority = false);
        public abstract void FadeAllObjects();
        public abstract void UnFadeTargetObject(Transform objectToUnFade, bool isHighPriority = false);
        public abstract void UnFadeAllObjects();
    }
}
