using System;
using UnityEngine;

/// <summary>
/// A number tweened from 'from' to 'to'; curve values past 0–1 overshoot.
/// </summary>
[Serializable]
public class FloatTweenParameter : TweenParameter<float>
{
    public float from;
    public float to = 1f;

    protected override float GetValue(float curveValue)
    {
        return Mathf.LerpUnclamped(from, to, curveValue);
    }
}
