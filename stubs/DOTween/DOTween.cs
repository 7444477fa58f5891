// Stand-in for DOTween's DG.Tweening.DOTween: creates tweens and sequences and runs the live ones each frame of the player loop.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            PlayerLoopDriver.frameUpdate += Update;
        }

        // Tweens need no setup here: they run once the player loop runs.
        public static void Init()
        {
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, Mathf.LerpUnclamped);
        }

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new TweenerCore<int, int, NoOptions>(getter, setter, endValue, duration, (a, b, t) => Mathf.RoundToInt(a + (b - a) * t));
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, Vector3.LerpUnclamped);
        }

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new TweenerCore<Color, Color, ColorOptions>(getter, setter, endValue, duration, Color.LerpUnclamped);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static void Add(Tween tween)
        {
            tweens.Add(tween);
        }

        internal static void Remove(Tween tween)
        {
            tweens.Remove(tween);
        }

        // Kills the live tweens of a target; with complete they first jump to their end.
        internal static int Kill(object target, bool complete)
        {
            int killed = 0;
            foreach (Tween tween in tweens.ToArray())
            {
                if (tween.target != target) continue;
                tween.Kill(complete);
                killed++;
            }
            return killed;
        }

        // Each frame every live tween moves on by the frame's game time.
        static void Update()
        {
            foreach (Tween tween in tweens.ToArray())
                if (tween.active && tween.sequenceParent == null) tween.Tick(Time.deltaTime);
        }
    }
}
