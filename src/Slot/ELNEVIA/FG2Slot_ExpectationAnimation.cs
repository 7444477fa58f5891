/*
 * Pulses a slot symbol's scale while it is in expectation. Play raises the begin event and
 * restarts a looping coroutine on the symbol. Stop ends it, raises the end event only if it was
 * running, and restores the default scale. Release returns the instance to its pool.
 */
using UnityEngine;
using System.Collections;

namespace Slot.ELNEVIA {
    [System.Serializable]
    public class FG2Slot_ExpectationAnimation: SlotSymbolAnimation {
        /// <summary>
        /// Seconds for one half of the pulse. With 1, the scale reaches its peak after 1 second and
        /// is back at its default after 2.
        /// </summary>
        public float duration = 1f;
        public Vector3 scale = Vector3.one * 1.05f;

        private Coroutine expectationCoroutine;
        
        public override void Play<SLOTSYMBOL>(SLOTSYMBOL slotsymbol) {
            slotsymbol.InvokeOnExpectationBeginEvent();

            // Stops any earlier loop so that two coroutines never write the scale at once.
            if (expectationCoroutine != null) { slotsymbol.StopCoroutine(expectationCoroutine); }
            expectationCoroutine = slotsymbol.StartCoroutine(ExpectationCorountine());

            IEnumerator ExpectationCorountine() {
                var transition = 0f;
                // Runs until Stop kills it. Ending it any other way would leave the symbol scaled.
                while (true) {
                    // Eases the pulse in over about one second of frame time. transition can
                    // slightly overshoot 1, but Vector3.Lerp clamps its factor.
                    if (transition < 1) { transition += Time.smoothDeltaTime; }
                    // Driven by time since level load, not by the start time, so every symbol
                    // pulses in phase.
                    var t = Mathf.PingPong(Time.timeSinceLevelLoad * (1 / duration), 1);
                    var peakScale = Vector3.Lerp(slotsymbol.defaultRenderScale, scale, t);
                    var lerpIn = Vector3.Lerp(slotsymbol.defaultRenderScale, peakScale, transition);
                    slotsymbol.scale = lerpIn;
                    yield return _Core._Scripts.Utility.YieldInstructionUtility.WaitForUpdate;
                }
            }
        }

        public override void Stop<SLOTSYMBOL>(SLOTSYMBOL slotsymbol) {
            if (expectationCoroutine != null) { 
                slotsymbol.StopCoroutine(expectationCoroutine);
                slotsymbol.InvokeOnExpectationEndEvent();
            }
            expectationCoroutine = null;
            slotsymbol.scale = slotsymbol.defaultRenderScale;
        }

        public override void Release() {
            ObjectPoolManager<FG2Slot_ExpectationAnimation>.Despawn(this);
        }
    }
}
