// Stand-in for Spine's Spine.Unity.AnimationReferenceAsset: names one animation of a SkeletonDataAsset and stands for it where an Animation is asked.
using UnityEngine;

namespace Spine.Unity
{
    public class AnimationReferenceAsset : ScriptableObject
    {
        public SkeletonDataAsset skeletonDataAsset;

        [SpineAnimation]
        public string animationName;

        Animation animation;

        // The animation named, found in the data asset the first time it is asked; null (with an error logged) if the data lacks it.
        public Animation Animation
        {
            get
            {
                if (animation == null)
                {
                    animation = skeletonDataAsset == null ? null : skeletonDataAsset.GetSkeletonData(true).FindAnimation(animationName);
                    if (animation == null) Debug.LogError("AnimationReferenceAsset '" + name + "': animation '" + animationName + "' not found in its SkeletonDataAsset.");
                }
                return animation;
            }
        }

        public static implicit operator Animation(AnimationReferenceAsset asset)
        {
            return asset.Animation;
        }
    }
}
