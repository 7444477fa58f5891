/*
 * Reports an animator state's enter and exit as true and false to a BoolGameEventListener on the
 * animator's GameObject. Each direction is switched on separately.
 */
using Scriptable.Events;
using UnityEngine;

public class StateCallBack : StateMachineBehaviour
{
    [SerializeField] private bool notifyStateEnter;
    [SerializeField] private bool notifyStateExit;
    private BoolGameEventListener boolEvent;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!notifyStateEnter)
            return;

        // The listener is looked up lazily and cached. If none is found, the call is skipped and
        // the lookup is tried again next time.
        if (boolEvent == null)
        {
            boolEvent = animator.GetComponent<BoolGameEventListener>();
        }

        if (boolEvent != null)
            boolEvent.Invoke(true);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!notifyStateExit)
            return;

        if (boolEvent == null)
        {
            boolEvent = animator.GetComponent<BoolGameEventListener>();
        }

        if (boolEvent != null)
            boolEvent.Invoke(false);
    }
}
