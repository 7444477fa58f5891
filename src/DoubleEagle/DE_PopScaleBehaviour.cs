/*
 * Plays a scale pop on this transform by running a curve routine on a host behaviour and scaling
 * defaultScale by the curve value on each step.
 */
using UnityEngine;

namespace DoubleEagle
{
    public class DE_PopScaleBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Vector3 defaultScale = Vector3.one;
        [SerializeField]
        private float popDuration;
        [SerializeField]
        private AnimationCurve popCurve;

        private Coroutine scaleRoutine;

        public void Pop(MonoBehaviour host)
        {
            // A pop still running is stopped first, so two routines never write the scale at once.
            if(scaleRoutine != null)
            {
                host.StopCoroutine(scaleRoutine);
            }

            scaleRoutine = host.StartCoroutine(CoroutineUtility.CurveRoutine(popDuration, popCurve, delegate (float t, float v)
            {
                // For example, a curve value of 1.2 sets the scale to 1.2 times defaultScale.
                transform.localScale = defaultScale * v;
            }));
        }
    }
}
