using System;
using UnityEngine;

/// <summary>
/// A vector tweened from 'from' to 'to'; curve values past 0–1 overshoot.
/// </summary>
[Serializable]
public class Vector3TweenParameter : TweenParameter<Vector3>
{
    public Vector3 from;
    public Vector3 to;

    protected override Vector3 GetValue(float curveValue)
    {
        return Vector3.LerpUnclamped(GetFrom(), GetTo(), curveValue);
    }

    protected virtual Vector3 GetFrom() => from;
    protected virtual Vector3 GetTo() => to;
}
