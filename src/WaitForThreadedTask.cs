using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// The coroutine waits until the task returns on a background thread. If the task throws,
/// keepWaiting still becomes false.
/// </summary>
internal class WaitForThreadedTask : CustomYieldInstruction
{
    private bool isRunning;
    public Thread thread;

    public WaitForThreadedTask(Action task, ThreadPriority priority = ThreadPriority.BelowNormal)
    {
        isRunning = true;
        thread = new Thread(delegate ()
        {
            try
            {
                task.Invoke();
            }
            finally
            {
                isRunning = false;
            }
        });
        thread.IsBackground = true;
        thread.Priority = priority;
        thread.Start();
    }

    public override bool keepWaiting => isRunning;
}
