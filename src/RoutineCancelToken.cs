/*
 * Pairs a coroutine with its host MonoBehaviour and a callback, so one Stop call ends both.
 */
using UnityEngine;

public class RoutineCancelToken
{
    private MonoBehaviour host;
    private System.Action onStopAction;
    public Coroutine routine { get; private set; }

    public RoutineCancelToken(MonoBehaviour host, Coroutine routine, System.Action onStopAction)
    {
        this.host = host;
        this.routine = routine;
        this.onStopAction = onStopAction;
    }

    public void Stop()
    {
        if (routine != null)
            host.StopCoroutine(routine);

        // The callback runs even when no routine was stored.
        onStopAction?.Invoke();
    }
}
