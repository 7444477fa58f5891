// Stand-in for Unity's UnityEngine.Timeline.ActivationTrack: a track that keeps its bound object active while one of its clips plays.
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class ActivationTrack : TrackAsset
    {
        // What the bound object is left as when the timeline stops.
        public enum PostPlaybackState
        {
            Active,
            Inactive,
            Revert,
            LeaveAsIs
        }

        public PostPlaybackState postPlaybackState { get; set; } = PostPlaybackState.LeaveAsIs;

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            ScriptPlayable<ActivationMixerPlayable> mixer = ActivationMixerPlayable.Create(graph, inputCount);
            mixer.GetBehaviour().postPlaybackState = postPlaybackState;
            return mixer;
        }
    }
}
