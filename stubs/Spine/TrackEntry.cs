// Stand-in for Spine's Spine.TrackEntry: one animation played on a track of an AnimationState, with its timing and its Start/End/Complete events.
namespace Spine
{
    public delegate void TrackEntryDelegate(TrackEntry trackEntry);

    public class TrackEntry
    {
        internal TrackEntry next;
        // Track time at the last update; -1 before the first, so an animation of no length completes on its first update.
        internal float trackLast = -1f;

        public Animation Animation { get; internal set; }

        public int TrackIndex { get; internal set; }

        public bool Loop { get; set; }

        // While current: seconds before its track time starts to run. While queued: the previous entry's track time at which this one starts.
        public float Delay { get; set; }

        public float TrackTime { get; set; }

        // Track time at which the entry ends and its track is cleared, if nothing is queued after it.
        public float TrackEnd { get; set; } = float.MaxValue;

        public float AnimationStart { get; set; }

        public float AnimationEnd { get; set; }

        public float TimeScale { get; set; } = 1f;

        public float MixDuration { get; set; }

        public TrackEntry Next => next;

        // True once the animation has played to its end once (a looping one: after its first loop).
        public bool IsComplete => TrackTime >= AnimationEnd - AnimationStart;

        public event TrackEntryDelegate Start;

        public event TrackEntryDelegate End;

        public event TrackEntryDelegate Complete;

        internal void OnStart() => Start?.Invoke(this);

        internal void OnEnd() => End?.Invoke(this);

        internal void OnComplete() => Complete?.Invoke(this);

        public override string ToString()
        {
            return Animation == null ? "<none>" : Animation.Name;
        }
    }
}
