/*
 * Fades a rendering Volume's weight to a target over a duration with quad ease-in-out, as a
 * coroutine run on the given host.
 */
using System.Collections;
using QuavoVia.Easing;
using UnityEngine;
using UnityEngine.Rendering;

public static class VolumeExtensionMethods
{
	public static Coroutine FadeTo(this Volume volume, MonoBehaviour host, float to, float duration = 1f)
	{
		IEnumerator FadeRoutine()
		{
			// The start weight is read when the routine first runs, not when FadeTo is called.
			float from = volume.weight;
			
			yield return CoroutineUtility.FloatRoutine(from, to, duration, EaseStyle.QuadEaseInOut, (UpdateResult<float> onUpdate) => {
				volume.weight = onUpdate.value;
			});
		}
		
		return host.StartCoroutine(FadeRoutine());
	}
}
