/*
 * Dims everything except highlighted objects by placing a semi-transparent overlay image among
 * them in sibling order. Each cached component gets a fixed index from 1 upward, and the overlay
 * gets index 0. Faded objects are ordered by index alone, which puts them below the overlay's
 * order of 99. Unfaded objects add 100, which puts them above it. Every change re-sorts the list
 * and rewrites sibling indexes, so later siblings draw on top. Objects passed to the fade calls
 * must have been cached first.
 */
using System.Collections.Generic;
using UnityEngine;
using com.telbeno.common.log;
using System;
using UnityEngine.UI;

namespace _Core._Scripts
{
    public class WFD_FadeController : AbstractFadeController
    {
        [SerializeField] protected Image fadeImage = null;
        [SerializeField] protected float fadeAlphaValue = 0.9f;

        private List<objectToManageVisibility> cachedChildComponents = new List<objectToManageVisibility>();

        /// <summary>
        /// Extra order for faded high-priority objects (+50) and unfaded high-priority objects
        /// (+100 +200), which keeps them above their normal-priority counterparts.
        /// </summary>
        private int fadedHighPrioritySymbolsOrder = 50;
        private int unfadedSymbolsOrder = 100;
        private int unfadedHighPrioritySymbolsOrder = 200;
        private static readonly ILog log = LoggerFactory.getLogger(typeof(WFD_FadeController));

        public override void CacheComponents<T>(List<T> components, bool forceCacheRefresh = false)
        {
            // The cache is built only once unless a refresh is forced.
            if (cachedChildComponents.Count > 0 && !forceCacheRefresh)
            {
                log.PLAYER_WARNING(LogCategory.VISUAL_ERROR, "components already cached");
                return;
            }

            cachedChildComponents.Clear();
            for (int i = 0; i < components.Count; ++i)
            {
                T c = components[i];

                var entry = new objectToManageVisibility();
                entry.index = i + 1;
                // All components start unfaded: with three components the orders are 101, 102 and
                // 103, and the overlay gets 99.
                entry.order = entry.index + unfadedSymbolsOrder;
                entry.target = c.transform;

                cachedChildComponents.Add(entry);
            }

            var overlayEntry = new objectToManageVisibility();
            overlayEntry.index = 0;
            overlayEntry.order = unfadedSymbolsOrder - 1;
            overlayEntry.target = fadeImage.transform;
            cachedChildComponents.Add(overlayEntry);

            Sort();
        }

        public override void FadeTargetObject(Transform objectToFade, bool isHighPriority = false)
        {
            SetObjectOrder(objectToFade, false, isHighPriority);
        }

        public override void FadeAllObjects()
        {
        }

        public override void UnFadeTargetObject(Transform objectToUnFade, bool isHighPriority = false)
        {
            SetObjectOrder(objectToUnFade, true, isHighPriority);
        }

        public override void UnFadeAllObjects()
        {
            fadeImage.color = Color.clear;
        }

        private int GetObjectIndex(Transform target)
        {
            for (int i = 0; i < cachedChildComponents.Count; ++i)
            {
                objectToManageVisibility entry = cachedChildComponents[i];
                
                if (target.GetInstanceID() == entry.target.GetInstanceID())
                    return i;
            }

            return -1;
        }

        private void SetObjectOrder(Transform target, bool unfaded, bool highPriority)
        {
            objectToManageVisibility entry = cachedChildComponents[GetObjectIndex(target)];

            // Example: the component with index 2 gets order 2 when faded, 102 when unfaded, and
            // 302 when unfaded with high priority.
            int order = entry.index;

            if (unfaded)
            {
                order += unfadedSymbolsOrder;
                if (highPriority)
                    order += unfadedHighPrioritySymbolsOrder;
            }
            else if (highPriority)
                order += fadedHighPrioritySymbolsOrder;

            entry.order = order;
            Sort();
        }

        private void Sort()
        {
            cachedChildComponents.Sort(SortByOrder);
            // If the overlay sorts first, nothing sits beneath it, so it is made fully
            // transparent. Otherwise it is black at fadeAlphaValue. With orders 2, 99, 101, 103,
            // the object with order 2 ends up behind the dark overlay.
            if(cachedChildComponents[0].target.transform.GetInstanceID() == fadeImage.transform.GetInstanceID())
            {
                fadeImage.color = Color.clear;
            }
            else
            {
                Color c = Color.black;
                c.a = fadeAlphaValue;
                fadeImage.color = c;
            }
            for (int i = 0; i < cachedChildComponents.Count; ++i)
                cachedChildComponents[i].target.transform.SetSiblingIndex(i);
        }

        private int SortByOrder(objectToManageVisibility x, objectToManageVisibility y)
        {

            if (x.order == y.order)
                return 0;
            else if (x.order > y.order)
                return 1;

            return -1;
        }

        public class objectToManageVisibility
        {
            public int index;
            public int order;
            public Component target;

        }

    }
}
