using System;
using UnityEngine;

/// <summary>
/// A tween clip played over several items one after another: each item starts delay (a part of
/// the clip) after the one before, in reverse order when reverse is set. backwards reads the
/// curve from its end.
/// </summary>
[Serializable]
public abstract class DelayedTweenBehaviour : PlayableTweenBehaviourBase
{
    public float delay;
    public bool reverse;
    public bool backwards;

    [SerializeField] protected AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

    public virtual float EvaluateCurrentCurve(float t)
    {
        return curve.Evaluate(t);
    }
}
