// Stand-in for Unity's Gradient: colour and alpha keys over 0..1, blended between the keys.
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])colors.Clone(); }
            set { colors = value.OrderBy(k => k.time).ToArray(); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])alphas.Clone(); }
            set { alphas = value.OrderBy(k => k.time).ToArray(); }
        }

        // Linear blend between the keys on either side of time; before the first key and after the last, that key's value.
        public Color Evaluate(float time)
        {
            Color c = Blend(colors.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
            c.a = Blend(alphas.Select(k => (k.time, new Vector4(k.alpha, 0f, 0f, 0f))).ToArray(), time).x;
            return c;
        }

        static Vector4 Blend((float time, Vector4 value)[] keys, float time)
        {
            if (keys.Length == 0) return new Vector4(1f, 1f, 1f, 1f);
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time > keys[i].time) continue;
                float span = keys[i].time - keys[i - 1].time;
                float t = span <= 0f ? 1f : (time - keys[i - 1].time) / span;
                return Vector4.Lerp(keys[i - 1].value, keys[i].value, t);
            }
            return keys[keys.Length - 1].value;
        }
    }
}
