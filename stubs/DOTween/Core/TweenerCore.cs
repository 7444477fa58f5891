// Stand-in for DOTween's DG.Tweening.Core.TweenerCore: a tweener that reads its start through a getter and writes each step through a setter.
using System;

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        readonly DOGetter<T1> getter;
        readonly DOSetter<T1> setter;
        readonly T2 endValue;
        // The value at an eased fraction (past 0..1 for overshooting eases) between the start and the end.
        readonly Func<T1, T2, float, T1> interpolate;
        T1 startValue;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2, float, T1> interpolate)
            : base(duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.interpolate = interpolate;
        }

        internal override void Startup()
        {
            startValue = getter();
        }

        internal override void Apply(float time)
        {
            setter(interpolate(startValue, endValue, Evaluate(time)));
        }
    }
}
