// Stand-in for Spine's Spine.Unity.SkeletonDataAsset: the asset a skeleton's data comes from. The player ships no Spine exports, so its data
// holds the animations put in it and no others.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        SkeletonData skeletonData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            return skeletonData ?? (skeletonData = new SkeletonData { Name = name });
        }
    }
}
