/*
 * Extension methods that start animation coroutines on a host MonoBehaviour and leave the stepping
 * to CoroutineUtility. The fade helpers capture the canvas group's current alpha and blend from it
 * toward a target using the eased value. The transform helpers write the current transform value
 * into the passed config as Start and the target as End, then start the routine. They return the
 * AnimRoutine so a caller can end it or change its speed. The coroutine belongs to the host, not
 * to the object being animated.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public static class CoroutineUtility_Extensions
{
    public static Coroutine WaitUntil(this MonoBehaviour mono, Func<bool> func, float delay, UnityAction action)
    {
        return CoroutineUtility.WaitUntil(mono, func, delay, action);
    }

    /// <summary>
    /// Same as the overload above, with a delay of 0.
    /// </summary>
    public static Coroutine WaitUntil(this MonoBehaviour mono, Func<bool> func, UnityAction action)
    {
        return CoroutineUtility.WaitUntil(mono, func, 0, action);
    }

    public static Coroutine LerpTo(this LerpBase lerpComponent,
        MonoBehaviour host,
        AnimRoutineConfigFloat config,
        Interpolator interpolator = null,
        Action<UpdateResult<float>> onUpdate = null, Action onEnd = null)
    {
        // On each update the routine's value is copied into the component's time before the
        // caller's onUpdate receives the result.
        return host.StartCoroutine(CoroutineUtility.FloatRoutine(config, interpolator, (result =>
        {
            lerpComponent.time = result.value;
            onUpdate?.Invoke(result);
        }), onEnd));
    }

    public static Coroutine FadeInCanvas(this CanvasGroup canvasGroup, MonoBehaviour host, float duration,
        Interpolator interpolator,
        Action onEnd = null)
    {
        // Captured once at call time, so the fade starts from the alpha the group has now, even if
        // that alpha changes later.
        var   startValue = canvasGroup.alpha;
        Coroutine result = null;

        // If the host is inactive, nothing starts: null is returned and onEnd is never invoked.
        if (host.gameObject.activeInHierarchy)
            result = host.StartCoroutine(CoroutineUtility.InterpolatorRoutine(duration, interpolator, (t, v) =>
            {
                // v is the interpolator's eased value; v = 0.5 from a start alpha of 0.2 gives
                // 0.6.
                canvasGroup.alpha = Mathf.Lerp(startValue, 1, v);
            }, null, onEnd));

        return result;
    }

    public static Coroutine FadeOutCanvas(this CanvasGroup canvasGroup, MonoBehaviour host, float duration,
        Interpolator interpolator,
        Action onEnd = null)
    {
        var   startValue = canvasGroup.alpha;
        Coroutine result = null;

        if (host.gameObject.activeInHierarchy)
            result = host.StartCoroutine(CoroutineUtility.InterpolatorRoutine(duration, interpolator, (t, v) =>
            {
                // Same pattern as FadeInCanvas, with 0 as the target.
                canvasGroup.alpha = Mathf.Lerp(startValue, 0, v);
            }, null, onEnd));

        return result;
    }

    public static Coroutine FadeToCanvas(this CanvasGroup canvasGroup, MonoBehaviour host, float duration, float value,
        Interpolator interpolator,
        Action onEnd = null)
    {
        var   startValue = canvasGroup.alpha;
        Coroutine result = null;

        if (host.gameObject.activeInHierarchy)
            result = host.StartCoroutine(CoroutineUtility.InterpolatorRoutine(duration, interpolator, (t, v) =>
            {
                // value is the target alpha; Mathf.Lerp clamps v to the range 0 to 1, so the alpha
                // never goes past the target.
                canvasGroup.alpha = Mathf.Lerp(startValue, value, v);
            }, null, onEnd));

        return result;
    }

    public static AnimRoutine PositionTo(this Transform transform, MonoBehaviour host, AnimRoutineConfigVector3 config,
        Vector3 position,
        bool local, Interpolator interpolator,
        Action onEnd = null, Action<UpdateResult<Vector3>> onUpdate = null)
    {
        // The passed config is modified in place, so reusing one config for several calls
        // overwrites its Start and End.
        config.Start = (local ? transform.localPosition : transform.position);
        config.End   = position;
        var animRoutine = CoroutineUtility.PositionTo(config, transform, local, interpolator, onEnd, onUpdate);
        // The routine is returned while it runs, so the caller can call EndAnimRoutine to stop
        // early or snap to the end.
        host.StartCoroutine(animRoutine);
        return animRoutine;
    }

    public static AnimRoutine AnchoredPosition3DTo(this RectTransform transform,
        MonoBehaviour      host,
        AnimRoutineConfigVector3 config,
        Vector3            position,
        Interpolator       interpolator,
        Action onEnd = null, Action<UpdateResult<Vector3>> onUpdate = null)
    {
        // Starts from the current anchored position in three dimensions, z included.
        config.Start = transform.anchoredPosition3D;
        config.End   = position;
        var animRoutine = CoroutineUtility.AnchoredPosition3DTo(config, transform, interpolator, onEnd, onUpdate);
        host.StartCoroutine(animRoutine);
        return animRoutine;
    }

    public static AnimRoutine AnchoredPositionTo(this RectTransform transform,
        MonoBehaviour      host,
        AnimRoutineConfigVector2 config,
        Vector3            position,
        Interpolator       interpolator,
        Action onEnd = null, Action<UpdateResult<Vector2>> onUpdate = null)
    {
        // Reads the two-dimensional anchoredPosition as the start.
        config.Start = transform.anchoredPosition;
        config.End   = position;
        var animRoutine = CoroutineUtility.AnchoredPositionTo(config, transform, interpolator, onEnd, onUpdate);
        host.StartCoroutine(animRoutine);
        return animRoutine;
    }

    public static AnimRoutine ScaleTo(this Transform transform,
        MonoBehaviour host, AnimRoutineConfigVector3 config,
        Vector3 scale,
        Interpolator interpolator,
        Action onEnd = null, Action<UpdateResult<Vector3>> onUpdate = null)
    {
        // Scaling always starts from localScale.
        config.Start = transform.localScale;
        config.End   = scale;
        var animRoutine = CoroutineUtility.ScaleTo(config, transform, interpolator, onEnd, onUpdate);
        host.StartCoroutine(animRoutine);
        return animRoutine;
    }

    public static AnimRoutine RotateTo(this Transform transform,
        MonoBehaviour      host,
        AnimRoutineConfigVector3    config,
        Vector3            rotation,
        bool               local,
        Interpolator       interpolator,
        Action onEnd = null, Action<UpdateResult<Vector3>> onUpdate = null)
    {
        // local chooses localEulerAngles or eulerAngles for the start value and is also passed on
        // to CoroutineUtility.RotateTo.
        config.Start = (local ? transform.localEulerAngles : transform.eulerAngles);
        config.End   = rotation;
        var animRoutine = CoroutineUtility.RotateTo(config, transform, local, interpolator, onEnd, onUpdate);
        host.StartCoroutine(animRoutine);
        return animRoutine;
    }
}
