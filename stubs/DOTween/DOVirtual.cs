// Stand-in for DOTween's DG.Tweening.DOVirtual: tweens of a value that no object holds, handed to a callback each step.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float value = from;
            return new TweenerCore<float, float, FloatOptions>(() => value, x =>
            {
                value = x;
                onVirtualUpdate(x);
            }, to, duration, Mathf.LerpUnclamped);
        }
    }
}
