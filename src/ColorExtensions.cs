using UnityEngine;

public static class ColorExtensions
{
    /// <summary>
    /// The colour as a four-component vector (r, g, b, a), e.g. to measure the distance between
    /// two colours.
    /// </summary>
    public static Vector4 ToVector(this Color color)
    {
        return new Vector4(color.r, color.g, color.b, color.a);
    }
}
