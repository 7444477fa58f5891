/*
 * Sends named messages to the animator's GameObject when its state is entered or exited, each
 * direction enabled by its own flag. Unity's SendMessage delivers them to any component there that
 * has a matching method.
 */
using UnityEngine;

public class StateSendMessage : StateMachineBehaviour
{
    [SerializeField] private bool notifyStateEnter;
    [SerializeField] private string stateEnterFunctionName;
    [SerializeField] private bool notifyStateExit;
    [SerializeField] private string stateExitFunctionName;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!notifyStateEnter)
            return;

        animator.gameObject.SendMessage(stateEnterFunctionName);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!notifyStateExit)
            return;

        animator.gameObject.SendMessage(stateExitFunctionName);
    }
}
