using UnityEngine;

public static class MathExtensions
{
    /// <summary>
    /// A random value between range.x and range.y, both included.
    /// </summary>
    public static float RandomInRange(this Vector2 range)
    {
        return Random.Range(range.x, range.y);
    }

    /// <summary>
    /// Unclamped: t outside 0..1 goes past a or b.
    /// </summary>
    public static double LerpDouble(double a, double b, double t)
    {
        return a + (b - a) * t;
    }

    /// <summary>
    /// Maps value from the range from1..to1 onto from2..to2, unclamped.
    /// </summary>
    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return from2 + (value - from1) / (to1 - from1) * (to2 - from2);
    }
}
