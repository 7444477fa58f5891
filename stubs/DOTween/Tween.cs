// Stand-in for DOTween's DG.Tweening.Tween: a tween or sequence run on the player's clock, with ease, loops and callbacks.
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween : YieldInstruction
    {
        public TweenCallback onUpdate;
        public TweenCallback onComplete;
        public TweenCallback onKill;

        // The object the tween drives (DOKill finds tweens by it); a destroyed target kills the tween.
        internal object target;
        internal float duration;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        // -1 loops for ever.
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        // Time run so far, all loops together.
        internal float elapsed;
        internal bool active = true;
        internal bool isComplete;
        // A tween put into a sequence is run by it, not by DOTween's update.
        internal Sequence sequenceParent;
        bool started;

        internal Tween(float duration)
        {
            this.duration = duration < 0f ? 0f : duration;
            DOTween.Add(this);
        }

        // Reads what the tween starts from, at its first update.
        internal abstract void Startup();

        // Puts the target where the tween is at this time of one loop (0..duration).
        internal abstract void Apply(float time);

        internal float Evaluate(float time)
        {
            float fraction = duration > 0f ? time / duration : 1f;
            return easeCurve != null ? easeCurve.Evaluate(fraction) : EaseManager.Evaluate(ease, fraction);
        }

        internal float fullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        // Moves the tween to the given time since its start: applies it, calls onUpdate, and onComplete at its end.
        internal void Goto(float time)
        {
            if (!active || isComplete) return;
            if (!started)
            {
                started = true;
                Startup();
            }
            elapsed = time;
            bool done = time >= fullDuration;
            int loop = 0;
            float position = 0f;
            if (done)
            {
                loop = loops - 1;
                position = duration;
            }
            else if (duration > 0f)
            {
                loop = (int)(time / duration);
                position = time - loop * duration;
            }
            Apply(loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - position : position);
            onUpdate?.Invoke();
            if (!done) return;
            isComplete = true;
            onComplete?.Invoke();
        }

        // One frame of a tween DOTween runs itself; once complete it is killed.
        internal void Tick(float deltaTime)
        {
            if (target is Object o && !o)
            {
                Kill(false);
                return;
            }
            Goto(elapsed + deltaTime);
            if (isComplete) Kill(false);
        }

        internal void Kill(bool complete)
        {
            if (!active) return;
            if (complete && !isComplete && loops >= 0) Goto(fullDuration);
            active = false;
            DOTween.Remove(this);
            onKill?.Invoke();
        }
    }
}
