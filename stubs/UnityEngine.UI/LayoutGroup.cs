// Stand-in for Unity's UnityEngine.UI.LayoutGroup: lays out the active child rectangles of its object.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        // The children that take part: active RectTransforms.
        protected List<RectTransform> rectChildren
        {
            get
            {
                var children = new List<RectTransform>();
                foreach (Transform child in transform)
                    if (child is RectTransform r && child.gameObject.activeInHierarchy) children.Add(r);
                return children;
            }
        }
    }
}
