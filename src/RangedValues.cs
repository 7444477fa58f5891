/*
 * Serializable min/max pairs for colours, floats and ints that can be sampled at random and
 * interpolated, and, for the numeric types, range-checked. Each converts implicitly to its element
 * type by drawing a new random value, so every implicit use can differ.
 */
using System;
using UnityEngine;

[Serializable]
public struct RangedColor
{
    public Color colorA;
    public Color colorB;

    public Color RandomValue => Color.Lerp(colorA, colorB, UnityEngine.Random.Range(0f, 1f));

    public Color Lerp(float t) { return Color.Lerp(colorA, colorB, t); }

    public static implicit operator Color(RangedColor value) => value.RandomValue;
}

[Serializable]
public struct RangedFloat
{
    public float min;
    public float max;

    public float RandomValue => UnityEngine.Random.Range(min, max);

    public float Lerp(float t)
    {
        return Mathf.Lerp(min, max, t);
    }

    public bool InsideRange(float value) => (value >= min && value <= max);

    public static implicit operator float(RangedFloat value) => value.RandomValue;
}

[Serializable]
public struct RangedInt
{
    public int min;
    public int max;

    /// <summary>
    /// Unity's integer Range excludes its upper bound, so the +1 makes max reachable.
    /// </summary>
    public int RandomValue => UnityEngine.Random.Range(min, max + 1);

    public int Lerp(float t)
    {
        // The cast truncates toward zero.
        return (int)Mathf.Lerp(min, max, t);
    }

    public bool InsideRange(int value) => (value >= min && value <= max);

    public static implicit operator int(RangedInt value) => value.RandomValue;
}
