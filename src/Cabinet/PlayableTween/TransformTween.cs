/*
 * Timeline tracks, clips, behaviours and mixers that tween a bound Transform or RectTransform. The
 * engine asks each track for a mixer, and asks each clip for a playable built from that clip's
 * serialized template behaviour. Each track's CreateTrackMixer runs the base setup, then creates
 * its own mixer playable. It keeps the mixer's behaviour in mixerBehaviour and only then hands it
 * to OnCreatedMixerBehaviour. The RectTransform mixer captures, restores and writes local position
 * through anchoredPosition3D. Which channels it touches is decided by the master track's settings.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Object = System.Object;

namespace PlayableTween {
    [TrackColor(0.55f, 1f, 0.5f)]
    [TrackClipType(typeof(TransformTweenClip))]
    [TrackBindingType(typeof(Transform))]
    public class TransformTweenTrack : 
        PRSTweenTrack<TransformTweenBehaviour, Transform, TransformTweenMixerData> {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) {
            // The base call is kept for its side effects. The playable it returns is discarded,
            // and only the mixer created below is returned to the graph.
            base.CreateTrackMixer(graph, go, inputCount);
            
            // inputCount is the number of clip inputs the engine gives this track, so the mixer
            // gets one input port per clip.
            var playable = ScriptPlayable<TransformTweenMixerBehaviour>.Create (graph, inputCount);
            // mixerBehaviour must be assigned before OnCreatedMixerBehaviour runs, so the callback
            // and later code see the live mixer instance.
            mixerBehaviour = playable.GetBehaviour ();
            OnCreatedMixerBehaviour(mixerBehaviour);            
            return playable;
        }
    }

    [TrackColor(0.55f, 1f, 0.65f)]
    [TrackClipType(typeof(RectTransformTweenClip))]
    [TrackBindingType(typeof(RectTransform))]
    public class RectTransformTweenTrack : 
        PRSTweenTrack<RectTransformTweenBehaviour, RectTransform, TransformTweenMixerData> {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) {
            // Same order as the Transform track: base setup first, then a mixer of the
            // RectTransform behaviour type.
            base.CreateTrackMixer(graph, go, inputCount);
            
            var playable = ScriptPlayable<RectTransformTweenMixerBehaviour>.Create (graph, inputCount);
            mixerBehaviour = playable.GetBehaviour ();
            OnCreatedMixerBehaviour(mixerBehaviour);            
            return playable;
        }
    }
    
    [Serializable]
    public class TransformTweenClip : TweenClipBase<TransformTweenBehaviour> {
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            // ScriptPlayable.Create with a template makes a fresh behaviour copied from the
            // serialized template, so edits to one clip's values do not leak into other playing
            // instances.
            var playable = ScriptPlayable<TransformTweenBehaviour>.Create(graph, template);
            playable.GetBehaviour();
            return playable;
        }
    }
    
    [Serializable]
    public class RectTransformTweenClip : TweenClipBase<RectTransformTweenBehaviour> {
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<RectTransformTweenBehaviour>.Create(graph, template);
            playable.GetBehaviour();
            return playable;
        }
    }
    
    [Serializable]
    public class TransformTweenBehaviour : PRSTweenBehaviour {
        public override void OnPlayableCreate(Playable playable) {
            // The flag is written before base.OnPlayableCreate so the base setup already sees
            // plain-Transform mode.
            m_TransformPositionTweenParameter.rectTransform = false;
            
            base.OnPlayableCreate(playable);
        }
    }
    
    /// <summary>
    /// Subclasses the Transform behaviour so a RectTransform clip reuses the same tween parameters.
    /// </summary>
    [Serializable]
    public class RectTransformTweenBehaviour : TransformTweenBehaviour {
        public override void OnPlayableCreate(Playable playable) {
            m_TransformPositionTweenParameter.rectTransform = true;
            
            base.OnPlayableCreate(playable);
        }
    }

    public class TransformTweenMixerBehaviour : TransformTweenMixerBehaviourBase<TransformTweenBehaviour, Transform> {
        /// <summary>
        /// The `as` cast yields null when the engine's track is not a TransformTweenTrack.
        /// </summary>
        protected override PRSTweenTrack<TransformTweenBehaviour, Transform, TransformTweenMixerData> m_Track =>
            track as TransformTweenTrack;

        protected override PRSTweenTrack<TransformTweenBehaviour, Transform, TransformTweenMixerData>
            m_MasterTrack => masterTrack as TransformTweenTrack;
    }
    
    
    public class RectTransformTweenMixerBehaviour : TransformTweenMixerBehaviourBase<RectTransformTweenBehaviour, RectTransform> {
        protected override PRSTweenTrack<RectTransformTweenBehaviour, RectTransform, TransformTweenMixerData> m_Track =>
            track as RectTransformTweenTrack;

        protected override PRSTweenTrack<RectTransformTweenBehaviour, RectTransform, TransformTweenMixerData> m_MasterTrack =>
            masterTrack as RectTransformTweenTrack;
        
        /// <summary>
        /// Snapshots the binding's anchoredPosition3D, local euler angles and local scale, plus
        /// world position and rotation. These snapshots are what ResetToDefaultValues writes back
        /// later.
        /// </summary>
        protected override void GetDefaultValues(Playable playable, FrameData info,
            object playerData) {
            m_DefaultLocalPosition = trackBinding.anchoredPosition3D;
            m_DefaultLocalRotation = trackBinding.localEulerAngles;
            m_DefaultLocalScale    = trackBinding.localScale;

            m_DefaultPosition = trackBinding.position;
            m_DefaultRotation = trackBinding.eulerAngles;
        }
        
        /// <summary>
        /// Restores only the channels the master track tracks, choosing the local or world snapshot
        /// for each. For example, with trackPosition on and localPosition off, position returns to
        /// m_DefaultPosition. Scale is always restored as local scale.
        /// </summary>
        protected override void ResetToDefaultValues() {
            // Returns without doing anything when the track has no RectTransform bound.
            if (trackBinding == null) return;
            
            if (m_MasterTrack.trackPosition) {
                if (m_MasterTrack.localPosition)
                    trackBinding.anchoredPosition3D = m_DefaultLocalPosition;
                else
                    trackBinding.position = m_DefaultPosition;
            }

            if (m_MasterTrack.trackRotation) {
                if (m_MasterTrack.localRotation)
                    trackBinding.localEulerAngles = m_DefaultLocalRotation;
                else
                    trackBinding.eulerAngles = m_DefaultRotation;
            }

            if (m_MasterTrack.trackScale) {
                trackBinding.localScale = m_DefaultLocalScale;
            }
        }

        /// <summary>
        /// Follows the master track's localPosition flag. In local mode the value is
        /// anchor-relative, because it goes to anchoredPosition3D; otherwise it is a world
        /// position.
        /// </summary>
        protected override void SetPosition(Vector3 pos) {
            if (m_MasterTrack.localPosition)
                trackBinding.anchoredPosition3D = pos;
            else
                trackBinding.position = pos;
        }
    }
}
