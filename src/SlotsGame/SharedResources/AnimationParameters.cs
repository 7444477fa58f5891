/*
 * Holds serializable curve animation state. Each Animate call advances the elapsed time by the
 * frame delta times time_Scale, normalizes it against the time of the curve's last key, and stores
 * the curve value there multiplied by value_Scale.
 */
using System;
using UnityEngine;
using System.Linq;

namespace SlotsGame.SharedResources
{
    [Serializable]
    public class AnimationParameters
    {
        public float time_Scale;
        public float time_Start;
        public float time_End;
        public float time;
        public float time_Ellapsed;
        public float time_Ellapsed_Normalized;
        public float length;
        public AnimationCurve value_Curve;
        public float value_Scale;

        public float value;

        public void Animate(Data_Frame frame)
        {
            // A zero time_Start marks the first call, so length and time_End are captured once.
            // For example, with a last key at 2 and 1 second elapsed, the normalized time is 0.5,
            // clamped to the range 0 to 1.
            if (time_Start == 0)
            {
                time_Start = frame.time;
                length = value_Curve.keys.Last().time;
                time_End = time_Start + length;
            }
            time_Ellapsed += frame.time_Delta * time_Scale;
            time_Ellapsed_Normalized = Mathf.Clamp01(time_Ellapsed * 1 / length);

            value = value_Curve.Evaluate(time_Ellapsed_Normalized) * value_Scale;
        }
    }
}
