/*
 * Fades objects by reparenting them. A faded object moves under fadedParent or a high-priority
 * faded parent, and an unfaded object moves under unFadedParent or its high-priority counterpart.
 * After every move, the fade image's GameObject is set active exactly when fadedParent holds at
 * least one child. CacheComponents separately records the transforms of a given component list.
 */
using System.Collections.Generic;
using com.telbeno.common.log;
using UnityEngine;
using UnityEngine.UI;

namespace _Core._Scripts
{
    //This is a fade controller implementation
    //Please make sure to cache your components before for optimization reasons
    public class FadeController : AbstractFadeController
    {
        /// <summary>
        /// Overlay whose visibility follows whether fadedParent has children.
        /// </summary>
        [SerializeField]
        protected Image fadeImage;
        [SerializeField]
        protected RectTransform fadedParent;
        [SerializeField]
        protected RectTransform fadedHighPriorityParent;
        [SerializeField]
        protected RectTransform unFadedParent;
        [SerializeField]
        protected RectTransform unFadedHighPriorityParent;
        
        private List<Transform> cachedChildComponents = new List<Transform>();
        
        private static readonly ILog log = LoggerFactory.getLogger(typeof(FadeController));
     
        /// <summary>
        /// Fills the cache once. A non-empty cache is kept with a warning unless forceCacheRefresh
        /// is set; in that case it is cleared and rebuilt from the components' transforms in list
        /// order. An empty input leaves the cache empty, so the next call fills it again.
        /// </summary>
        public override void CacheComponents<T>(List<T> components, bool forceCacheRefresh = false)
        {
            if (cachedChildComponents.Count > 0 && !forceCacheRefresh)
            {
                log.PLAYER_WARNING(LogCategory.RUNTIME, "components already cached");
                return;
            }
            
            cachedChildComponents.Clear();
            
            for (int i = 0; i < components.Count; i++)
            {   
                var uiImage = components[i];
                cachedChildComponents.Add(uiImage.transform);
            }
        }
        
        /// <summary>
        /// The high-priority route is taken only when it is requested and fadedHighPriorityParent
        /// is assigned. Otherwise the object goes under fadedParent, and if that is unassigned
        /// nothing happens.
        /// </summary>
        public override void FadeTargetObject(Transform objectToFade, bool isHighPriority = false)
        {
            if (isHighPriority && fadedHighPriorityParent)
            {
                // Reparenting happens only when the current parent differs, compared by instance
                // ID.
                if (!HasSameInstanceId(objectToFade.parent, fadedHighPriorityParent))
                {
                    objectToFade.SetParent(fadedHighPriorityParent);
                }
                
                // Both branches test fadedParent's child count, so after a high-priority fade the
                // overlay shows only if fadedParent itself holds something.
                var isFadedHighPriorityParentHasChildren = fadedParent.transform.childCount > 0;
                // SetActive is called only when the wanted state differs from the current one.
                if (isFadedHighPriorityParentHasChildren != fadeImage.gameObject.activeSelf)
                {   
                    fadeImage.gameObject.SetActive(isFadedHighPriorityParentHasChildren);
                }
            }
            else
            {
                if (fadedParent)
                {
                    if (!HasSameInstanceId(objectToFade.parent, fadedParent))
                    {
                        objectToFade.SetParent(fadedParent);
                    }
                    
                    var isFadedParentHasChildren = fadedParent.transform.childCount > 0;
                    if (isFadedParentHasChildren != fadeImage.gameObject.activeSelf)
                    {   
                        fadeImage.gameObject.SetActive(isFadedParentHasChildren);
                    }
                }
            }
        }

        public override void FadeAllObjects()
        {
            
        }
        
        /// <summary>
        /// Mirrors FadeTargetObject using the unfaded parents. Moving an object out of fadedParent
        /// can leave it empty, which hides the fade image.
        /// </summary>
        public override void UnFadeTargetObject(Transform objectToUnFade, bool isHighPriority = false)
        {   
            if (isHighPriority && unFadedHighPriorityParent)
            {
                if (!HasSameInstanceId(objectToUnFade.parent, unFadedHighPriorityParent))
                {
                    objectToUnFade.SetParent(unFadedHighPriorityParent);
                }
                
                var isFadedHighPriorityParentHasChildren = fadedParent.transform.childCount > 0;
                if (isFadedHighPriorityParentHasChildren != fadeImage.gameObject.activeSelf)
                {   
                    fadeImage.gameObject.SetActive(isFadedHighPriorityParentHasChildren);
                }
            }
            else
            {
                if (unFadedParent)
                {
                    if (!HasSameInstanceId(objectToUnFade.parent, unFadedParent))
                    {
                        objectToUnFade.SetParent(unFadedParent);
                    }
                    
                    var isFadedParentHasChildren = fadedParent.transform.childCount > 0;
                    if (isFadedParentHasChildren != fadeImage.gameObject.activeSelf)
                    {   
                        fadeImage.gameObject.SetActive(isFadedParentHasChildren);
                    }
                }
            }
        }
        
        public override void UnFadeAllObjects()
        {
            
        }
        
        /// <summary>
        /// Compares two transforms by Unity instance ID.
        /// </summary>
        private bool HasSameInstanceId(Transform firstTransform, Transform secondTransform)
        {   
            return firstTransform.GetInstanceID() == secondTransform.GetInstanceID();
        }
    }
}
