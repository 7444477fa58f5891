/*
 * On entering its state, plays the animation named by key on the animator's SpineControllerBase,
 * looping if set.
 */
using UnityEngine;

public class PlaySpineBehaviour : StateMachineBehaviour
{
    public string key;
    public bool loop;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.gameObject.GetComponent<SpineControllerBase>().PlayAnimation(key, loop);
    }
}
