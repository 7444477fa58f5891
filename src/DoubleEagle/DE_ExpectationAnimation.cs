using System;
using System.Collections;
using UnityEngine;
using _Core._Scripts.Utility;

namespace DoubleEagle
{
    /// <summary>
    /// Pulses the symbol between its default scale and scale, one way per duration, until stopped.
    /// The pulse fades in over about a second instead of snapping to full size.
    /// </summary>
    [Serializable]
    public class DE_ExpectationAnimation : SlotSymbolAnimation
    {
        public float duration = 1f;
        public Vector3 scale = Vector3.one * 1.05f;

        private Coroutine expectationCoroutine;

        public override void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            slotsymbol.InvokeOnExpectationBeginEvent();

            // A single loop writes the scale at a time.
            if (expectationCoroutine != null) { slotsymbol.StopCoroutine(expectationCoroutine); }
            expectationCoroutine = slotsymbol.StartCoroutine(ExpectationRoutine());

            IEnumerator ExpectationRoutine()
            {
                float transition = 0f;
                while (true)
                {
                    if (transition < 1) { transition += Time.smoothDeltaTime; }
                    // Level time keeps every pulsing symbol in phase.
                    float t = Mathf.PingPong(Time.timeSinceLevelLoad * (1 / duration), 1);
                    Vector3 peakScale = Vector3.Lerp(slotsymbol.defaultRenderScale, scale, t);
                    slotsymbol.scale = Vector3.Lerp(slotsymbol.defaultRenderScale, peakScale, transition);
                    yield return YieldInstructionUtility.WaitForUpdate;
                }
            }
        }

        /// <summary>
        /// The end event is raised only when a pulse was running, so a second Stop raises nothing.
        /// </summary>
        public override void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol)
        {
            if (expectationCoroutine != null)
            {
                slotsymbol.StopCoroutine(expectationCoroutine);
                slotsymbol.InvokeOnExpectationEndEvent();
            }
            expectationCoroutine = null;
            slotsymbol.scale = slotsymbol.defaultRenderScale;
        }

        public override void Release()
        {
            ObjectPoolManager<DE_ExpectationAnimation>.Despawn(this);
        }
    }
}
