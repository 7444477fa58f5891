// Stand-in for Unity's UnityEngine.Video.VideoPlayer: plays its clip on the player's clock (shows nothing): time and frame run on, and at the
// clip's end loopPointReached is raised and the player loops or stops.
namespace UnityEngine.Video
{
    public partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        VideoClip videoClip;
        bool startedRaised;

        public VideoClip clip
        {
            get { return videoClip; }
            set
            {
                if (value == videoClip) return;
                videoClip = value;
                time = 0d;
                isPrepared = false;
            }
        }

        public bool isLooping { get; set; }

        public bool playOnAwake { get; set; } = true;

        public bool waitForFirstFrame { get; set; } = true;

        public bool skipOnDrop { get; set; } = true;

        public float playbackSpeed { get; set; } = 1f;

        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;

        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;

        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;

        public bool isPlaying { get; private set; }

        public bool isPrepared { get; private set; }

        public double time { get; set; }

        public long frame => videoClip == null ? -1 : (long)(time * videoClip.frameRate);

        public ulong frameCount => videoClip == null ? 0 : videoClip.frameCount;

        public event EventHandler prepareCompleted;

        public event EventHandler started;

        public event EventHandler loopPointReached;

        internal override void OnAwake()
        {
            if (playOnAwake) Play();
        }

        internal override void OnDestroying()
        {
            FrameTicker.Set(OnFrame, false);
            base.OnDestroying();
        }

        // Readies the clip; prepareCompleted is raised on the next frame.
        public void Prepare()
        {
            if (videoClip == null) return;
            FrameTicker.Set(OnFrame, true);
        }

        public void Play()
        {
            if (videoClip == null) return;
            isPlaying = true;
            startedRaised = false;
            FrameTicker.Set(OnFrame, true);
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            time = 0d;
            FrameTicker.Set(OnFrame, false);
        }


        void OnFrame()
        {
            if (!isActiveAndEnabled || videoClip == null) return;
            if (!isPrepared)
            {
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
            if (!isPlaying) return;
            if (!startedRaised)
            {
                startedRaised = true;
                started?.Invoke(this);
                return;
            }
            time += Time.deltaTime * playbackSpeed;
            if (time < videoClip.length) return;
            time = isLooping && videoClip.length > 0d ? time % videoClip.length : videoClip.length;
            if (!isLooping) isPlaying = false;
            loopPointReached?.Invoke(this);
            if (!isPlaying && !isLooping) FrameTicker.Set(OnFrame, false);
        }
    }
}
