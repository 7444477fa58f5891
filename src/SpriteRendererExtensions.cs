using System;
using QuavoVia.Easing;
using UnityEngine;

public static class SpriteRendererExtensions
{
    /// <summary>
    /// Sets the alpha of the renderer's colour and keeps its RGB.
    /// </summary>
    public static void SetAlpha(this SpriteRenderer renderer, float alpha)
    {
        Color color = renderer.color;
        color.a = alpha;
        renderer.color = color;
    }

    /// <summary>
    /// Blends the renderer's colour from config.Start to config.End over the config's time, run as
    /// a coroutine on host; onEnd follows the last step.
    /// </summary>
    public static Coroutine ColorTo(this SpriteRenderer renderer, MonoBehaviour host, AnimRoutineConfigColor config,
        Interpolator interpolator, Action onEnd = null)
    {
        Color start = config.Start;
        Color end = config.End;
        var progress = AnimRoutineConfigFloat.Get(0f, 1f, config.duration, config.type, config.loops, config.pingPong, config.speed);
        return host.StartCoroutine(CoroutineUtility.FloatRoutine(progress, interpolator,
            result => renderer.color = Color.LerpUnclamped(start, end, result.value), onEnd));
    }
}
