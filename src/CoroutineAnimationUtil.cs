/*
 * Coroutine helpers that tween a RectTransform's offsets or a Transform's world position, local
 * position or scale, plus a two-phase move that ends in a damped wobble. Each tween first waits
 * out its delay and then records the starting value. It then hands CoroutineUtility.CurveRoutine a
 * callback that writes the interpolated value on every step. It invokes the optional finish
 * callback once that routine completes. Callers run the returned IEnumerator with StartCoroutine,
 * and the static class holds no state, so calls share nothing.
 */
using System;
using System.Collections;
using UnityEngine;
using _Core._Scripts.Utility;
using QuavoVia.Easing;

public static class CoroutineAnimationUtil
{
    public static IEnumerator AnimateRectTransformOffset(RectTransform target, Vector2 targetOffsetMax, Vector2 targetOffsetMin, AnimationCurve animationCurve, float duration, float delay, Action onAnimationFinished)
    {
        // The start values are read after the delay, so changes made to the target during the wait
        // become the starting point instead of being overwritten.
        yield return YieldInstructionUtility.RequestWaitForSeconds(delay);

        Vector2 initialOffsetMax = target.offsetMax;
        Vector2 initialOffsetMin = target.offsetMin;

        yield return CoroutineUtility.CurveRoutine(duration, animationCurve,
            (time, evaluatedTimeOnCurvePercent) =>
            {
                // Vector2.Lerp clamps its factor to 0..1, so curve values outside that range hold
                // at the start or target offset instead of overshooting.
                target.offsetMax = Vector2.Lerp(initialOffsetMax, targetOffsetMax, evaluatedTimeOnCurvePercent);
                target.offsetMin = Vector2.Lerp(initialOffsetMin, targetOffsetMin, evaluatedTimeOnCurvePercent);
            });

        onAnimationFinished?.Invoke();
    }

    public static IEnumerator AnimateTransformToTargetPosition(Transform target, Vector3 targetPosition, AnimationCurve animationCurve, float duration, float delay, Action onAnimationFinished)
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(delay);

        Vector3 initialPosition = target.position;

        yield return CoroutineUtility.CurveRoutine(duration, animationCurve,
            (time, evaluatedTimeOnCurvePercent) =>
            {
                target.position = Vector3.Lerp(initialPosition, targetPosition, evaluatedTimeOnCurvePercent);
            });

        onAnimationFinished?.Invoke();
    }

    public static IEnumerator AnimateTransformToTargetPosition(Transform target, Vector3 targetPosition, AnimationCurve animationTimeCurve, AnimationCurve animationCurveX, AnimationCurve animationCurveY, AnimationCurve animationCurveZ, float duration, float delay, Action onAnimationFinished)
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(delay);

        Vector3 initialPosition = target.position;

        // The second callback argument is ignored here. Each axis evaluates its own curve against
        // the first argument, time, so the three axes can follow different shapes.
        yield return CoroutineUtility.CurveRoutine(duration, animationTimeCurve,
            (time, evaluatedTimeOnCurvePercent) =>
            {
                // LerpUnclamped lets an axis curve go past 1 or below 0 to overshoot; from x 0 to
                // 10, a curve value of 1.2 yields x 12.
                var x = Mathf.LerpUnclamped(initialPosition.x, targetPosition.x, animationCurveX.Evaluate(time));
                var y = Mathf.LerpUnclamped(initialPosition.y, targetPosition.y, animationCurveY.Evaluate(time));
                var z = Mathf.LerpUnclamped(initialPosition.z, targetPosition.z, animationCurveZ.Evaluate(time));
                target.position = new Vector3(x, y, z);
            });

        onAnimationFinished?.Invoke();
    }

    public static IEnumerator AnimateTransformToTargetLocalPosition(Transform target, Vector3 targetLocalPosition, AnimationCurve animationCurve, float duration, float delay, Action onAnimationFinished)
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(delay);

        Vector3 initialLocalPosition = target.localPosition;

        yield return CoroutineUtility.CurveRoutine(duration, animationCurve,
            (time, evaluatedTimeOnCurvePercent) =>
            {
                target.localPosition = Vector3.Lerp(initialLocalPosition, targetLocalPosition, evaluatedTimeOnCurvePercent);
            });

        onAnimationFinished?.Invoke();
    }

    public static IEnumerator AnimateTransformToTargetScale(Transform target, Vector3 targetScale, AnimationCurve animationCurve, float duration, float delay, Action onAnimationFinished)
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(delay);

        Vector3 initialLocalScale = target.localScale;

        yield return CoroutineUtility.CurveRoutine(duration, animationCurve,
            (time, evaluatedTimeOnCurvePercent) =>
            {
                target.localScale = Vector3.Lerp(initialLocalScale, targetScale, evaluatedTimeOnCurvePercent);
            });

        onAnimationFinished?.Invoke();
    }

    public static IEnumerator AnimateTransformScale(Transform target, float duration, float delay, AnimationCurve curve, Action onAnimationFinished = null)
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(delay);

        Vector3 startScale = target.localScale;

        yield return CoroutineUtility.CurveRoutine(duration, curve,
            (time, evaluatedTimeOnCurvePercent) =>
            {
                // Scales the recorded start rather than lerping to a target: the curve value is a
                // multiplier, so a start scale of (2,2,2) at value 0.5 gives (1,1,1), and 0
                // collapses the object.
                target.localScale = startScale * evaluatedTimeOnCurvePercent;
            });

        onAnimationFinished?.Invoke();
    }

    /// <summary>
    /// Moves from start to end, then oscillates about end along the travel direction with a
    /// decaying sine, reporting each position and velocity through result. onEndMovement and
    /// onEndOvershoot are handed to the two routines as their end callbacks.
    /// </summary>
    public static IEnumerator OvershootMovement(Vector3 start, Vector3 end,
        float globalSpeed = 1,
        float speed = 10,
        float amplitude = 1,
        float frequence = 1,
        float decay = 6,
        float overshootDuration = 2,
        EaseStyle movementEaseStyle = EaseStyle.Linear,
        EaseStyle overshootEaseStyle = EaseStyle.Linear,
        Action<Vector3, Vector3> result = null,
        Action onEndMovement = null,
        Action onEndOvershoot = null)
    {

        // If start equals end, Unity's normalized returns the zero vector, so the overshoot phase
        // then stays at end.
        Vector3 dir = (end - start).normalized;


        // One tracker is created before both phases and updated by each, so its state carries from
        // the movement into the overshoot.
        AnimUpdateVector3Result animUpdateResult = new AnimUpdateVector3Result(start);
        yield return CoroutineUtility.Vector3Routine(AnimRoutineConfigVector3.Get(start, end, speed, EAnimTimeType.SPEED, 0, false, globalSpeed), Interpolator.Get(movementEaseStyle),
            (onUpdate) =>
            {

                Vector3 position = onUpdate.value;

                animUpdateResult.Update(position, onUpdate.time, onUpdate.easeTime);

                result?.Invoke(position, animUpdateResult.result.velocity);
            }, onEndMovement);


        yield return CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0, overshootDuration, 1, EAnimTimeType.SPEED, 0, false, globalSpeed), Interpolator.Get(overshootEaseStyle),
            (onUpdate) =>
            {

                float currentT = onUpdate.value;
                // The offset along dir is amplitude * sin(2π * frequence * t) / e^(decay * t).
                // With the defaults at t = 0.25 that is 1 / e^1.5 ≈ 0.22 units past end. At t =
                // 0.5 the sine is zero, so the object crosses end again while each swing shrinks.
                Vector3 position = Vector3.LerpUnclamped(end, end + dir, amplitude * Mathf.Sin(currentT * frequence * Mathf.PI * 2) / Mathf.Exp(currentT * decay));

                animUpdateResult.Update(position, onUpdate.time, onUpdate.easeTime);

                result?.Invoke(position, animUpdateResult.result.velocity);
            }, onEndOvershoot);

        // A final report with end and zero velocity leaves listeners at rest on the target once
        // the overshoot is over.
        result?.Invoke(end, Vector3.zero);
    }

}
