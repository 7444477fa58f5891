// Stand-in for Unity's UnityEngine.AnimationCurve: a curve through keyframes, evaluated by Hermite splines between them.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] frames;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public WrapMode preWrapMode { get; set; }

        public WrapMode postWrapMode { get; set; }

        // A copy of the keys, in time order.
        public Keyframe[] keys
        {
            get { return (Keyframe[])frames.Clone(); }
            set
            {
                frames = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(frames, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => frames.Length;

        public Keyframe this[int index] => frames[index];

        // A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public float Evaluate(float time)
        {
            if (frames.Length == 0) return 0f;
            Keyframe first = frames[0];
            Keyframe last = frames[frames.Length - 1];
            float span = last.time - first.time;
            if (span > 0f)
            {
                WrapMode wrap = time < first.time ? preWrapMode : time > last.time ? postWrapMode : WrapMode.Clamp;
                if (wrap == WrapMode.Loop) time = first.time + Mathf.Repeat(time - first.time, span);
                else if (wrap == WrapMode.PingPong) time = first.time + Mathf.PingPong(time - first.time, span);
            }
            if (time <= first.time) return first.value;
            if (time >= last.time) return last.value;
            int i = 1;
            while (frames[i].time < time) i++;
            Keyframe k0 = frames[i - 1];
            Keyframe k1 = frames[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            // An infinite tangent holds the value until the next key.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            // A plain cubic Hermite on the tangents: Unity also evaluates weighted keys
            // (Keyframe.weightedMode) with their weights, which this stub never reads.
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * k0.outTangent * dt
                + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * k1.inTangent * dt;
        }
    }
}
