// Stand-in for Unity's UnityEngine.RuntimeAnimatorController: an Animator's controller asset and the clips it uses.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
