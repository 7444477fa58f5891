using System;
using UnityEngine;

/// <summary>
/// A colour read from the gradient at the curve value.
/// </summary>
[Serializable]
public class GradientTweenParameter : TweenParameter<Color>
{
    public Gradient gradient = new Gradient();

    protected override Color GetValue(float curveValue)
    {
        return gradient.Evaluate(curveValue);
    }
}
