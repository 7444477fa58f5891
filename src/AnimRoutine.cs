/*
 * Drives one animation by turning a normalized time into an eased value and passing both to an
 * update callback. The caller sets time with SetTime and then calls Update with the current loop
 * count. EndAnimRoutine can snap the animation to its final state and then releases the config and
 * interpolator. As an IEnumerator it forwards iteration to the optional inner enumerator, so the
 * extension helpers can pass it straight to StartCoroutine.
 */
using System;
using System.Collections;
using UnityEngine;

public class AnimRoutine : IEnumerator, IAnimRoutine
{
    private AnimRoutineConfigBase config;
    private Interpolator    interpolator;
    private Action<float, float> onUpdateCallback;
    private Action              onEndCallback;
    public  IEnumerator         ienumerator;

    public float time
    {
        get;
        set;
    }

    public float speed
    {
        get;
        set;
    } = 1;

    /// <summary>
    /// Scaled by speed: a config duration of 2 at speed 4 gives 0.5. When the config type is not
    /// DURATION, magnitude is divided by speed instead.
    /// </summary>
    public float duration
    {
        get
        {
            return config.type == EAnimTimeType.DURATION
                ? (config.duration / speed)
                : (config.magnitude / speed);
        }
    }

    public int loop
    {
        get; private set;
    }

    public object Current => ienumerator.Current;

    public bool isEnded
    {
        get; private set;
    }

    /// <summary>
    /// With no inner enumerator this reports true, so the routine keeps being stepped.
    /// </summary>
    public bool MoveNext()
    {
        bool enum_next = true;
        if(ienumerator != null) enum_next= ienumerator.MoveNext();
        return enum_next;
    }

    public void Reset()
    {
        ienumerator.Reset();
    }

    public AnimRoutine(AnimRoutineConfigBase config, Interpolator interpolator, Action<float, float> onUpdateCallback,
        Action             onEndCallback)
    {
        this.config            = config;
        this.interpolator      = interpolator;
        this.onUpdateCallback  = onUpdateCallback;
        this.onEndCallback     = onEndCallback;
        isEnded                = false;
    }

    public void Update(int loop)
    {
        // Does nothing while speed is zero, and does nothing after EndAnimRoutine has cleared
        // config and interpolator.
        if (config == null || interpolator == null || speed == 0) return;
        this.loop = loop;
        // With pingPong, time goes from 0 to 1 and back within one pass: time 0.75 gives
        // PingPong(1.5, 1) = 0.5 before easing.
        onUpdateCallback?.Invoke(time, interpolator.Evaluate(config.pingPong ? Mathf.PingPong(time*2, 1) : time));
    }

    public void SetTime(float normalizedTime)
    {
        time = normalizedTime;
    }

    public void EndAnimRoutine(bool setToEndState = true)
    {
        isEnded = true;
        if (setToEndState)
        {
            // This must run before the release below, because Update returns early once config is
            // null.
            SetTime(1);
            Update(config != null ? config.loops : -1);
            onEndCallback?.Invoke();
        }

        config?.Release();
        config = null;
        interpolator?.Release();
        interpolator       = null;
        onUpdateCallback   = null;
        onEndCallback      = null;
    }
}
