// Stand-in for Unity's UnityEngine.Animations.AnimatorControllerPlayable: the playable of an Animator's controller, handed to StateMachineBehaviour.
namespace UnityEngine.Animations
{
    public struct AnimatorControllerPlayable
    {
    }
}
