/*
 * Coroutine helper that runs a callback, waits a frame and an optional delay, then waits until
 * layer 0 leaves the state named after its current clip before running a second callback.
 */
using System.Collections;
using UnityEngine;
using _Core._Scripts.Utility;

public static class AnimatorUtils
{
    public static IEnumerator WaitUltilCurrentAnimationEnds(Animator Animator, System.Action BeforeAnimationStarts, System.Action OnAnimationEnded, float customTransitionDelay = 0.0f)
    {
        BeforeAnimationStarts?.Invoke();
        yield return YieldInstructionUtility.WaitForEndOfFrame;
        yield return YieldInstructionUtility.RequestWaitForSeconds(customTransitionDelay, true);

        // Requires layer 0 to be playing at least one clip, since element 0 is read; the wait ends
        // once the state's name stops matching this clip name.
        string clipName = Animator.GetCurrentAnimatorClipInfo(0)[0].clip.name;
        yield return new WaitWhile(() => Animator.GetCurrentAnimatorStateInfo(0).IsName(clipName));

        OnAnimationEnded?.Invoke();
    }

    public static bool CompareWith(string name, int nameHash)
    {
        return Animator.StringToHash(name) == nameHash;
    }
}
