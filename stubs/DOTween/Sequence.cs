// Stand-in for DOTween's DG.Tweening.Sequence: tweens and callbacks run one after the other as one tween.
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>
    /// Callbacks never reset called, and finished inner tweens ignore Goto, so later loops replay
    /// nothing, unlike DOTween, whose looping sequences rerun their tweens and callbacks.
    /// </summary>
    public sealed class Sequence : Tween
    {
        class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool called;
        }

        readonly List<Item> items = new List<Item>();

        internal Sequence() : base(0f)
        {
            ease = Ease.Linear;
        }

        internal void Add(Tween tween)
        {
            DOTween.Remove(tween);
            tween.sequenceParent = this;
            items.Add(new Item { at = duration, tween = tween });
            duration += tween.fullDuration;
        }

        internal void Add(TweenCallback callback)
        {
            items.Add(new Item { at = duration, callback = callback });
        }

        internal override void Startup()
        {
        }

        // Runs every item that has begun up to this time, in order.
        internal override void Apply(float time)
        {
            float at = duration > 0f ? Evaluate(time) * duration : time;
            foreach (Item item in items.ToArray())
            {
                if (at < item.at) break;
                if (item.tween != null)
                {
                    item.tween.Goto(System.Math.Min(at - item.at, item.tween.fullDuration));
                }
                else if (!item.called)
                {
                    item.called = true;
                    item.callback?.Invoke();
                }
            }
        }
    }
}
