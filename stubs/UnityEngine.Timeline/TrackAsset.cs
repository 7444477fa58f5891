// Stand-in for Unity's UnityEngine.Timeline.TrackAsset: a track of a timeline: its clips, its child tracks, and the mixer that blends their playables.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] List<TimelineClip> m_Clips = new List<TimelineClip>();
        [SerializeField] List<TrackAsset> m_Children = new List<TrackAsset>();

        public IEnumerable<TimelineClip> GetClips()
        {
            return m_Clips;
        }

        // The tracks nested directly under this one (a group's tracks).
        public IEnumerable<TrackAsset> GetChildTracks()
        {
            return m_Children;
        }

        public override double duration => m_Clips.Select(c => c.end).DefaultIfEmpty(0d).Max();

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return Playable.Null;
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            return Playable.Create(graph, inputCount);
        }

        // The mixer with each clip's playable as an input.
        internal Playable CreateMixerWithClips(PlayableGraph graph, GameObject go)
        {
            Playable mixer = CreateTrackMixer(graph, go, m_Clips.Count);
            for (int i = 0; i < m_Clips.Count; i++)
                if (m_Clips[i].asset is PlayableAsset clipAsset)
                    mixer.ConnectInput(i, clipAsset.CreatePlayable(graph, go), 0);
            return mixer;
        }

        // At the timeline's time, the clips under it weigh 1 and run at their local time; the others weigh 0.
        internal void SetClipTimes(Playable mixer, double time)
        {
            for (int i = 0; i < m_Clips.Count && i < mixer.GetInputCount(); i++)
            {
                TimelineClip clip = m_Clips[i];
                bool on = time >= clip.start && time < clip.end;
                mixer.SetInputWeight(i, on ? 1f : 0f);
                if (on && mixer.GetHandle().inputs[i] != null) mixer.GetInput(i).SetTime(clip.clipIn + (time - clip.start) * clip.timeScale);
            }
        }

        protected virtual void OnCreateClip(TimelineClip clip)
        {
        }

        public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
        }
    }
}
