using System;
using System.Collections;
using QuavoVia.Easing;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Coroutines that drive a value from start to end over time, one step a frame. The config-based
/// routines return an AnimRoutine: start it on a host, change its speed while it runs, or end it
/// early with EndAnimRoutine. The callback-based routines hand (normalized time, value) to the
/// caller each frame; the last call is always at time 1, then onEnd runs.
/// </summary>
public static class CoroutineUtility
{
    #region AnimRoutine

    /// <summary>
    /// A null interpolator runs linear. UpdateResult.value goes from config.Start to config.End.
    /// </summary>
    public static AnimRoutine FloatRoutine(AnimRoutineConfigFloat config, Interpolator interpolator = null,
        Action<UpdateResult<float>> onupdate = null, Action onEnd = null)
    {
        return Run(config, interpolator, new AnimUpdateFloatResult(config.Start), Mathf.LerpUnclamped, null,
            onupdate, onEnd);
    }

    public static AnimRoutine FloatRoutine(float start, float end, float duration, EaseStyle easeStyle,
        Action<UpdateResult<float>> onUpdate, Action onEnd = null)
    {
        return FloatRoutine(AnimRoutineConfigFloat.Get(start, end, duration), Interpolator.Get(easeStyle), onUpdate, onEnd);
    }

    public static AnimRoutine FloatRoutine(float start, float end, float duration,
        Action<UpdateResult<float>> onUpdate, Action onEnd = null)
    {
        return FloatRoutine(start, end, duration, EaseStyle.Linear, onUpdate, onEnd);
    }

    public static AnimRoutine Vector3Routine(AnimRoutineConfigVector3 config, Interpolator interpolator,
        Action<UpdateResult<Vector3>> onUpdate, Action onEnd = null)
    {
        return Vector3To(config, interpolator, null, onEnd, onUpdate);
    }

    public static AnimRoutine ColorRoutine(Color start, Color end, float duration, EaseStyle easeStyle,
        Action<UpdateResult<Color>> onUpdate, Action onEnd = null)
    {
        return Run(AnimRoutineConfigColor.Get(start, end, duration), Interpolator.Get(easeStyle),
            new AnimUpdateColorResult(start), Color.LerpUnclamped, null, onUpdate, onEnd);
    }

    /// <summary>
    /// Moves the transform from config.Start to config.End, in local or world space.
    /// </summary>
    public static AnimRoutine PositionTo(AnimRoutineConfigVector3 config, Transform transform, bool local,
        Interpolator interpolator, Action onEnd = null, Action<UpdateResult<Vector3>> onUpdate = null)
    {
        return Vector3To(config, interpolator, local
            ? (Action<Vector3>)(value => transform.localPosition = value)
            : value => transform.position = value, onEnd, onUpdate);
    }

    /// <summary>
    /// Turns the transform through the Euler angles from config.Start to config.End.
    /// </summary>
    public static AnimRoutine RotateTo(AnimRoutineConfigVector3 config, Transform transform, bool local,
        Interpolator interpolator, Action onEnd = null, Action<UpdateResult<Vector3>> onUpdate = null)
    {
        return Vector3To(config, interpolator, local
            ? (Action<Vector3>)(value => transform.localEulerAngles = value)
            : value => transform.eulerAngles = value, onEnd, onUpdate);
    }

    public static AnimRoutine ScaleTo(AnimRoutineConfigVector3 config, Transform transform,
        Interpolator interpolator, Action onEnd = null, Action<UpdateResult<Vector3>> onUpdate = null)
    {
        return Vector3To(config, interpolator, value => transform.localScale = value, onEnd, onUpdate);
    }

    public static AnimRoutine AnchoredPosition3DTo(AnimRoutineConfigVector3 config, RectTransform transform,
        Interpolator interpolator, Action onEnd = null, Action<UpdateResult<Vector3>> onUpdate = null)
    {
        return Vector3To(config, interpolator, value => transform.anchoredPosition3D = value, onEnd, onUpdate);
    }

    public static AnimRoutine AnchoredPositionTo(AnimRoutineConfigVector2 config, RectTransform transform,
        Interpolator interpolator, Action onEnd = null, Action<UpdateResult<Vector2>> onUpdate = null)
    {
        return Run(config, interpolator, new AnimUpdateVector2Result(config.Start), Vector2.LerpUnclamped,
            value => transform.anchoredPosition = value, onUpdate, onEnd);
    }

    private static AnimRoutine Vector3To(AnimRoutineConfigVector3 config, Interpolator interpolator,
        Action<Vector3> apply, Action onEnd, Action<UpdateResult<Vector3>> onUpdate)
    {
        return Run(config, interpolator, new AnimUpdateVector3Result(config.Start), Vector3.LerpUnclamped, apply,
            onUpdate, onEnd);
    }

    /// <summary>
    /// Builds the AnimRoutine: each update lerps start to end by the eased time, applies the value,
    /// and reports it with its velocity and acceleration. For a SPEED config, config.duration is
    /// the speed in units per second, so the run lasts magnitude / (that speed * config.speed).
    /// </summary>
    private static AnimRoutine Run<T>(AnimRoutineConfig<T> config, Interpolator interpolator,
        AnimUpdateResult<T> tracker, Func<T, T, float, T> lerp, Action<T> apply,
        Action<UpdateResult<T>> onUpdate, Action onEnd)
    {
        T start = config.Start;
        T end = config.End;
        int loops = config.loops;
        AnimRoutine routine = null;
        routine = new AnimRoutine(config, interpolator ?? Interpolator.Get(EaseStyle.Linear), (time, easeTime) =>
        {
            T value = lerp(start, end, easeTime);
            apply?.Invoke(value);
            tracker.Update(value, time, easeTime);
            UpdateResult<T> result = tracker.result;
            result.loop = routine.loop;
            onUpdate?.Invoke(result);
        }, onEnd);
        routine.speed = config.speed * (config.type == EAnimTimeType.SPEED ? config.duration : 1f);
        routine.ienumerator = Play(routine, loops);
        return routine;
    }

    /// <summary>
    /// Steps the routine's normalized time by the frame time over its duration. loops is the
    /// number of repeats after the first run; -1 repeats until the routine is ended from outside.
    /// </summary>
    private static IEnumerator Play(AnimRoutine routine, int loops)
    {
        int loop = 0;
        routine.SetTime(0);
        while (true)
        {
            routine.Update(loop);
            yield return null;
            if (routine.isEnded) yield break;

            float duration = routine.duration;
            float time = duration > 0 ? routine.time + Time.deltaTime / duration : 1f;
            if (time >= 1f)
            {
                if (loops >= 0 && loop >= loops)
                {
                    routine.EndAnimRoutine();
                    yield break;
                }
                loop++;
                time = Mathf.Repeat(time, 1f);
            }
            routine.SetTime(time);
        }
    }

    #endregion

    #region Callbacks of (time, value)

    /// <summary>
    /// value is the curve read at the normalized time.
    /// </summary>
    public static IEnumerator CurveRoutine(float duration, AnimationCurve curve, Action<float, float> onUpdate,
        Action onEnd = null)
    {
        return CurveRoutine(duration, curve, null, onUpdate, onEnd);
    }

    /// <summary>
    /// onStart runs on the first frame, before the first update.
    /// </summary>
    public static IEnumerator CurveRoutine(float duration, AnimationCurve curve, Action onStart,
        Action<float, float> onUpdate, Action onEnd = null)
    {
        return TimeRoutine(0f, duration, t => curve.Evaluate(t), onUpdate, onStart, onEnd);
    }

    /// <summary>
    /// With no curve given, the value follows AnimationCurves.EaseEase.
    /// </summary>
    public static IEnumerator CurveRoutine(float duration, Action<float, float> onUpdate, Action onEnd = null)
    {
        return CurveRoutine(duration, AnimationCurves.EaseEase, null, onUpdate, onEnd);
    }

    public static IEnumerator EaseRoutine(float duration, EaseStyle easeStyle, Action<float, float> onUpdate,
        Action onEnd = null)
    {
        Ease ease = EaseMethods.GetEase(easeStyle);
        return TimeRoutine(0f, duration, t => EaseMethods.EasedLerp(ease, 0f, 1f, t), onUpdate, null, onEnd);
    }

    /// <summary>
    /// The interpolator stays the caller's: it is not released at the end.
    /// </summary>
    public static IEnumerator InterpolatorRoutine(float duration, Interpolator interpolator,
        Action<float, float> onUpdate, Action onStart = null, Action onEnd = null)
    {
        return TimeRoutine(0f, duration, t => interpolator != null ? interpolator.Evaluate(t) : t, onUpdate,
            onStart, onEnd);
    }

    /// <summary>
    /// Waits delay seconds, runs onStart, then moves the value linearly from 'from' to 'to'.
    /// </summary>
    public static IEnumerator LerpRoutine(float delay, float duration, float from, float to,
        Action<float, float> onUpdate, Action onStart = null, Action onEnd = null)
    {
        return TimeRoutine(delay, duration, t => Mathf.LerpUnclamped(from, to, t), onUpdate, onStart, onEnd);
    }

    private static IEnumerator TimeRoutine(float delay, float duration, Func<float, float> evaluate,
        Action<float, float> onUpdate, Action onStart, Action onEnd)
    {
        for (float waited = 0f; waited < delay; waited += Time.deltaTime)
        {
            yield return null;
        }

        onStart?.Invoke();

        for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
        {
            float t = elapsed / duration;
            onUpdate?.Invoke(t, evaluate(t));
            yield return null;
        }

        onUpdate?.Invoke(1f, evaluate(1f));
        onEnd?.Invoke();
    }

    #endregion

    /// <summary>
    /// Runs action on mono once func turns true and delay seconds more have passed.
    /// </summary>
    public static Coroutine WaitUntil(MonoBehaviour mono, Func<bool> func, float delay, UnityAction action)
    {
        return mono.StartCoroutine(WaitUntilRoutine(func, delay, action));
    }

    private static IEnumerator WaitUntilRoutine(Func<bool> func, float delay, UnityAction action)
    {
        while (!func())
        {
            yield return null;
        }

        for (float waited = 0f; waited < delay; waited += Time.deltaTime)
        {
            yield return null;
        }

        action?.Invoke();
    }
}
