// Stand-in for Spine's Spine.Unity.SkeletonRenderer: the component holding a skeleton made from its SkeletonDataAsset; it draws nothing.
using UnityEngine;

namespace Spine.Unity
{
    public partial class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;

        // Set by Initialize; null while there is no data asset.
        public Skeleton skeleton;

        public bool valid;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        internal override void OnAwake()
        {
            Initialize(false);
            base.OnAwake();
        }

        // Makes the skeleton from the data asset, again if overwrite is set; without a data asset it stays invalid.
        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            valid = false;
            skeleton = null;
            if (skeletonDataAsset == null) return;
            skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            valid = true;
        }

        public virtual void ClearState()
        {
            skeleton?.SetToSetupPose();
        }

        // Where the mesh would be built each frame: there is nothing to draw.
        public virtual void LateUpdate()
        {
        }
    }
}
