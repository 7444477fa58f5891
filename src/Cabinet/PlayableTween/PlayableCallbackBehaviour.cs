using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace PlayableTween {
    /// <summary>
    /// The behaviour of a tween clip: knows the clip's length, so its local time reads as a 0–1
    /// fraction, and fires its callbacks as that fraction passes their times.
    /// </summary>
    [Serializable]
    public abstract class PlayableCallbackBehaviour : PlayableBehaviour {
        /// <summary>
        /// The clip's length in local time (duration times time scale), written on the template by
        /// the track when it builds its mixer.
        /// </summary>
        public double clipDuration;

        [SerializeField] protected List<TweenCallbackBase> callbacks = new List<TweenCallbackBase>();

        private bool   started;
        private double previousTime;

        public override void OnPlayableCreate(Playable playable) {
            foreach (var callback in callbacks) callback?.Initialize(playable);
        }

        /// <summary>
        /// Local time over clipDuration, clamped to 0–1; 0 while the duration is unknown.
        /// </summary>
        public float GetNormalizedTime(Playable playable) {
            if (clipDuration <= 0) return 0f;
            return Mathf.Clamp01((float) (playable.GetTime() / clipDuration));
        }

        /// <summary>
        /// The clip's time moves only while the clip plays. Each callback fires once when the
        /// time passes it; a jump back (a loop or a rewind) arms them again from the start.
        /// </summary>
        public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
            double time = playable.GetTime();
            if (started && time == previousTime) return;

            float from = started && time > previousTime ? ToNormalized(previousTime) : -1f;
            float to   = ToNormalized(time);
            started      = true;
            previousTime = time;

            foreach (var callback in callbacks) {
                if (callback != null && callback.time > from && callback.time <= to) callback.Fire();
            }
        }

        private float ToNormalized(double time) {
            return clipDuration > 0 ? Mathf.Clamp01((float) (time / clipDuration)) : 0f;
        }
    }
}
