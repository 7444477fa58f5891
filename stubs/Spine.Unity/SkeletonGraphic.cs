// Stand-in for Spine's Spine.Unity.SkeletonGraphic: a skeleton on a UI canvas whose AnimationState runs on the player's clock each Update; it draws nothing.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonGraphic : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;

        // The UI tint.
        public Color color = Color.white;

        Skeleton skeleton;
        AnimationState state;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        internal override void OnAwake()
        {
            Initialize(false);
            base.OnAwake();
        }

        // Makes the skeleton and its AnimationState from the data asset (again if overwrite is set).
        public void Initialize(bool overwrite)
        {
            if (skeleton != null && !overwrite) return;
            skeleton = null;
            state = null;
            if (skeletonDataAsset == null) return;
            SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
            skeleton = new Skeleton(data);
            state = new AnimationState(data);
        }

        public void Update()
        {
            Update(Time.deltaTime);
        }

        public void Update(float deltaTime)
        {
            state?.Update(deltaTime);
        }

        // Where the mesh would be built each frame: there is nothing to draw.
        public void LateUpdate()
        {
        }
    }
}
