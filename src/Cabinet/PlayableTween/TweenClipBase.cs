/*
 * Abstract clip asset holding a serialized template behaviour, created with new(), and advertising
 * blending, speed multiplier and extrapolation support.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Object = System.Object;

namespace PlayableTween {
    public abstract class TweenClipBase<T> : PlayableAsset, ITimelineClipAsset where T : PlayableCallbackBehaviour, new() {
        public virtual ClipCaps clipCaps => (ClipCaps.Blending | ClipCaps.SpeedMultiplier | ClipCaps.Extrapolation);

        public T template = new T();
    }
}
