/*
 * Lets an animator state switch root motion on or off when the state starts and when it ends. Each
 * side has its own enable toggle and target value, so either side can leave the flag untouched.
 */
using UnityEngine;

public class ApplyRootMotionBehaviour : StateMachineBehaviour
{
    [SerializeField] private bool entryActive = false;
    [SerializeField] private bool onEntryValue = false;

    [SerializeField] private bool exitActive = false;
    [SerializeField] private bool onExitValue = false;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (entryActive)
            animator.applyRootMotion = onEntryValue;
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (exitActive)
            animator.applyRootMotion = onExitValue;
    }
}
