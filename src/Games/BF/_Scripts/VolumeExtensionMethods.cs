/*
 * Adds a FadeTo extension that runs on the host and eases a Volume's weight from its current value
 * to the target with BackEaseOut.
 */
using System.Collections;
using QuavoVia.Easing;
using UnityEngine;
using UnityEngine.Rendering;

namespace Games.BF._Scripts
{
	public static class VolumeExtensionMethods
	{
		public static Coroutine FadeTo(this Volume volume, MonoBehaviour host, float to, float duration = 1)
		{
			IEnumerator Routine()
			{
				var from = volume.weight;
				yield return CoroutineUtility.FloatRoutine(from, to, duration, EaseStyle.BackEaseOut, onUpdate =>
				{
					volume.weight = onUpdate.value;
				});
			}

			return host.StartCoroutine(Routine());
		}
	}
}
