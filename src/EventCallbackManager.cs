/*
 * Fires registered callbacks when the time passed to Update crosses their marker times, in either
 * direction, so playing or scrubbing triggers each event once per crossing. Callers add markers
 * with AddCallback, may set the start time with Reset, then call Update with the current time.
 * Update and ProcessCallbacks share lastTime and lastTimeDeltaDir, which hold the previous time
 * and the direction of travel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventCallbackManager
{
    private struct EventCallbackMarker
    {
        public readonly float time;

        private readonly Action callback;

        public EventCallbackMarker(float time, Action callback)
        {
            this.time = time;
            this.callback = callback;
        }

        public void Fire()
        {
            callback?.Invoke();
        }
    }

    private List<EventCallbackMarker> callbackList = new();
    private float lastTime;
    private float lastTimeDeltaDir;

    public EventCallbackManager()
    {
        Reset(0.0f);
    }

    public void AddCallback(float time, Action callback)
    {
        callbackList.Add(new EventCallbackMarker(time, callback));
    }

    public void Reset(float time)
    {
        lastTime = time;
        lastTimeDeltaDir = 1;
    }

    public void Update(float time)
    {
        var deltaTime = time - lastTime;
        if (deltaTime == 0)
            return;

        //don't play an intermediate animation in a editor scrub when the animation changes direction
        if (Mathf.Sign(deltaTime) != lastTimeDeltaDir && lastTimeDeltaDir != 0)
            lastTime = time;

        ProcessCallbacks(time);

        // After a direction change lastTime already equals time, so nothing fired above and the
        // direction becomes 0; the next step is then not treated as another reversal. For example,
        // moving forward and then going from 1.0 to 0.8 fires nothing and clears the direction.
        deltaTime = time - lastTime;
        if (deltaTime != 0) lastTimeDeltaDir = Mathf.Sign(time - lastTime);
        else lastTimeDeltaDir = 0;

        lastTime = time;
    }

    private void ProcessCallbacks(float time)
    {
        for (var i = 0; i < callbackList.Count; i++)
        {
            var current = callbackList[i];
            if (lastTime < time)
            {
                // A marker at 0 has an inclusive lower bound so it still fires when moving forward
                // from exactly 0; other markers fire when lastTime < marker <= time.
                if (current.time == 0)
                {
                    if (lastTime <= current.time && time > current.time)
                        current.Fire();
                } else if (lastTime < current.time && time >= current.time)
                    current.Fire();
            }
            else if (lastTime > time)
            {
                if (current.time == 0)
                {
                    if (lastTime > current.time && time <= current.time)
                        current.Fire();
                } else if (lastTime >= current.time && time < current.time)
                    current.Fire();
            }
        }
    }
}
