// Stand-in for Spine's Spine.Unity.SkeletonAnimation: a SkeletonRenderer whose AnimationState runs on the player's clock each Update.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : SkeletonRenderer
    {
        // Set by Initialize; null while the skeleton is not valid.
        public AnimationState state;

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            base.Initialize(overwrite);
            state = valid ? new AnimationState(skeleton.Data) : null;
        }

        public override void ClearState()
        {
            base.ClearState();
            state?.ClearTracks();
        }

        public void Update()
        {
            Update(Time.deltaTime);
        }

        public void Update(float deltaTime)
        {
            state?.Update(deltaTime);
        }
    }
}
