// Stand-in for Unity's UnityEngine.Timeline.TimelineClip: a clip of a track: its asset, where it starts, how long it plays and at what speed.
namespace UnityEngine.Timeline
{
    public class TimelineClip
    {
        public Object asset { get; set; }

        public string displayName { get; set; }

        public double start { get; set; }

        public double duration { get; set; }

        public double clipIn { get; set; }

        public double timeScale { get; set; } = 1d;

        public double end => start + duration;
    }
}
