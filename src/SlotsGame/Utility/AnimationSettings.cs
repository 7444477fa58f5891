/*
 * Value-type curve animation state. Initialize resets it, and each Animate call adds the frame
 * delta, sets progress to elapsed time over duration times speed, and returns the curve's value at
 * that point.
 */
using UnityEngine;

namespace SlotsGame.Utility
{
    public struct AnimationSettings
    {
        public AnimationCurve curve;
        public float time_Duration;
        public float time_Ellapsed;
        public float progress;
        public float progress_speed;

        public void Initialize(AnimationCurve curve, float duration, float speed = 1)
        {
            this.curve = curve;
            time_Duration = duration;
            time_Ellapsed = 0;
            progress = 0;
            progress_speed = speed;
        }

        public float Animate(Data_Frame frame)
        {
            time_Ellapsed += frame.time_Delta;
            // Progress is not clamped. For example, duration 2 and speed 1 after 3 seconds give
            // 1.5, which the curve evaluates using its wrap settings.
            progress = time_Ellapsed * 1 / time_Duration * progress_speed;

            return curve.Evaluate(progress);
        }

    }
}
