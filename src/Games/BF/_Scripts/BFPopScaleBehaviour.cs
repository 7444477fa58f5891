/*
 * Plays a scale pop: each Pop restarts a curve-driven coroutine on the given host that sets
 * localScale to defaultScale times the curve value.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Games.BF._Scripts
{
    public class BFPopScaleBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Vector3 defaultScale = Vector3.one;

        private Coroutine scaleRoutine;
        [SerializeField]
        private float popDuration;
        [SerializeField]
        private AnimationCurve popCurve;
        
        public void Pop(MonoBehaviour host)
        {
            // StopCoroutine only stops coroutines started by the same MonoBehaviour, so callers
            // must pass the same host each time.
            if(scaleRoutine != null)
                host.StopCoroutine(scaleRoutine);
            scaleRoutine = host.StartCoroutine(CoroutineUtility.CurveRoutine(popDuration, popCurve,
                (t, v) => { transform.localScale = defaultScale*v; }));
        }
    }
}
