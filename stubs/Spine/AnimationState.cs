// Stand-in for Spine's Spine.AnimationState: plays animations on tracks as time is given to Update, queues entries, and fires Start, Complete and End.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class AnimationState
    {
        static readonly Animation EmptyAnimation = new Animation("<empty>", 0f);

        readonly SkeletonData data;

        public AnimationState(SkeletonData data)
        {
            this.data = data;
        }

        // The current entry of each track, by index; a track without one holds null.
        public List<TrackEntry> Tracks { get; } = new List<TrackEntry>();

        public float TimeScale { get; set; } = 1f;

        public event TrackEntryDelegate Start;

        public event TrackEntryDelegate End;

        public event TrackEntryDelegate Complete;

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex >= 0 && trackIndex < Tracks.Count ? Tracks[trackIndex] : null;
        }

        // Runs every track's time on by delta seconds: fires Complete at each end of an animation and hands on to the entries queued.
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < Tracks.Count; i++)
            {
                TrackEntry current = Tracks[i];
                if (current == null) continue;
                float currentDelta = delta * current.TimeScale;
                if (current.Delay > 0f)
                {
                    current.Delay -= currentDelta;
                    if (current.Delay > 0f) continue;
                    currentDelta = -current.Delay;
                    current.Delay = 0f;
                }
                current.TrackTime += currentDelta;
                while (current != null)
                {
                    if (!Advance(current) || Tracks[i] != current) break;
                    TrackEntry next = current.next;
                    if (next != null && current.TrackTime >= next.Delay)
                    {
                        float overflow = current.TrackTime - next.Delay;
                        next.Delay = 0f;
                        next.TrackTime = current.TimeScale == 0f ? 0f : overflow / current.TimeScale * next.TimeScale;
                        current.next = null;
                        SetCurrent(i, next, current);
                        current = next;
                        continue;
                    }
                    if (next == null && current.TrackTime >= current.TrackEnd)
                    {
                        Tracks[i] = null;
                        EndEntry(current);
                    }
                    break;
                }
            }
        }

        // Fires Complete if the entry reached the end of its animation since the last update; false if a listener changed its track.
        bool Advance(TrackEntry entry)
        {
            float duration = entry.AnimationEnd - entry.AnimationStart;
            float last = entry.trackLast, time = entry.TrackTime;
            entry.trackLast = time;
            bool complete = entry.Loop
                ? duration <= 0f ? time > last : Math.Floor(time / duration) > Math.Floor(Math.Max(last, 0f) / duration)
                : time >= duration && last < duration;
            if (!complete) return true;
            entry.OnComplete();
            Complete?.Invoke(entry);
            return GetCurrent(entry.TrackIndex) == entry;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, Find(animationName), loop);
        }

        // Plays the animation at once on the track: the entry playing there ends and those queued are dropped.
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            TrackEntry current = ExpandToIndex(trackIndex);
            if (current != null) current.next = null;
            TrackEntry entry = NewEntry(trackIndex, animation, loop);
            SetCurrent(trackIndex, entry, current);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return AddAnimation(trackIndex, Find(animationName), loop, delay);
        }

        // Queues the animation after the last entry of the track. A delay of 0 or less counts from the end of that entry's animation
        // (of its loop now playing, if it loops); an empty track plays it at once.
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            TrackEntry last = ExpandToIndex(trackIndex);
            while (last != null && last.next != null) last = last.next;
            TrackEntry entry = NewEntry(trackIndex, animation, loop);
            if (last == null)
            {
                entry.Delay = Math.Max(delay, 0f);
                SetCurrent(trackIndex, entry, null);
                return entry;
            }
            last.next = entry;
            if (delay <= 0f)
            {
                float duration = last.AnimationEnd - last.AnimationStart;
                if (duration != 0f)
                    delay += last.Loop ? duration * (1 + (int)(last.TrackTime / duration)) : Math.Max(duration, last.TrackTime);
                else
                    delay = last.TrackTime;
            }
            entry.Delay = delay;
            return entry;
        }

        // An empty animation that ends, and clears its track, after mixDuration.
        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            TrackEntry entry = SetAnimation(trackIndex, EmptyAnimation, false);
            entry.MixDuration = mixDuration;
            entry.TrackEnd = mixDuration;
            return entry;
        }

        public TrackEntry AddEmptyAnimation(int trackIndex, float mixDuration, float delay)
        {
            if (delay <= 0f) delay -= mixDuration;
            TrackEntry entry = AddAnimation(trackIndex, EmptyAnimation, false, delay);
            entry.MixDuration = mixDuration;
            entry.TrackEnd = mixDuration;
            return entry;
        }

        public void SetEmptyAnimations(float mixDuration)
        {
            for (int i = 0; i < Tracks.Count; i++)
                if (Tracks[i] != null) SetEmptyAnimation(i, mixDuration);
        }

        // The entry playing on the track ends, those queued are dropped and the track is left empty.
        public void ClearTrack(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current == null) return;
            current.next = null;
            Tracks[trackIndex] = null;
            EndEntry(current);
        }

        public void ClearTracks()
        {
            for (int i = 0; i < Tracks.Count; i++) ClearTrack(i);
            Tracks.Clear();
        }

        Animation Find(string animationName)
        {
            Animation animation = data?.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return animation;
        }

        TrackEntry ExpandToIndex(int index)
        {
            while (Tracks.Count <= index) Tracks.Add(null);
            return Tracks[index];
        }

        static TrackEntry NewEntry(int trackIndex, Animation animation, bool loop)
        {
            return new TrackEntry { TrackIndex = trackIndex, Animation = animation, Loop = loop, AnimationEnd = animation.Duration };
        }

        void SetCurrent(int index, TrackEntry entry, TrackEntry replaced)
        {
            Tracks[index] = entry;
            if (replaced != null) EndEntry(replaced);
            entry.OnStart();
            Start?.Invoke(entry);
        }

        void EndEntry(TrackEntry entry)
        {
            entry.OnEnd();
            End?.Invoke(entry);
        }
    }
}
