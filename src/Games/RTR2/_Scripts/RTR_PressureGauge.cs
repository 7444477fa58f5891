/*
 * Every frame it places the needle between barStart and barEnd by meter and sends meter to the
 * animator's Blend parameter.
 */
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_PressureGauge : MonoBehaviour
    {
        [SerializeField] float meter;

        [SerializeField] Vector3 barStart;
        [SerializeField] Vector3 barEnd;

        [SerializeField] Transform meterGuide;

        [SerializeField] Animator anim;

        private static readonly int Blend = Animator.StringToHash("Blend");

        void Update()
        {
            // Vector3.Lerp clamps meter to 0..1, so out-of-range values only pin the needle, while
            // Blend receives the value unclamped.
            meterGuide.localPosition = Vector3.Lerp(barStart, barEnd, meter);

            anim.SetFloat(Blend, meter);
        }
    }
}
