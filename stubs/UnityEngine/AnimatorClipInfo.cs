// Stand-in for Unity's UnityEngine.AnimatorClipInfo: a clip an Animator layer plays, and its weight.
namespace UnityEngine
{
    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; }

        public float weight { get; }
    }
}
