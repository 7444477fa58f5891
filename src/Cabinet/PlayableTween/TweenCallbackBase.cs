/*
 * Serializable callback entries for tweens. Each stores a normalized time, limited to 0–1 by the
 * inspector slider and exposed read-only as time. Initialize and Fire do nothing unless
 * overridden; the audio variant plays its clip when fired.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Object = System.Object;

namespace PlayableTween {
    [Serializable]
    public class TweenCallbackBase {
        [SerializeField, Range (0f, 1f)] protected float normalizedTime;
        public float                                     time => normalizedTime;

        public virtual void Initialize(Playable playable) { }

        public virtual void Fire() { }
    }

    [Serializable]
    public class TweenAudioCallback : TweenCallbackBase {
        [SerializeField] private CustomAudioClip audioClip;

        public override void Fire() {
            // The null-conditional call skips playback when no clip is assigned.
            audioClip?.Play();
        }
    }
}
