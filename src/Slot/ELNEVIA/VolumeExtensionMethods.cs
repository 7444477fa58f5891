/*
 * Extension that fades a post-processing Volume's weight to a target value.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using DG.Tweening;
using QuavoVia.Easing;

public static class VolumeExtensionMethods
{
    /// <summary>
    /// Runs on host, so the fade stops if host is disabled or destroyed. The start weight is read
    /// when the coroutine starts, and the weight moves with a sine ease-in-out over duration
    /// seconds.
    /// </summary>
    public static Coroutine FadeTo(this Volume volume, MonoBehaviour host, float to, float duration = 1f) {
        return host.StartCoroutine(FadeToRoutine());
        IEnumerator FadeToRoutine() {
            float from = volume.weight;

            yield return CoroutineUtility.FloatRoutine(from, to, duration, EaseStyle.SineEaseInOut,
                onUpdate => volume.weight = onUpdate.value);
        }
    }
}
