// Stand-in for DOTween's DG.Tweening.TweenExtensions: plays, kills and waits for a tween.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        class WaitForCompletionInstruction : YieldInstruction
        {
            readonly Tween tween;

            public WaitForCompletionInstruction(Tween tween)
            {
                this.tween = tween;
            }

            internal override bool IsWaiting()
            {
                return tween.active && !tween.isComplete;
            }
        }

        // Tweens play from their creation: there is no pause that Play would end.
        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }

        // Ends the tween; with complete it first jumps to its end and calls onComplete.
        public static void Kill(this Tween t, bool complete = false)
        {
            t.Kill(complete);
        }

        // A coroutine that yields this goes on once the tween is complete or killed.
        public static YieldInstruction WaitForCompletion(this Tween t)
        {
            return new WaitForCompletionInstruction(t);
        }
    }
}
