/*
 * Emits a colour interpolated without clamping between start and end through OnValueChange.
 */
using UnityEngine;

public sealed class LerpColor : LerpStartEndBase<Color>
{
    protected override void OnLerp(float t)
    {
        OnValueChange?.Invoke(Color.LerpUnclamped(start, end, t));
    }
}
