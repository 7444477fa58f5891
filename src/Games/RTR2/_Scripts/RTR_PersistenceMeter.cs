/*
 * Shows one collector meter as a row of item objects plus a cart animated by both an Animator and
 * a Spine skeleton. ShowItem lights one item and plays the cart's collection animation, then
 * returns the cart to idle. UpdateState redraws the whole row to a count, and GetItem returns one
 * item's transform.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;

namespace Games.RTR2._Scripts
{
    public class RTR_PersistenceMeter : MonoBehaviour
    {
        [SerializeField]
        List<GameObject> meterItems;

        [SerializeField]
        Animator cartAnim;
        [SerializeField]
        SkeletonAnimation cartSkeleton;

        [SerializeField]
        string idleAnimName;
        [SerializeField]
        string collectionAnimName;
        [SerializeField]
        string cartBouncenimName;
        public SymbolType symbolType;

        public void ShowItem(int index)
        {
            // An index past the end is logged and ignored; a negative index is not checked and
            // makes the List indexer throw ArgumentOutOfRangeException.
            if (index > meterItems.Count - 1)
            {
                Debug.Log("index out of bound: " + index);
                return;
            }

            meterItems[index].SetActive(true);
            StartCoroutine(CollectionRoutine());
        }

        public Transform GetItem(int index)
        {
            if (index > meterItems.Count - 1)
            {
                Debug.Log("index out of bound: " + index);
                return null;
            }

            return meterItems[index].transform;
        }

        public void EmptyPersistenceMeter()
        {
            for (int i = 0; i < meterItems.Count; i++)
            {
                meterItems[i].SetActive(false);
            }
        }

        IEnumerator CollectionRoutine()
        {
            // The Animator bounce and the Spine collection animation start together. Only the
            // Spine animation is waited on before both return to idle, and the Animator idle state
            // is looked up by the name "Idle".
            cartAnim.Play(cartBouncenimName);
            cartSkeleton.state.SetAnimation(0, collectionAnimName, false);
            yield return new WaitForSpineAnimationComplete(cartSkeleton.state.GetCurrent(0));
            cartSkeleton.state.SetAnimation(0, idleAnimName, true);
            cartAnim.Play("Idle");
        }

        /// <summary>
        /// Clears every item, then lights the first collectedItemCount items. For example, 3 lights
        /// items 0 to 2. The count must not exceed meterItems.Count, or the indexer throws.
        /// </summary>
        public void UpdateState(int collectedItemCount)
        {
            EmptyPersistenceMeter();
            for (int i = 0; i < collectedItemCount; i++)
            {
                meterItems[i].SetActive(true);
            }
        }
    }
}
