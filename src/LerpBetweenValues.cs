/*
 * Moves through an ordered list of keyframes by mapping t across the gaps between them, and lets
 * the subclass blend two neighbours and apply the result.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class LerpBetweenValues<T> : LerpBase
{
    public List<T> data = new List<T>();

    protected abstract T LerpBetween(T a, T b, float factor);
    protected abstract void SetValue(T value);

    protected override void OnLerp(float t)
    {
        // Nothing is applied when there are zero or one entries.
        if (data.Count <= 1)
        {
            return;
        }

        T setValue = data[0];

        float v = t;

        // Scales t to keyframe gaps: with three entries and t 0.75, v is 1.5, so i is 1 and the
        // blend is halfway between data[1] and data[2]. A t of 1 or more lands on the last entry,
        // and a negative t keeps data[0].
        v *= data.Count - 1;

        int i = Mathf.FloorToInt(v);

        if (i >= 0)
        {
            if (i + 1 < data.Count)
            {
                var fraction = v - i;

                setValue = LerpBetween(data[i], data[i + 1], fraction);
            }
            else if (i < data.Count)
            {
                setValue = data[i];
            }
            else
            {
                setValue = data[data.Count - 1];
            }
        }

        SetValue(setValue);
    }
}
