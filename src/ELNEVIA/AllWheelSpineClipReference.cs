/*
 * Serializable groups of Spine intro, idle and outro animation assets for each wheel part: the
 * outer ring, the wheel, the border dots, the ticker and the center flower.
 */
using Spine.Unity;
using UnityEngine;

namespace ELNEVIA
{
    [System.Serializable]
    public class AllWheelSpineClipReference
    {
        public ReferenceAnimation outerSpineReference, wheelSpineReference, borderDotsSpineReference, tickerSpineReference, centerFlowerSpineReference;
    }

    [System.Serializable]
    public class ReferenceAnimation
    {
        public AnimationReferenceAsset  introAnim, idleAnim, outroAnim;
    }
}
