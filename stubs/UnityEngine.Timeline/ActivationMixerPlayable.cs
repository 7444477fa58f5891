// Stand-in for Unity's UnityEngine.Timeline.ActivationMixerPlayable: sets the bound object active while any clip weighs more than 0, and
// leaves it as postPlaybackState says when the graph stops.
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class ActivationMixerPlayable : PlayableBehaviour
    {
        GameObject bound;
        bool activeAtStart;

        public ActivationTrack.PostPlaybackState postPlaybackState { get; set; }

        public static ScriptPlayable<ActivationMixerPlayable> Create(PlayableGraph graph, int inputCount)
        {
            return ScriptPlayable<ActivationMixerPlayable>.Create(graph, inputCount);
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            GameObject target = playerData as GameObject ?? (playerData as Component)?.gameObject;
            if (target == null) return;
            if (bound == null)
            {
                bound = target;
                activeAtStart = target.activeSelf;
            }
            bool active = false;
            for (int i = 0; i < playable.GetInputCount(); i++)
                active |= playable.GetInputWeight(i) > 0f;
            target.SetActive(active);
        }

        public override void OnGraphStop(Playable playable)
        {
            if (bound == null) return;
            switch (postPlaybackState)
            {
                case ActivationTrack.PostPlaybackState.Active:
                    bound.SetActive(true);
                    break;
                case ActivationTrack.PostPlaybackState.Inactive:
                    bound.SetActive(false);
                    break;
                case ActivationTrack.PostPlaybackState.Revert:
                    bound.SetActive(activeAtStart);
                    break;
            }
        }
    }
}
