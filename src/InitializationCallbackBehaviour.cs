/*
 * Raises OnCallback once, at a point chosen in the inspector: directly in Awake, at the end of the
 * Awake frame, directly in Start, or at the end of the Start frame.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using _Core._Scripts.Utility;

public class InitializationCallbackBehaviour : MonoBehaviour
{
    enum ECallbackType
    {
        AWAKE0,
        AWAKE1,
        START0,
        START1,
    }

    [SerializeField]
    private ECallbackType callbackType = ECallbackType.START0;

    public UnityEvent OnCallback;
    void Awake()
    {
        if (callbackType == ECallbackType.AWAKE0)
        {
            OnCallback?.Invoke();
        }
        else if (callbackType == ECallbackType.AWAKE1)
        {
            StartCoroutine(Awake1Routine());
        }
    }

    /// <summary>
    /// Declared as IEnumerator so Unity runs Start as a coroutine, which lets START1 wait for end
    /// of frame; the AWAKE types pass through here without invoking.
    /// </summary>
    IEnumerator Start()
    {
        if (callbackType == ECallbackType.START0)
        {
            OnCallback?.Invoke();
            yield break;
        }

        if (callbackType == ECallbackType.START1)
        {
            yield return YieldInstructionUtility.WaitForEndOfFrame;

            OnCallback?.Invoke();
        }
    }

    IEnumerator Awake1Routine()
    {
        yield return YieldInstructionUtility.WaitForEndOfFrame;
        
        OnCallback?.Invoke();
    }
}
