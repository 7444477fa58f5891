/*
 * Plays a scale pop on this transform with a coroutine run on a host behaviour; a new Pop on the
 * same host stops the previous one first.
 */
using UnityEngine;

namespace ELNEVIA
{
    public class ELNEVIA_PopScaleBehaviour : MonoBehaviour
    {
        private Coroutine scaleRoutine;
        [SerializeField] private Vector3 defaultScale = Vector3.one;
        [SerializeField] private float popDuration;
        [SerializeField] private AnimationCurve popCurve;

        public void Pop(MonoBehaviour host)
        {
            if (scaleRoutine != null)
            {
                host.StopCoroutine(scaleRoutine);
            }

            scaleRoutine = host.StartCoroutine(CoroutineUtility.CurveRoutine(popDuration, popCurve, (t, v) =>
            {
                // Scale is defaultScale times the value v passed on each update, so a v of 1.2
                // gives 1.2 times defaultScale.
                transform.localScale = defaultScale * v;
            }));
        }
    }
}
