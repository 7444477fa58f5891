// Stand-in for Unity's UnityEngine.Timeline.TimelineAsset: a timeline of tracks; played by a director, each track's mixer runs with the object
// bound to the track.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelineAsset : PlayableAsset
    {
        // Runs the tracks' mixers at the timeline's time.
        class TimelinePlayable : PlayableBehaviour
        {
            internal readonly List<(TrackAsset track, Playable mixer)> tracks = new List<(TrackAsset, Playable)>();

            public override void PrepareFrame(Playable playable, FrameData info)
            {
                double time = playable.GetTime();
                foreach ((TrackAsset track, Playable mixer) in tracks) track.SetClipTimes(mixer, time);
            }
        }

        [SerializeField] List<TrackAsset> m_Tracks = new List<TrackAsset>();

        public IEnumerable<TrackAsset> GetRootTracks()
        {
            return m_Tracks;
        }

        // The end of the last clip.
        public override double duration => m_Tracks.Select(t => t.duration).DefaultIfEmpty(0d).Max();

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var root = ScriptPlayable<TimelinePlayable>.Create(graph, m_Tracks.Count);
            PlayableDirector director = owner == null ? null : owner.GetComponent<PlayableDirector>();
            for (int i = 0; i < m_Tracks.Count; i++)
            {
                Playable mixer = m_Tracks[i].CreateMixerWithClips(graph, owner);
                if (mixer.GetHandle() == null) continue;
                mixer.GetHandle().playerData = director?.GetGenericBinding(m_Tracks[i]);
                root.ConnectInput(i, mixer, 0, 1f);
                root.GetBehaviour().tracks.Add((m_Tracks[i], mixer));
            }
            return root;
        }
    }
}
