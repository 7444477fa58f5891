// Stand-in for Unity's UnityEngine.AudioSource: plays its clip on the player's clock (nothing is heard): time runs on and the source stops at
// the clip's end unless it loops.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        float playTime;
        float delay;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public float spatialBlend { get; set; }

        public float panStereo { get; set; }

        public int priority { get; set; } = 128;

        public bool ignoreListenerVolume { get; set; }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying { get; private set; }

        public float time
        {
            get { return playTime; }
            set { playTime = clip == null ? 0f : Mathf.Clamp(value, 0f, clip.length); }
        }

        public int timeSamples
        {
            get { return clip == null ? 0 : (int)(playTime * clip.frequency); }
            set { time = clip == null || clip.frequency == 0 ? 0f : (float)value / clip.frequency; }
        }

        internal override void OnAwake()
        {
            if (playOnAwake) Play();
        }

        internal override void OnDestroying()
        {
            FrameTicker.Set(OnFrame, false);
            base.OnDestroying();
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            this.delay = delay;
            isPlaying = true;
            FrameTicker.Set(OnFrame, true);
        }

        // A one-shot plays over the clip and is not heard either: nothing to keep.
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }

        public void Stop()
        {
            isPlaying = false;
            playTime = 0f;
            FrameTicker.Set(OnFrame, false);
        }


        // Sound runs on the unscaled clock, at the pitch's speed.
        void OnFrame()
        {
            if (!isPlaying || !isActiveAndEnabled || clip == null) return;
            float step = Time.unscaledDeltaTime;
            if (delay > 0f)
            {
                delay -= step;
                if (delay > 0f) return;
                step = -delay;
                delay = 0f;
            }
            playTime += step * pitch;
            if (playTime < clip.length) return;
            if (loop && clip.length > 0f) playTime %= clip.length;
            else Stop();
        }
    }
}
