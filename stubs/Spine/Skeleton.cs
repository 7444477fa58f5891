// Stand-in for Spine's Spine.Skeleton: a skeleton instance of its data and its tint; it holds no bones or slots, so there is no pose to set.
namespace Spine
{
    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data;
        }

        public SkeletonData Data { get; }

        public float R { get; set; } = 1f;

        public float G { get; set; } = 1f;

        public float B { get; set; } = 1f;

        public float A { get; set; } = 1f;

        public void SetToSetupPose()
        {
            SetBonesToSetupPose();
            SetSlotsToSetupPose();
        }

        public void SetBonesToSetupPose()
        {
        }

        public void SetSlotsToSetupPose()
        {
        }
    }
}
