/*
 * Trigonometry helpers for placing points on a circle.
 */
using UnityEngine;

namespace UI_JShape
{
    public static class JShapeHelper
    {
        public static float Cosine(float angle)
        {
            return Mathf.Cos(angle);
        }

        public static float Sine(float angle)
        {
            return Mathf.Sin(angle);
        }

        public static Vector2 GetPointInCircle(float t, float radius, float startAngle)
        {
            // t counts whole turns while startAngle counts multiples of π radians; t 0.25 with
            // startAngle 0 gives (0, radius).
            float angle = 2 * Mathf.PI * t + (startAngle * Mathf.PI);
            return new Vector2(Cosine(angle) * radius, Sine(angle) * radius);
        }
    }
}
