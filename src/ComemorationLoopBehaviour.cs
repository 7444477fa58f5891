/*
 * Each time its animator state is entered, asks the character controller to advance the
 * commemoration loop. While that succeeds, it replays the keyed animation once and may play a
 * sound. When it fails, it tells the controller to end the commemoration.
 */
using UnityEngine;

public class ComemorationLoopBehaviour : StateMachineBehaviour
{
    [SerializeField] private string key;
    [SerializeField] private AudioClip sfx;
    [SerializeField] private float sfxVolume;
    [SerializeField] private bool exceltionToLoopCheck;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SpineMainCharacter charController = animator.gameObject.GetComponent<SpineMainCharacter>();

        if (charController.AdvanceComemorationLoops())
        {
            charController.PlayAnimationOneShot(key);

            // The sound is skipped while the loop count is below one, unless the exception flag is
            // set. It is also skipped when the animator's Silenced bool is on, or when no clip is
            // assigned.
            if ((charController.ComemorationLoops >= 1 || exceltionToLoopCheck) && !CheckIfSilenced(animator) && sfx != null)
                Singleton<SoundManager>.Instance.PlaySingle(sfx, sfxVolume);
        }
        else
            charController.EndComemoration();
    }

    /// <summary>
    /// Returns true only when the controller declares a parameter named Silenced and that parameter
    /// is currently true, so controllers without it never count as silenced.
    /// </summary>
    private bool CheckIfSilenced(Animator animator)
    {
        foreach (AnimatorControllerParameter parameter in animator.parameters)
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
