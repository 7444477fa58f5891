/*
 * Expectation effect that makes a symbol pulse in scale. Play raises the symbol's begin event and
 * starts an endless coroutine on the symbol. The coroutine eases from defaultRenderScale into a
 * ping-pong between defaultRenderScale and scale. Stop ends it, raises the end event and resets
 * the scale; Release returns the instance to its pool.
 */
using _Core._Scripts.Utility;
using UnityEngine;

namespace Games.BF._Scripts
{

	[System.Serializable]
	public class BFExpectationAnimation : SlotSymbolAnimation
	{
		private Coroutine expectationCoroutine;

		/// <summary>
		/// Length in seconds of each half-cycle. With 1, t rises from 0 to 1 in one second and
		/// falls back over the next.
		/// </summary>
		public float duration = 1f;
		public Vector3 scale = Vector3.one * 1.05f;

		public override void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
		{
			slotsymbol.InvokeOnExpectationBeginEvent();
			// Calling Play again restarts the coroutine and raises the begin event again.
			if (expectationCoroutine != null)
			{
				slotsymbol.StopCoroutine(expectationCoroutine);
			}
			expectationCoroutine = slotsymbol.StartCoroutine(BreathingRoutine(slotsymbol));
		}

		public override void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
		{
			if (expectationCoroutine != null)
			{
				slotsymbol.StopCoroutine(expectationCoroutine);
				// The end event fires only if a coroutine was running, so calling Stop twice
				// raises it once.
				slotsymbol.InvokeOnExpectationEndEvent();
			}
			expectationCoroutine = null;
			// The scale is reset to Vector3.one, not to defaultRenderScale.
			slotsymbol.scale = Vector3.one;
		}

		public override void Release()
		{
			ObjectPoolManager<BFExpectationAnimation>.Despawn(this);
		}

		private System.Collections.IEnumerator BreathingRoutine<SLOTSYMBOL>(SLOTSYMBOL slotsymbol) where SLOTSYMBOL : SlotSymbolBase
		{
			// Grows by smoothDeltaTime until it passes 1, about one second, so the pulse fades in
			// instead of jumping.
			float transition = 0f;
			while (true)
			{
				if (transition < 1f)
				{
					transition += Time.smoothDeltaTime;
				}

				// Phase depends only on level time and duration, so all symbols with the same
				// duration pulse in step.
				var t = Mathf.PingPong(Time.timeSinceLevelLoad * (1f / duration), 1f);
				var pingPongScale = Vector3.Lerp(slotsymbol.defaultRenderScale, scale, t);
				slotsymbol.scale = Vector3.Lerp(slotsymbol.defaultRenderScale, pingPongScale, transition);
				yield return YieldInstructionUtility.WaitForUpdate;
			}
		}
	}

}
