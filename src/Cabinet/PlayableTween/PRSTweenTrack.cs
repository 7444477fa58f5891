using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace PlayableTween {
    /// <summary>
    /// A track of position/rotation/scale tween clips on a bound transform. The flags say which
    /// channels the mixer drives and in which space; a track that follows a master track (another
    /// track on the same binding) takes those flags from the master.
    /// </summary>
    public abstract class PRSTweenTrack<TBehaviour, TBinding, TMixerData> : TrackAsset
        where TBehaviour : PRSTweenBehaviour, new()
        where TBinding : Transform
        where TMixerData : struct, ITweenMixerData {
        public bool trackPosition = true;
        public bool localPosition = true;
        public bool trackRotation = true;
        public bool localRotation = true;
        public bool trackScale    = true;

        [SerializeField] private TrackAsset m_MasterTrack;

        protected TransformTweenMixerBehaviourBase<TBehaviour, TBinding> mixerBehaviour;

        /// <summary>
        /// Writes each clip's length in local time on its template, so the clip behaviours can
        /// turn local time into 0–1. Subclasses create the mixer itself.
        /// </summary>
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) {
            foreach (var clip in GetClips()) {
                if (clip.asset is TweenClipBase<TBehaviour> tweenClip)
                    tweenClip.template.clipDuration = clip.duration * clip.timeScale;
            }

            return Playable.Null;
        }

        protected virtual void OnCreatedMixerBehaviour(TransformTweenMixerBehaviourBase<TBehaviour, TBinding> mixer) {
            mixer.track       = this;
            mixer.masterTrack = m_MasterTrack != null ? m_MasterTrack : this;
        }
    }
}
