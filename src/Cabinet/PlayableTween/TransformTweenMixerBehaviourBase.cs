/*
 * Each frame, ProcessFrame picks start values in the spaces the master track's flags name, then
 * folds every weighted input clip into them in input order. It hands the result to Apply, which
 * writes only the channels the master enables. All flags come from the master, so tracks on one
 * binding agree on space and channels. Defaults are captured when a new binding first appears and
 * are restored in OnGraphStop.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace PlayableTween {
    /// <summary>
    /// Blends the position/rotation/scale clips of a track onto the bound transform. The values
    /// the binding had when first met are the defaults: each frame starts from them, each playing
    /// clip joins in by its weight and mixer mode, and they come back when the graph stops.
    /// </summary>
    public abstract class TransformTweenMixerBehaviourBase<TBehaviour, TBinding> : PlayableBehaviour
        where TBehaviour : PRSTweenBehaviour, new()
        where TBinding : Transform {
        public TrackAsset track;
        public TrackAsset masterTrack;

        /// <summary>
        /// These typed views are supplied by the subclass. This class reads only the master's
        /// flags, and a null master turns both ProcessFrame and OnGraphStop into no-ops.
        /// </summary>
        protected abstract PRSTweenTrack<TBehaviour, TBinding, TransformTweenMixerData> m_Track { get; }
        protected abstract PRSTweenTrack<TBehaviour, TBinding, TransformTweenMixerData> m_MasterTrack { get; }

        protected TBinding trackBinding;

        /// <summary>
        /// Both local and world defaults are kept so the master's space flags can choose between
        /// them each frame. Scale has only a local default because it is only ever written locally.
        /// </summary>
        protected Vector3 m_DefaultLocalPosition;
        protected Vector3 m_DefaultLocalRotation;
        protected Vector3 m_DefaultLocalScale;
        protected Vector3 m_DefaultPosition;
        protected Vector3 m_DefaultRotation;

        public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
            var binding = playerData as TBinding;
            if (binding == null || m_MasterTrack == null) return;

            // Recapturing on a binding change makes a rebound track start from the new transform's
            // own values, not the previous one's.
            if (trackBinding != binding) {
                trackBinding = binding;
                GetDefaultValues(playable, info, playerData);
            }

            var position = m_MasterTrack.localPosition ? m_DefaultLocalPosition : m_DefaultPosition;
            var rotation = m_MasterTrack.localRotation ? m_DefaultLocalRotation : m_DefaultRotation;
            var scale    = m_DefaultLocalScale;
            var averages = new TransformTweenMixerData();

            for (int i = 0; i < playable.GetInputCount(); i++) {
                float weight = playable.GetInputWeight(i);
                if (weight <= 0f) continue;

                // The cast requires every input of this mixer to be a ScriptPlayable of
                // TBehaviour.
                var input     = (ScriptPlayable<TBehaviour>) playable.GetInput(i);
                var behaviour = input.GetBehaviour();
                float t       = behaviour.GetNormalizedTime(input);
                // The running position, rotation and scale go in as defaults. A clip with a
                // channel off therefore returns what earlier inputs produced, and later inputs
                // build on earlier ones.
                var data = new TransformTweenMixerData {
                    mixerMode = behaviour.mixerMode,
                    weight    = weight,
                    position  = behaviour.GetPosition(t, position),
                    rotation  = behaviour.GetRotation(t, rotation),
                    scale     = behaviour.GetScale(t, scale)
                };

                // Average clips bypass Mix and the channel flags. All three channels enter the
                // weighted sum, and a disabled channel contributes the running value it was
                // handed.
                if (data.mixerMode == ETweenMixerDataMode.Average) {
                    averages.position += data.position * weight;
                    averages.rotation += data.rotation * weight;
                    averages.scale    += data.scale * weight;
                    averages.weight   += weight;
                    continue;
                }

                if (behaviour.Position) position = Mix(position, data.position, data);
                if (behaviour.Rotation) rotation = Mix(rotation, data.rotation, data);
                if (behaviour.Scale) scale       = Mix(scale, data.scale, data);
            }

            // Average clips pull toward their weighted mean, as far as their summed weight (up to 1).
            if (averages.weight > 0f) {
                // Example: weights 0.3 and 0.5 at positions a and b give mean (0.3a + 0.5b) / 0.8
                // and pull 0.8. Weights summing to 1.2 clamp the pull to 1, so the result lands
                // exactly on the mean.
                float pull = Mathf.Clamp01(averages.weight);
                position = Vector3.Lerp(position, averages.position / averages.weight, pull);
                rotation = Vector3.Lerp(rotation, averages.rotation / averages.weight, pull);
                scale    = Vector3.Lerp(scale, averages.scale / averages.weight, pull);
            }

            Apply(position, rotation, scale);
        }

        public override void OnGraphStop(Playable playable) {
            if (m_MasterTrack != null) ResetToDefaultValues();
        }

        /// <summary>
        /// Add and Subtrac move by the weighted value, Multiply scales toward it, Override blends
        /// toward it by the weight.
        /// </summary>
        private static Vector3 Mix(Vector3 current, Vector3 value, TransformTweenMixerData data) {
            // Example with weight 0.5: Add of (2,0,0) onto (1,0,0) gives (2,0,0). Multiply by
            // (3,3,3) builds factor (2,2,2) and doubles current. Override toward (3,0,0) from
            // (1,0,0) gives (2,0,0). Any other mode falls to the default Lerp.
            switch (data.mixerMode) {
                case ETweenMixerDataMode.Add:
                    return current + value * data.weight;
                case ETweenMixerDataMode.Subtrac:
                    return current - value * data.weight;
                case ETweenMixerDataMode.Multiply:
                    var factor = Vector3.Lerp(Vector3.one, value, data.weight);
                    return new Vector3(current.x * factor.x, current.y * factor.y, current.z * factor.z);
                default:
                    return Vector3.Lerp(current, value, data.weight);
            }
        }

        protected virtual void GetDefaultValues(Playable playable, FrameData info, object playerData) {
            (m_DefaultLocalPosition, m_DefaultLocalRotation, m_DefaultLocalScale) =
                (trackBinding.localPosition, trackBinding.localEulerAngles, trackBinding.localScale);
            (m_DefaultPosition, m_DefaultRotation) = (trackBinding.position, trackBinding.eulerAngles);
        }

        /// <summary>
        /// Returns early when no frame has ever bound a transform, since no defaults were captured
        /// to restore.
        /// </summary>
        protected virtual void ResetToDefaultValues() {
            if (trackBinding == null) return;

            Apply(m_MasterTrack.localPosition ? m_DefaultLocalPosition : m_DefaultPosition,
                m_MasterTrack.localRotation ? m_DefaultLocalRotation : m_DefaultRotation,
                m_DefaultLocalScale);
        }

        /// <summary>
        /// Writes the channels the master track drives, each in its space. Scale is always local,
        /// because Unity's world scale (lossyScale) is read-only.
        /// </summary>
        private void Apply(Vector3 position, Vector3 rotation, Vector3 scale) {
            // A channel whose master flag is off is left untouched on the transform.
            if (m_MasterTrack.trackPosition) SetPosition(position);

            if (m_MasterTrack.trackRotation) {
                if (m_MasterTrack.localRotation)
                    trackBinding.localEulerAngles = rotation;
                else
                    trackBinding.eulerAngles = rotation;
            }

            if (m_MasterTrack.trackScale) trackBinding.localScale = scale;
        }

        /// <summary>
        /// Virtual so a subclass can change how position is written; the space follows the master's
        /// localPosition flag.
        /// </summary>
        protected virtual void SetPosition(Vector3 pos) {
            if (m_MasterTrack.localPosition)
                trackBinding.localPosition = pos;
            else
                trackBinding.position = pos;
        }
    }
}
