using UnityEngine;

namespace Games.RTR2._Scripts
{
    /// <summary>
    /// Drives the drill's pressure gauge from a heat ratio, as RTR_PressureGauge does for its bar:
    /// the animator's Blend takes the ratio and the pointer climbs from its rest position by the
    /// ratio times pointerSize. The ratio is clamped to 0–1.
    /// </summary>
    public class PressureGaugeController
    {
        private static readonly int Blend = Animator.StringToHash("Blend");

        private readonly Animator animator;
        private readonly Transform pointer;
        private readonly Vector3 restPosition;

        public PressureGaugeController(Animator animator, Transform pointer)
        {
            this.animator = animator;
            this.pointer = pointer;
            restPosition = pointer.localPosition;
        }

        public void SetPressureGaugePointer(float ratio, float pointerSize)
        {
            ratio = Mathf.Clamp01(ratio);
            animator.SetFloat(Blend, ratio);
            pointer.localPosition = restPosition + Vector3.up * (ratio * pointerSize);
        }

        public void ResetState()
        {
            animator.SetFloat(Blend, 0);
            pointer.localPosition = restPosition;
        }
    }
}
