/*
 * Pop runs a coroutine on the given host that sets local scale to defaultScale times popCurve's
 * value over popDuration.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Playables;

namespace Slot.ELNEVIA
{
    public class FG2Slot_PopScaleBehaviour : MonoBehaviour
    {

        private Coroutine scaleRoutine;
        [SerializeField]
        private float popDuration;
        [SerializeField]
        private AnimationCurve popCurve;

        [SerializeField]
        private Vector3 defaultScale = Vector3.one;

        public void Pop(MonoBehaviour host)
        {
            // A pop still running is stopped first, so two routines never write the scale at once.
            if (scaleRoutine != null)
            {
                host.StopCoroutine(scaleRoutine);
            }
            scaleRoutine = host.StartCoroutine(CoroutineUtility.CurveRoutine(popDuration, popCurve, (t,v) =>
            {
                transform.localScale = defaultScale * v;
            }));
        }
    }
}
