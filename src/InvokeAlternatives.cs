using System;
using System.Collections;
using _Core._Scripts.Utility;
using UnityEngine;

/// <summary>
/// Coroutine counterparts of MonoBehaviour.Invoke and InvokeRepeating that take a delegate instead
/// of a method name. The routine runs on the owner, so it stops when the owner is disabled or
/// destroyed; the returned Coroutine can be stopped with StopCoroutine. Each is also an extension
/// of the owner (this.Invoke(delay, action)).
/// </summary>
public static class InvokeAlternatives
{
    /// <summary>
    /// Calls action after delay seconds; scaledTime false counts real seconds, ignoring
    /// Time.timeScale.
    /// </summary>
    public static Coroutine Invoke(this MonoBehaviour owner, float delay, Action action, bool scaledTime = true)
    {
        return owner.StartCoroutine(InvokeRoutine());

        IEnumerator InvokeRoutine()
        {
            yield return WaitForSecondsCustom.Get(delay, true, !scaledTime);
            action?.Invoke();
        }
    }

    /// <summary>
    /// Calls action on the next frame.
    /// </summary>
    public static Coroutine InvokeAfterFrame(this MonoBehaviour owner, Action action)
    {
        return owner.StartCoroutine(InvokeAfterFrameRoutine());

        IEnumerator InvokeAfterFrameRoutine()
        {
            yield return null;
            action?.Invoke();
        }
    }

    /// <summary>
    /// Calls action after delay seconds, then every rate seconds until the routine is stopped.
    /// </summary>
    public static Coroutine InvokeRepeating(this MonoBehaviour owner, float delay, float rate, Action action)
    {
        return owner.StartCoroutine(InvokeRepeatingRoutine());

        IEnumerator InvokeRepeatingRoutine()
        {
            if (delay > 0)
            {
                yield return WaitForSecondsCustom.Get(delay);
            }
            while (true)
            {
                action?.Invoke();
                yield return WaitForSecondsCustom.Get(rate);
            }
        }
    }
}
