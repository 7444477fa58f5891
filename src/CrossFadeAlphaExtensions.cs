using QuavoVia.Easing;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Alpha fades run as coroutines on a host, in the manner of CoroutineUtility_Extensions. The
/// fade stops when the host's object is disabled or destroyed.
/// </summary>
public static class CrossFadeAlphaExtensions
{
    /// <summary>
    /// Fades the group from its current alpha to alpha over duration seconds.
    /// </summary>
    public static Coroutine CrossFadeAlpha(this AlphaMemberBase member, MonoBehaviour host, float alpha, float duration,
        EaseStyle easeStyle = EaseStyle.Linear)
    {
        return host.StartCoroutine(CoroutineUtility.FloatRoutine(member.Alpha, alpha, duration, easeStyle,
            result => member.Alpha = result.value));
    }

    /// <summary>
    /// Fades the graphic's alpha from config's start to its end.
    /// </summary>
    public static Coroutine CrossFadeAlpha(this Graphic graphic, MonoBehaviour host, AnimRoutineConfigFloat config,
        Interpolator interpolator)
    {
        return host.StartCoroutine(CoroutineUtility.FloatRoutine(config, interpolator,
            result => graphic.SetAlpha(result.value)));
    }
}
