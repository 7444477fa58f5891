/*
 * Maps each EaseStyle to an Ease delegate and implements the curves, each a pure static function
 * of time, start value, change and duration. GetEase returns a named method, or a lambda that
 * fixes the exponent of the shared power curves, so Quad, Cubic, Quart and Quint differ only in
 * that number. Most in-out curves divide t by half the duration, giving 0 to 2, and join an
 * in-shape and an out-shape at 1, where each gives b + c/2. EasedLerp turns any curve into a
 * from/to blend over a unit duration.
 */
using System;
using UnityEngine;

namespace QuavoVia.Easing
{
    /// <summary>
    /// The Ease method of each EaseStyle: t is the current time, b the initial value, c the total
    /// change and d the duration, so t = 0 gives b and t = d gives b + c.
    /// </summary>
    public static class EaseMethods
    {
        private const float PI = Mathf.PI;
        private const float HalfPI = Mathf.PI / 2f;
        /// <summary>
        /// Shared by the Back curves; a larger value makes them dip further below b, or rise
        /// further past b + c, before settling.
        /// </summary>
        private const float Overshoot = 1.70158f;

        public static Ease GetEase(EaseStyle style)
        {
            switch (style)
            {
                case EaseStyle.BackEaseIn: return BackEaseIn;
                case EaseStyle.BackEaseOut: return BackEaseOut;
                case EaseStyle.BackEaseInOut: return BackEaseInOut;
                case EaseStyle.BounceEaseIn: return BounceEaseIn;
                case EaseStyle.BounceEaseOut: return BounceEaseOut;
                case EaseStyle.BounceEaseInOut: return BounceEaseInOut;
                case EaseStyle.CircleEaseIn: return CircleEaseIn;
                case EaseStyle.CircleEaseOut: return CircleEaseOut;
                case EaseStyle.CircleEaseInOut: return CircleEaseInOut;
                case EaseStyle.CubicEaseIn: return (t, b, c, d) => PowerIn(t, b, c, d, 3);
                case EaseStyle.CubicEaseOut: return (t, b, c, d) => PowerOut(t, b, c, d, 3);
                case EaseStyle.CubicEaseInOut: return (t, b, c, d) => PowerInOut(t, b, c, d, 3);
                case EaseStyle.ElasticEaseIn: return ElasticEaseIn;
                case EaseStyle.ElasticEaseOut: return ElasticEaseOut;
                case EaseStyle.ElasticEaseInOut: return ElasticEaseInOut;
                case EaseStyle.ExpoEaseIn: return ExpoEaseIn;
                case EaseStyle.ExpoEaseOut: return ExpoEaseOut;
                case EaseStyle.ExpoEaseInOut: return ExpoEaseInOut;
                case EaseStyle.QuadEaseIn: return (t, b, c, d) => PowerIn(t, b, c, d, 2);
                case EaseStyle.QuadEaseOut: return (t, b, c, d) => PowerOut(t, b, c, d, 2);
                case EaseStyle.QuadEaseInOut: return (t, b, c, d) => PowerInOut(t, b, c, d, 2);
                case EaseStyle.QuartEaseIn: return (t, b, c, d) => PowerIn(t, b, c, d, 4);
                case EaseStyle.QuartEaseOut: return (t, b, c, d) => PowerOut(t, b, c, d, 4);
                case EaseStyle.QuartEaseInOut: return (t, b, c, d) => PowerInOut(t, b, c, d, 4);
                // The Strong styles share the Quint lambdas, power 5.
                case EaseStyle.QuintEaseIn:
                case EaseStyle.StrongEaseIn: return (t, b, c, d) => PowerIn(t, b, c, d, 5);
                case EaseStyle.QuintEaseOut:
                case EaseStyle.StrongEaseOut: return (t, b, c, d) => PowerOut(t, b, c, d, 5);
                case EaseStyle.QuintEaseInOut:
                case EaseStyle.StrongEaseInOut: return (t, b, c, d) => PowerInOut(t, b, c, d, 5);
                case EaseStyle.SineEaseIn: return (t, b, c, d) => -c * Mathf.Cos(t / d * HalfPI) + c + b;
                case EaseStyle.SineEaseOut: return (t, b, c, d) => c * Mathf.Sin(t / d * HalfPI) + b;
                case EaseStyle.SineEaseInOut: return (t, b, c, d) => -c / 2f * (Mathf.Cos(PI * t / d) - 1f) + b;
                // Any style without its own case, including values outside the enum, eases
                // linearly.
                default: return Linear;
            }
        }

        /// <summary>
        /// Eases from "from" to "to" over a duration of 1, so t runs from 0 to 1.
        /// </summary>
        public static float EasedLerp(Ease ease, float from, float to, float t)
        {
            // With a duration of 1, t is already the fraction. For example, Linear from 2 to 6 at
            // t = 0.25 gives 4 * 0.25 + 2 = 3; t outside 0 to 1 extrapolates rather than clamps.
            return ease(t, from, to - from, 1f);
        }

        /// <summary>
        /// Float division does not throw, so a duration of 0 yields infinity or NaN here and in the
        /// curves built like it.
        /// </summary>
        public static float Linear(float t, float b, float c, float d) => c * t / d + b;

        private static float PowerIn(float t, float b, float c, float d, int power) => c * Mathf.Pow(t / d, power) + b;

        private static float PowerOut(float t, float b, float c, float d, int power)
        {
            // (t/d - 1)^power is negative for odd powers and positive for even ones, so the sign
            // flips even powers to keep t = 0 at b and t = d at b + c. For power 2 at t = d, it
            // gives -c * (0 - 1) + b = b + c.
            float sign = power % 2 == 0 ? -1f : 1f;
            return sign * c * (Mathf.Pow(t / d - 1f, power) + sign) + b;
        }

        private static float PowerInOut(float t, float b, float c, float d, int power)
        {
            t /= d / 2f;
            if (t < 1f) return c / 2f * Mathf.Pow(t, power) + b;
            // The second half runs the out-curve from the midpoint value b + c/2 over the
            // remaining c/2, with t already normalized, so its duration is 1. For power 2 at t =
            // 0.75d: t = 1.5 gives -(c/2) * (0.25 - 1) + b + c/2 = b + 0.875c.
            return PowerOut(t - 1f, b + c / 2f, c / 2f, 1f, power);
        }

        private static float BackEaseIn(float t, float b, float c, float d)
        {
            t /= d;
            // At t/d = 0.5 this gives c * 0.25 * (1.35079 - 1.70158) + b, about b - 0.088c, below
            // the start.
            return c * t * t * ((Overshoot + 1f) * t - Overshoot) + b;
        }

        private static float BackEaseOut(float t, float b, float c, float d)
        {
            t = t / d - 1f;
            return c * (t * t * ((Overshoot + 1f) * t + Overshoot) + 1f) + b;
        }

        private static float BackEaseInOut(float t, float b, float c, float d)
        {
            float s = Overshoot * 1.525f;
            t /= d / 2f;
            if (t < 1f) return c / 2f * (t * t * ((s + 1f) * t - s)) + b;
            // Shifting t into -1 to 0 makes the second half end at t = 0 with c/2 * 2 + b = b + c.
            t -= 2f;
            return c / 2f * (t * t * ((s + 1f) * t + s) + 2f) + b;
        }

        private static float BounceEaseOut(float t, float b, float c, float d)
        {
            t /= d;
            // 7.5625 is 2.75 squared, so the first arc reaches exactly c at t = d/2.75. Each later
            // arc is shifted to its own midpoint and, at t = d, gives 0.015625 + 0.984375, which
            // is exactly c.
            if (t < 1f / 2.75f) return c * (7.5625f * t * t) + b;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return c * (7.5625f * t * t + 0.75f) + b; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return c * (7.5625f * t * t + 0.9375f) + b; }
            t -= 2.625f / 2.75f;
            return c * (7.5625f * t * t + 0.984375f) + b;
        }

        /// <summary>
        /// Runs the out-curve backwards and mirrors it, so t = 0 gives c - c + b = b.
        /// </summary>
        private static float BounceEaseIn(float t, float b, float c, float d) => c - BounceEaseOut(d - t, 0f, c, d) + b;

        private static float BounceEaseInOut(float t, float b, float c, float d)
        {
            // The halves meet at t = d/2, where both give b + c/2.
            if (t < d / 2f) return BounceEaseIn(t * 2f, 0f, c, d) * 0.5f + b;
            return BounceEaseOut(t * 2f - d, 0f, c, d) * 0.5f + c * 0.5f + b;
        }

        private static float CircleEaseIn(float t, float b, float c, float d)
        {
            t /= d;
            // Outside 0 to d the root's argument goes negative and the result is NaN.
            return -c * (Mathf.Sqrt(1f - t * t) - 1f) + b;
        }

        private static float CircleEaseOut(float t, float b, float c, float d)
        {
            t = t / d - 1f;
            return c * Mathf.Sqrt(1f - t * t) + b;
        }

        private static float CircleEaseInOut(float t, float b, float c, float d)
        {
            t /= d / 2f;
            if (t < 1f) return -c / 2f * (Mathf.Sqrt(1f - t * t) - 1f) + b;
            t -= 2f;
            return c / 2f * (Mathf.Sqrt(1f - t * t) + 1f) + b;
        }

        private static float ElasticEaseIn(float t, float b, float c, float d)
        {
            // The pow and sin form does not give exactly b at t = 0, so both ends are returned
            // directly.
            if (t <= 0f) return b;
            if ((t /= d) >= 1f) return b + c;
            // p is the oscillation period, 0.3 of the duration. A phase of p/4 makes the sine -1
            // at the end, so the curve meets b + c.
            float p = d * 0.3f;
            float s = p / 4f;
            t -= 1f;
            return -(c * Mathf.Pow(2f, 10f * t) * Mathf.Sin((t * d - s) * (2f * PI) / p)) + b;
        }

        private static float ElasticEaseOut(float t, float b, float c, float d)
        {
            if (t <= 0f) return b;
            if ((t /= d) >= 1f) return b + c;
            float p = d * 0.3f;
            float s = p / 4f;
            return c * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * d - s) * (2f * PI) / p) + c + b;
        }

        private static float ElasticEaseInOut(float t, float b, float c, float d)
        {
            if (t <= 0f) return b;
            if ((t /= d / 2f) >= 2f) return b + c;
            float p = d * (0.3f * 1.5f);
            float s = p / 4f;
            // After the shift t runs from -1 to 1; the negative half is the in-shape at half
            // height, and the positive half the out-shape raised by c.
            t -= 1f;
            if (t < 0f) return -0.5f * (c * Mathf.Pow(2f, 10f * t) * Mathf.Sin((t * d - s) * (2f * PI) / p)) + b;
            return c * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * d - s) * (2f * PI) / p) * 0.5f + c + b;
        }

        /// <summary>
        /// 2^(10 * (0 - 1)) is not 0, so t = 0 returns b exactly; ExpoEaseOut pins t = d to b + c
        /// the same way.
        /// </summary>
        private static float ExpoEaseIn(float t, float b, float c, float d) => t <= 0f ? b : c * Mathf.Pow(2f, 10f * (t / d - 1f)) + b;

        private static float ExpoEaseOut(float t, float b, float c, float d) => t >= d ? b + c : c * (-Mathf.Pow(2f, -10f * t / d) + 1f) + b;

        private static float ExpoEaseInOut(float t, float b, float c, float d)
        {
            if (t <= 0f) return b;
            if (t >= d) return b + c;
            t /= d / 2f;
            if (t < 1f) return c / 2f * Mathf.Pow(2f, 10f * (t - 1f)) + b;
            return c / 2f * (-Mathf.Pow(2f, -10f * (t - 1f)) + 2f) + b;
        }
    }
}
