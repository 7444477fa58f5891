using System;
using UnityEngine;

/// <summary>
/// One value a tween clip drives: off, it leaves the value alone; on, the clip's 0–1 time runs
/// through the curve and the result picks the value.
/// </summary>
[Serializable]
public abstract class TweenParameter<T>
{
    public bool enabled = true;

    public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

    /// <summary>
    /// defaultValue when the parameter is off.
    /// </summary>
    public T Evaluate(float t, T defaultValue = default)
    {
        return enabled ? GetValue(curve.Evaluate(t)) : defaultValue;
    }

    protected abstract T GetValue(float curveValue);
}
