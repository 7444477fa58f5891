/*
 * On entering its animator state, unless the animator's Silenced bool is on, plays the assigned
 * clip through the sound manager after the configured delay. The wait runs as a coroutine hosted
 * by the sound manager, since a state behaviour cannot start coroutines itself.
 */
using System.Collections;
using _Core._Scripts.Utility;
using UnityEngine;

public class PlayAudioBehaviour : StateMachineBehaviour
{
    [SerializeField] private CustomAudioClip audioClip;
    [SerializeField] private float volume = 1f;
    [SerializeField] private float delay;
    [SerializeField] private bool is3D;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!CheckIfSilenced(animator))
            Singleton<SoundManager>.Instance.StartCoroutine(PlayAudioDelayed(animator.gameObject, delay));
    }

    private IEnumerator PlayAudioDelayed(GameObject obj, float delay)
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(delay, true, false);

        // The clip is checked only after the delay, so an unassigned clip simply plays nothing.
        if (audioClip != null)
            Singleton<SoundManager>.Instance.PlaySingle(audioClip);
    }

    /// <summary>
    /// Returns true only when the controller has a Silenced parameter and it is set; controllers
    /// without the parameter are never silenced.
    /// </summary>
    private bool CheckIfSilenced(Animator animator)
    {
        AnimatorControllerParameter[] parameters = animator.parameters;
        foreach (AnimatorControllerParameter parameter in parameters)
        {
            if (parameter.name == "Silenced")
            {
                if (animator.GetBool("Silenced") == true)
                    return true;
            }
        }
        return false;
    }
}
