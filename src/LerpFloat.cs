/*
 * Emits a float interpolated without clamping between start and end through OnValueChange.
 */
using UnityEngine;

public class LerpFloat : LerpStartEndBase<float>
{
    protected override void OnLerp(float t)
    {
        OnValueChange?.Invoke(Mathf.LerpUnclamped(start, end, t));
    }
}
