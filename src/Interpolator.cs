using System.Collections.Generic;
using QuavoVia.Easing;
using UnityEngine;

/// <summary>
/// Maps a normalized time (0 to 1) through an ease style. Get hands out pooled instances that
/// Release returns; an AnimRoutine releases its interpolator when it ends.
/// </summary>
public class Interpolator
{
    private static readonly Stack<Interpolator> pool = new Stack<Interpolator>();

    private Ease ease;
    private AnimationCurve curve;
    public EaseStyle EaseStyle { get; private set; }

    public Interpolator(EaseStyle easeStyle)
    {
        SetEaseStyle(easeStyle);
    }

    public static Interpolator Get(EaseStyle easeStyle)
    {
        lock (pool)
        {
            if (pool.Count > 0)
            {
                Interpolator interpolator = pool.Pop();
                interpolator.SetEaseStyle(easeStyle);
                return interpolator;
            }
        }
        return new Interpolator(easeStyle);
    }

    /// <summary>
    /// An interpolator that reads the curve instead of an ease style.
    /// </summary>
    public static Interpolator Get(AnimationCurve curve)
    {
        Interpolator interpolator = Get(EaseStyle.Linear);
        interpolator.curve = curve;
        return interpolator;
    }

    private void SetEaseStyle(EaseStyle easeStyle)
    {
        EaseStyle = easeStyle;
        ease = EaseMethods.GetEase(easeStyle);
        curve = null;
    }

    public float Evaluate(float time)
    {
        return curve != null ? curve.Evaluate(time) : EaseMethods.EasedLerp(ease, 0f, 1f, time);
    }

    public void Release()
    {
        lock (pool)
        {
            if (!pool.Contains(this))
            {
                pool.Push(this);
            }
        }
    }
}
