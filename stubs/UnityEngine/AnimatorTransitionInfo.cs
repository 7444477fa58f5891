// Stand-in for Unity's UnityEngine.AnimatorTransitionInfo: the transition an Animator layer is in, if any.
namespace UnityEngine
{
    public struct AnimatorTransitionInfo
    {
        // Seconds the transition lasts.
        public float duration { get; }
    }
}
