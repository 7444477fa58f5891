/*
 * Plays a CustomAudioClip on a pooled object and applies fades and crossfades to it, using the
 * object's AudioSource components. Only the source at audioSourceIndex is active. CrossFadeTo
 * starts the new clip on the other source, flips the index and fades the old source out, so the
 * two sources swap roles on each crossfade. UpdateVolume computes the active source's volume from
 * three factors: the clip's volume, the caller's multiplier and the running fade. Update polls the
 * active source each frame to count loops and report the end of playback. OnSpawn and OnDespawn
 * reset that state between pool uses.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

namespace QuavoVia.Pool
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioPoolObject : PoolObjectBehaviour
    {
        /// <summary>
        /// Filled in Awake with every AudioSource on the object. OnSpawn and CrossFadeTo index 0
        /// and 1 directly, so at least two are expected.
        /// </summary>
        private AudioSource[] audioSources;
        /// <summary>
        /// Resolves to whichever source is active. After CrossFadeTo flips audioSourceIndex it
        /// points at the incoming source, so UpdateVolume during a crossfade drives the fade-in.
        /// </summary>
        private AudioSource AudioSource
        {
            get
            {
                return audioSources[audioSourceIndex];
            }
        }
        public float AudioSourceVolume
        {
            get
            {
                return AudioSource.volume;
            }
        }

        private int audioSourceIndex;

        /// <summary>
        /// Caller-set gain, and the setter reapplies it immediately. OnSpawn resets the field to 1
        /// without the setter and then calls UpdateVolume itself.
        /// </summary>
        private float volumeMultiplier = 1f;
        public float VolumeMultiplier
        {
            get
            {
                return volumeMultiplier;
            }
            set
            {
                volumeMultiplier = value;
                UpdateVolume();
            }
        }

        public float Time
        {
            get
            {
                return AudioSource.time;
            }
            set
            {
                AudioSource.time = value;
            }
        }

        public AudioMixerGroup OutputAudioMixerGroup
        {
            get
            {
                return AudioSource.outputAudioMixerGroup;
            }
            set
            {
                AudioSource.outputAudioMixerGroup = value;
            }
        }

        /// <summary>
        /// Playback time seen in the previous Update. A drop below it marks a wrap of a looping
        /// clip.
        /// </summary>
        private float lastPlaybackTime;
        public int Loops { get; private set; }

        public event Action<AudioPoolObject> OnLoop;
        public event Action<AudioPoolObject> OnEnded;

        public event Action<AudioPoolObject> OnCrossFadeStart;
        public event Action<AudioPoolObject> OnCrossFadeEnd;

        public event Action<AudioPoolObject> OnSetCustomAudio;

        private Coroutine crossfadeRoutine;
        private RoutineCancelToken crossFadeCancellationToken;

        private Coroutine fadeToRoutine;
        private RoutineCancelToken fadeToCancellationToken;

        /// <summary>
        /// clipVolume comes from the clip, while fadeVolume is driven between 0 and 1 by FadeTo and
        /// CrossFadeTo.
        /// </summary>
        private float clipVolume;
        private float fadeVolume = 1f;

        /// <summary>
        /// Set by SetCustomAudioAndPlay and cleared on despawn or when Update sees a non-looping
        /// clip finish. Update does nothing while it is false.
        /// </summary>
        private bool isPlaying;
        public bool IsPlaying
        {
            get
            {
                return isPlaying;
            }
        }

        /// <summary>
        /// Cancels a running crossfade first, so its routine can no longer write fadeVolume over
        /// the new clip. The raw volume set below is overwritten by UpdateVolume once the
        /// multiplier and fade are applied.
        /// </summary>
        public void SetCustomAudioAndPlay(CustomAudioClip customAudioClip, float startTime = 0f)
        {
            crossFadeCancellationToken?.Stop();

            AudioSource audioSource = AudioSource;
            audioSource.clip = customAudioClip.audioClip;
            audioSource.volume = clipVolume = customAudioClip.Volume;
            audioSource.pitch = customAudioClip.Pitch;
            audioSource.panStereo = customAudioClip.Pan;
            audioSource.loop = customAudioClip.Loop;
            audioSource.spatialBlend = customAudioClip.Audio2D ? 0f : 1f;
            // Keeps the seek inside the clip; for example, a start of 12 on a 10-second clip
            // becomes 10.
            audioSource.time = Mathf.Clamp(startTime, 0f, customAudioClip.audioClip.length);
            audioSource.PlayDelayed(customAudioClip.Delay);

            UpdateVolume();

            name = customAudioClip.name;
            isPlaying = true;
            // Loop counting restarts from the new clip's beginning.
            Loops = 0;
            lastPlaybackTime = 0f;

            OnSetCustomAudio?.Invoke(this);
        }

        public void SetMixeGroup(AudioMixerGroup group)
        {
            AudioSource.outputAudioMixerGroup = group;
        }

        private void UpdateVolume()
        {
            // Example: clip volume 0.8, multiplier 0.5 and fade 1 give 0.4. A fade of 0 silences
            // the source whatever the other factors are.
            AudioSource.volume = clipVolume * volumeMultiplier * fadeVolume;
        }

        /// <summary>
        /// Sources must not start on their own. The second one stays disabled until a crossfade
        /// needs it.
        /// </summary>
        protected virtual void Awake()
        {
            audioSources = GetComponents<AudioSource>();

            for (int i = 0; i < audioSources.Length; i++)
            {
                audioSources[i].playOnAwake = false;
                if (i == 1)
                {
                    audioSources[i].enabled = false;
                }
            }
        }

        /// <summary>
        /// Returns the object to its single-source state: effects stopped, source 0 active, gain
        /// and fade at 1. Subscribers of OnLoop, OnEnded and OnSetCustomAudio are dropped so a
        /// previous user's handlers are not called.
        /// </summary>
        public override void OnSpawn()
        {
            StopEffects();

            audioSourceIndex = 0;

            audioSources[0].enabled = true;
            audioSources[1].enabled = false;

            volumeMultiplier = 1f;

            fadeVolume = 1f;

            UpdateVolume();

            OnLoop = null;
            OnEnded = null;

            OnSetCustomAudio = null;

            base.OnSpawn();
        }

        public override void OnDespawn()
        {
            // Cleared first so Update stops polling while the sources are stopped and their clips
            // removed.
            isPlaying = false;
            StopEffects();
            for (int i = 0; i < audioSources.Length; i++)
            {
                audioSources[i].Stop();
                audioSources[i].clip = null;
            }
            base.OnDespawn();
        }

        /// <summary>
        /// Starts the new clip on the idle source at volume 0 and switches audioSourceIndex to it.
        /// CrossFadeRoutine then raises it through fadeVolume while lowering the old source from
        /// its current volume to 0 over duration seconds. The completion callback handed to the
        /// token jumps to the end state: old source stopped and disabled, new source at the old
        /// source's volume, fade at 1.
        /// </summary>
        public RoutineCancelToken CrossFadeTo(CustomAudioClip clip, float duration = 1f, bool fromAudioStart = false)
        {
            crossFadeCancellationToken?.Stop();

            AudioSource playingAudioSource;
            AudioSource auxAudioSource;

            IEnumerator CrossFadeRoutine()
            {
                OnCrossFadeStart?.Invoke(this);

                float playingVolume = playingAudioSource.volume;

                yield return CoroutineUtility.FloatRoutine(0f, 1f, duration, QuavoVia.Easing.EaseStyle.Linear, (result =>
                {
                    playingAudioSource.volume = Mathf.Lerp(playingVolume, 0f, result.value);

                    fadeVolume = result.value;
                    UpdateVolume();
                }));

                playingAudioSource.Stop();
                playingAudioSource.enabled = false;

                name = clip.name;

                crossfadeRoutine = null;

                OnCrossFadeEnd?.Invoke(this);
            }

            // Stored before the swap so UpdateVolume on the new active source uses the incoming
            // clip's volume.
            clipVolume = clip.Volume;

            if (audioSourceIndex == 0)
            {
                playingAudioSource = audioSources[0];
                auxAudioSource = audioSources[1];
                audioSourceIndex = 1;
            }
            else
            {
                playingAudioSource = audioSources[1];
                auxAudioSource = audioSources[0];
                audioSourceIndex = 0;
            }

            // Captured so the completion callback can set the new source straight to the level the
            // old one had.
            float targetVolume = playingAudioSource.volume;

            auxAudioSource.clip = clip.audioClip;
            auxAudioSource.volume = 0f;
            auxAudioSource.outputAudioMixerGroup = playingAudioSource.outputAudioMixerGroup;
            auxAudioSource.pitch = clip.Pitch;
            auxAudioSource.spatialBlend = clip.Audio2D ? 0 : 1;
            auxAudioSource.enabled = true;
            auxAudioSource.loop = clip.Loop;
            auxAudioSource.panStereo = clip.Pan;

            if (fromAudioStart)
            {
                auxAudioSource.timeSamples = 0;
            }
            else
            {
                // Carries the playback position over by wrapping it into the new clip's length;
                // for example, 150000 samples into the old clip with a 100000-sample new clip
                // starts at 50000.
                int wrappedTimeSamples = (int)Mathf.Repeat(playingAudioSource.timeSamples, auxAudioSource.clip.samples);
                auxAudioSource.timeSamples = Mathf.Clamp(wrappedTimeSamples, 0, auxAudioSource.clip.samples);
            }
            auxAudioSource.Play();

            // Keeps a single crossfade routine running at a time.
            if (crossfadeRoutine != null)
            {
                StopCoroutine(crossfadeRoutine);
            }
            crossfadeRoutine = StartCoroutine(CrossFadeRoutine());

            return crossFadeCancellationToken = new RoutineCancelToken(this, crossfadeRoutine, () =>
            {
                playingAudioSource.Stop();
                playingAudioSource.enabled = false;
                auxAudioSource.volume = targetVolume;
                fadeVolume = 1f;
                crossFadeCancellationToken = null;
                name = clip.name;
                crossfadeRoutine = null;
                OnCrossFadeEnd?.Invoke(this);
            });
        }

        private void OnDisable()
        {
            StopEffects();
        }

        /// <summary>
        /// After stopping any previous fade, moves fadeVolume from its current value, or from 0
        /// when startFromZero is set, to 'to' over duration seconds. On an inactive object it
        /// returns null without starting anything, since coroutines can't start there.
        /// </summary>
        public RoutineCancelToken FadeTo(float to = 0f, float duration = 1f, bool startFromZero = false)
        {
            fadeToCancellationToken?.Stop();

            if (!gameObject.activeSelf)
            {
                return null;
            }

            IEnumerator FadeToRoutine()
            {
                float currentFadeVolume = fadeVolume;
                yield return CoroutineUtility.FloatRoutine(0f, 1f, duration, QuavoVia.Easing.EaseStyle.Linear, (result =>
                {
                    fadeVolume = Mathf.Lerp(currentFadeVolume, to, result.value);
                    UpdateVolume();
                }));
                fadeToRoutine = null;
            }

            // Set before StartCoroutine because the routine reads fadeVolume as its start value
            // when it first runs, which happens inside StartCoroutine.
            if (startFromZero)
            {
                fadeVolume = 0f;
            }

            if (fadeToRoutine != null)
            {
                StopCoroutine(fadeToRoutine);
            }

            fadeToRoutine = StartCoroutine(FadeToRoutine());

            return fadeToCancellationToken = new RoutineCancelToken(this, fadeToRoutine, () =>
            {
                fadeVolume = to;
                UpdateVolume();
                fadeToRoutine = null;
                fadeToCancellationToken = null;
            });
        }

        /// <summary>
        /// Called on spawn, despawn and disable so no fade routine keeps changing volume across
        /// pool reuse.
        /// </summary>
        public void StopEffects()
        {
            crossFadeCancellationToken?.Stop();
            fadeToCancellationToken?.Stop();
        }

        protected static readonly com.telbeno.common.log.ILog logger = com.telbeno.common.log.LoggerFactory.getLogger(typeof(AudioPoolObject));

        private void Update()
        {
            if (IsPlaying)
            {
                AudioSource audioSource = AudioSource;
                // A missing source or clip counts as the end: OnEnded fires, and the object
                // despawns if it is still spawned.
                if (audioSource == null || audioSource.clip == null)
                {
                    OnEnded?.Invoke(this);
                    if (isSpawned)
                    {
                        OnDespawn();
                    }
                    return;
                }

                if (audioSource.loop)
                {
                    // A looping clip counts a loop whenever time goes backwards; for example, 4.9
                    // s on one frame and 0.1 s on the next adds one.
                    float currentPlaybackTime = audioSource.time;
                    if (lastPlaybackTime > currentPlaybackTime)
                    {
                        Loops++;
                        OnLoop?.Invoke(this);
                    }

                    lastPlaybackTime = currentPlaybackTime;
                }
                else
                {
                    // A non-looping clip ends once its sample position reaches the clip length or
                    // the source stops playing.
                    if (audioSource.timeSamples >= audioSource.clip.samples || !audioSource.isPlaying)
                    {
                        isPlaying = false;

                        OnEnded?.Invoke(this);
                    }
                }
            }
        }

        public AudioSource GetAudioSource()
        {
            return AudioSource;
        }
    }
}
