// Stand-in for DOTween's DG.Tweening.ShortcutExtensions (the Transform shortcuts): tweens of a transform's position, scale and rotation.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        /// <summary>
        /// DOTween's DOMove, DOMoveY and DOLocalMove shortcuts also take an optional snapping flag;
        /// these stub signatures have none, so calls passing it do not compile.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.position, x => target.position = x, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.position, x => target.position = x, 1, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localPosition, x => target.localPosition = x, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localPosition, x => target.localPosition = x, 0, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localPosition, x => target.localPosition = x, 1, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveZ(this Transform target, float endValue, float duration)
        {
            return Axis(target, () => target.localPosition, x => target.localPosition = x, 2, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, x => target.localScale = x, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        // Fast turns each axis the short way to its end angle; FastBeyond360 turns the whole way from the start angles.
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 startAngles = Vector3.zero;
            return new TweenerCore<Quaternion, Vector3, QuaternionOptions>(() =>
            {
                startAngles = target.eulerAngles;
                return target.rotation;
            }, x => target.rotation = x, endValue, duration, (start, end, t) =>
            {
                Vector3 change = end - startAngles;
                if (mode == RotateMode.Fast)
                    change = new Vector3(ShortAngle(change.x), ShortAngle(change.y), ShortAngle(change.z));
                return Quaternion.Euler(startAngles + change * t);
            }) { target = target };
        }

        // The scale swings out along punch and back, vibrato times, each swing smaller, and ends where it began.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Punch(target, () => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity);
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Punch(target, () => target.localPosition, x => target.localPosition = x, punch, duration, vibrato, elasticity);
        }

        // The local position jumps about at random, vibrato times a second, up to strength away (less and less with fadeOut),
        // each jump turned at most randomness degrees from the opposite of the last; it ends where it began.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            Vector3 offset = Vector3.zero;
            int step = -1;
            return new TweenerCore<Vector3, Vector3, VectorOptions>(() => target.localPosition, x => target.localPosition = x, Vector3.zero, duration, (start, end, t) =>
            {
                if (t >= 1f) return start;
                int now = Mathf.FloorToInt(t * duration * vibrato);
                if (now != step)
                {
                    step = now;
                    float angle = (step == 0 ? Random.Range(0f, 360f) : (float)System.Math.Atan2(-offset.y, -offset.x) * Mathf.Rad2Deg + Random.Range(-randomness, randomness)) * Mathf.Deg2Rad;
                    float size = strength * (fadeOut ? 1f - t : 1f);
                    offset = new Vector3(Mathf.Cos(angle) * size, Mathf.Sin(angle) * size, 0f);
                    if (snapping) offset = new Vector3(Mathf.RoundToInt(offset.x), Mathf.RoundToInt(offset.y), 0f);
                }
                return start + offset;
            }) { target = target };
        }

        // numJumps arcs of jumpPower height carry the position to endValue.
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            var jump = new TweenerCore<Vector3, Vector3, VectorOptions>(() => target.position, x => target.position = x, endValue, duration, (start, end, t) =>
            {
                float arc = t * numJumps % 1f;
                if (t >= 1f) arc = 0f;
                return Vector3.LerpUnclamped(start, end, t) + Vector3.up * (jumpPower * 4f * arc * (1f - arc));
            }) { target = target };
            jump.ease = Ease.Linear;
            Sequence sequence = DOTween.Sequence().Append(jump);
            sequence.target = target;
            return sequence;
        }

        // Kills the live tweens of this target; with complete they first jump to their end.
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        static TweenerCore<Vector3, Vector3, VectorOptions> Vector(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, Vector3.LerpUnclamped) { target = target };
        }

        // A tween of one axis (0 x, 1 y, 2 z): the other two keep the values they have at each step.
        static TweenerCore<Vector3, Vector3, VectorOptions> Axis(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, int axis, float endValue, float duration)
        {
            return new TweenerCore<Vector3, Vector3, VectorOptions>(getter, x =>
            {
                Vector3 value = getter();
                setter(new Vector3(axis == 0 ? x.x : value.x, axis == 1 ? x.y : value.y, axis == 2 ? x.z : value.z));
            }, new Vector3(endValue, endValue, endValue), duration, Vector3.LerpUnclamped) { target = target };
        }

        static Tweener Punch(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            return new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, punch, duration, (start, end, t) =>
            {
                if (t >= 1f) return start;
                float swing = Mathf.Sin(t * Mathf.PI * (vibrato + 0.5f));
                if (swing < 0f) swing *= elasticity;
                return start + end * (swing * (1f - t));
            }) { target = target, ease = Ease.Linear };
        }

        static float ShortAngle(float angle)
        {
            angle %= 360f;
            if (angle > 180f) angle -= 360f;
            else if (angle < -180f) angle += 360f;
            return angle;
        }
    }
}
