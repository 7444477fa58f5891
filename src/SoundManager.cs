/*
 * Plays game audio through a singleton component: one-shot and pooled sound effects, a background
 * track carried by two AudioSources so one can fade out while the other fades in, and pooled
 * "timeline" clips that can be stopped after a set duration. Clips arrive as CustomAudioClip
 * assets, looked up by name in a collection and checked by ValidateCustomAudioClip before
 * playback. Awake must run first, since it creates the two track sources, routes them to the music
 * mixer group and loads the collection's data. The nested TrackSequencePlayer steps through a list
 * of clips from a coroutine hosted on this component. Delayed stops and fade-outs also run as
 * coroutines here and return a RoutineCancelToken whose cancel action stops the source at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuavoVia.Easing;
using QuavoVia.Pool;
using UnityEngine;
using _Core._Scripts.Utility;
using UnityEngine.Audio;

/// <summary>
/// Awake reads the SFXPoolManager from this same GameObject, and every pooled sound in this class
/// is spawned and despawned through it.
/// </summary>
[RequireComponent(typeof(SFXPoolManager))]
public class SoundManager : Singleton<SoundManager>
{
    /// <summary>
    /// Copied onto both track AudioSources in Awake; Unity treats lower numbers as higher priority,
    /// so the default of 128 sits mid-range.
    /// </summary>
    [SerializeField, Range(0, 255)] int trackPriority = 128;

    /// <summary>
    /// Source of named clips for the string overloads; Awake and OnDestroy forward play-mode enter
    /// and exit to it, and UpdateSettings reloads its data.
    /// </summary>
    [SerializeField] private CustomAudioClipCollection customAudioClipCollection;
    /// <summary>
    /// Provides the Music and Sfx mixer groups that sources are routed to, and backs the volume and
    /// mute properties below.
    /// </summary>
    [SerializeField] AudioMixerController audioMixerController;

    protected static readonly com.telbeno.common.log.ILog logger =
        com.telbeno.common.log.LoggerFactory.getLogger(typeof(SoundManager));

    /// <summary>
    /// Shared source for clips marked OneShot; these are played with PlayOneShot and never take a
    /// pooled object.
    /// </summary>
    [SerializeField] AudioSource onShotAudioSource;
    SFXPoolManager sfxPoolManager;

    public SFXPoolManager SfxPoolManager => sfxPoolManager;
    /// <summary>
    /// Filled with exactly two sources in Awake; the getters below index it with
    /// activeTrackSourceID and 1 minus that id, so they always refer to different entries.
    /// </summary>
    public AudioSource[] trackSources;
    public AudioSource TrackSource => trackSources[activeTrackSourceID];
    public AudioSource SupportTrackSource => trackSources[1 - activeTrackSourceID];

    /// <summary>
    /// Steps through an array of clips, either on the manager's shared track sources (Track type)
    /// or on one pooled object (timeline types). Navigation methods only queue a request, and the
    /// sequence coroutine applies it on its next frame.
    /// </summary>
    public class TrackSequencePlayer
    {
        private SoundManager soundManager;
        private CustomAudioClip[] tracks;
        private bool loopSequence;
        /// <summary>
        /// Target index kept for a pending ToIndex request until ProcessAction applies it.
        /// </summary>
        private int toIndex;

        bool crossfadeFromStart { get; set; } = true;

        enum ESequenceAction
        {
            None,
            Next,
            Previous,
            ToFirst,
            ToLast,
            ToIndex
        }

        /// <summary>
        /// Request queued by Next, Previous, ToFirst, ToLast or ToIndex; None means the sequence
        /// simply advances when the current clip finishes.
        /// </summary>
        ESequenceAction currentAction { get; set; }
        public ESequenceType type { get; private set; }
        public AudioPoolObject audioPoolObject { get; private set; }
        /// <summary>
        /// Null for timeline types until a pooled object has been spawned; the sequence coroutine
        /// exits when this is null.
        /// </summary>
        private AudioSource TrackSource => type == ESequenceType.Track ? soundManager.TrackSource : audioPoolObject?.GetAudioSource();

        int currentIndex { get; set; }
        float crossfadeDuration { get; set; }
        int lastIndex { get; set; }
        /// <summary>
        /// When set, consulted as a clip finishes; returning false holds the sequence until a
        /// navigation request arrives instead of advancing on its own.
        /// </summary>
        public Func<CustomAudioClip, bool> GoToNextTrackValidation;
        public event Action<CustomAudioClip> OnTrackStarted;
        public event Action<CustomAudioClip> OnTrackEnded;
        public Coroutine mainRoutine { get; private set; }

        /// <summary>
        /// With autoStart the first non-null clip starts right away and the coroutine begins;
        /// otherwise nothing plays until Play is called.
        /// </summary>
        public TrackSequencePlayer(CustomAudioClip[] tracks, float crossFadeDuration = 0, bool loopSequence = false, ESequenceType type = ESequenceType.Track, bool autoStart = true)
        {
            soundManager = Singleton<SoundManager>.Instance;
            this.tracks = tracks;
            this.loopSequence = loopSequence;
            this.type = type;

            if (autoStart)
            {
                Play(0,0);
            }
        }

        /// <summary>
        /// Only records the request and fade settings; the coroutine increments the index, and
        /// running past the end is resolved there by looping or stopping.
        /// </summary>
        public void Next(float crossfadeDuration = 0, bool crossfadeFromStart = true)
        {
            this.crossfadeDuration = crossfadeDuration;
            this.crossfadeFromStart = crossfadeFromStart;
            currentAction = ESequenceAction.Next;
        }

        public void Previous(float crossfadeDuration = 0, bool crossfadeFromStart = true)
        {
            this.crossfadeDuration = crossfadeDuration;
            this.crossfadeFromStart = crossfadeFromStart;
            currentAction = ESequenceAction.Previous;
        }

        public void ToFirst(float crossfadeDuration = 0, bool crossfadeFromStart = true)
        {
            this.crossfadeDuration = crossfadeDuration;
            this.crossfadeFromStart = crossfadeFromStart;
            currentAction = ESequenceAction.ToFirst;
        }

        public void ToLast(float crossfadeDuration = 0, bool crossfadeFromStart = true)
        {
            this.crossfadeDuration = crossfadeDuration;
            this.crossfadeFromStart = crossfadeFromStart;
            currentAction = ESequenceAction.ToLast;
        }

        /// <summary>
        /// A request for the index already playing is ignored, so Play(0) on a sequence at index 0
        /// queues no extra transition.
        /// </summary>
        public void ToIndex(int trackIndex = 0, float crossfadeDuration = 0, bool crossfadeFromStart = true)
        {
            if (currentIndex != trackIndex)
            {
                toIndex = trackIndex;
                this.crossfadeDuration = crossfadeDuration;
                this.crossfadeFromStart = crossfadeFromStart;
                currentAction = ESequenceAction.ToIndex;
            }
        }

        /// <summary>
        /// Applies the queued request to currentIndex without range checks beyond Previous clamping
        /// at 0; out-of-range results are resolved by sequence and CalculateAndGetValidTrack.
        /// </summary>
        void ProcessAction()
        {
            switch (currentAction)
            {
                case ESequenceAction.Next:
                    currentIndex++;
                    break;
                case ESequenceAction.Previous:
                    currentIndex = Mathf.Max(currentIndex - 1, 0);
                    break;
                case ESequenceAction.ToFirst:
                    currentIndex = 0;
                    break;
                case ESequenceAction.ToLast:
                    currentIndex = tracks.Length - 1;
                    break;
                case ESequenceAction.ToIndex:
                    currentIndex = toIndex;
                    break;
            }
        }

        /// <summary>
        /// Main loop: waits while the source plays, applies a queued request or advances when the
        /// clip ends, resolves the end of the array, then starts the chosen clip.
        /// </summary>
        IEnumerator sequence()
        {
            while (true)
            {
                if (TrackSource == null)
                {
                    yield break;
                }

                // Breaking out as soon as a request exists lets Next or ToIndex switch tracks
                // mid-clip instead of waiting for the clip to end.
                while (TrackSource.isPlaying)
                {
                    if (currentAction != ESequenceAction.None)
                    {
                        ProcessAction();
                        break;
                    }

                    yield return null;
                }

                if (currentAction == ESequenceAction.None)
                {
                    // The validator receives the clip at or after currentIndex, and that lookup
                    // also moves currentIndex onto the first non-null slot.
                    if (GoToNextTrackValidation != null && !GoToNextTrackValidation(CalculateAndGetValidTrack(currentIndex)))
                    {
                        while (currentAction == ESequenceAction.None)
                        {
                            yield return null;
                        }

                        ProcessAction();
                        currentAction = ESequenceAction.None;
                    }
                    else
                    {
                        currentIndex++;
                        // Natural advances never fade; only explicit requests carry a crossfade
                        // duration.
                        crossfadeDuration = 0;
                    }
                }
                else
                {
                    currentAction = ESequenceAction.None;
                }

                if (currentIndex > tracks.Length - 1)
                {
                    if (loopSequence)
                    {
                        currentIndex = 0;
                    }
                    else
                    {
                        // Still playing here means a Next on the last clip overshot the end; the
                        // index is pulled back to the last entry and the current clip keeps
                        // playing.
                        if (TrackSource.isPlaying)
                        {
                            currentIndex = tracks.Length - 1;
                            continue;
                        }
                        else
                        {
                            if (type == ESequenceType.Track)
                                soundManager.StopSource(soundManager.TrackSource);
                            else
                                soundManager.StopSource(audioPoolObject);
                            break;
                        }
                    }
                }

                // Prevents restarting a clip that is already playing, for example after the
                // overshoot above or a request landing on the current index.
                if (lastIndex == currentIndex && TrackSource.isPlaying)
                {
                    continue;
                }

                if (type == ESequenceType.Track)
                {
                    soundManager.PlayTrackCrossFaded(CalculateAndGetValidTrack(currentIndex), crossfadeDuration, crossfadeFromStart);
                }
                else
                {
                    // A looping or still-playing pooled object is reused and crossfaded in place;
                    // when no non-null clip remains from the index onward, the sequence fades out
                    // instead.
                    if (audioPoolObject.GetAudioSource().loop)
                    {
                        var clip = CalculateAndGetValidTrack(currentIndex);
                        if (clip != null)
                        {
                            audioPoolObject.CrossFadeTo(clip, crossfadeDuration, crossfadeFromStart);
                        }
                        else
                        {
                            Stop(crossfadeDuration);
                        }
                    }
                    else if (audioPoolObject.IsPlaying)
                    {
                        var clip = CalculateAndGetValidTrack(currentIndex);
                        if (clip != null)
                        {
                            audioPoolObject.CrossFadeTo(clip, crossfadeDuration, crossfadeFromStart);
                        }
                        else
                        {
                            Stop(crossfadeDuration);
                        }
                    }
                    else
                    {
                        // The finished pooled object is not reused here; a fresh one is spawned on
                        // the Music group for TimelineMusic and on the Sfx group otherwise.
                        var audioType = (type == ESequenceType.TimelineMusic) ? EAudioType.MUSIC : EAudioType.SFX;
                        audioPoolObject = soundManager.PlayTimeline(CalculateAndGetValidTrack(currentIndex), audioType);
                    }
                }

                lastIndex = currentIndex;
            }

            // Reached only after the non-looping end of the array breaks the loop; the coroutine
            // reference is still set, so Stop also stops the routine that is running it.
            Stop(0);
        }

        /// <summary>
        /// Scans forward from targetIndex and, as a side effect, moves currentIndex to the slot it
        /// returns. With tracks [null, A, B] and targetIndex 0, it returns A and sets currentIndex
        /// to 1; past the last non-null slot it returns null and leaves currentIndex unchanged.
        /// </summary>
        CustomAudioClip CalculateAndGetValidTrack(int targetIndex)
        {
            for (int i = targetIndex; i < tracks.Length; i++)
            {
                if (tracks[i] != null)
                {
                    currentIndex = i;
                    return tracks[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Ends the coroutine first so it cannot start another clip, then either fades the source
        /// out or stops it at once; the token is returned only for fades.
        /// </summary>
        public RoutineCancelToken Stop(float fadeOutDuration = 0)
        {
            RoutineCancelToken cancelToken = null;

            if (this == null)
            {
                return null;
            }

            if (type == ESequenceType.Track)
            {
                if (mainRoutine != null) Singleton<SoundManager>.Instance.StopCoroutine(mainRoutine);

                if (fadeOutDuration > 0)
                {
                    // Zero delay with fade enabled; the Track overload of StopSourceDelayed also
                    // interrupts any running crossfade on the track source before the fade starts.
                    cancelToken = StopSourceDelayed(Singleton<SoundManager>.Instance.TrackSource, 0, true, fadeOutDuration);
                }
                else
                {
                    Singleton<SoundManager>.Instance.StopSource(Singleton<SoundManager>.Instance.TrackSource);
                }
            }
            else
            {
                if (mainRoutine != null) Singleton<SoundManager>.Instance.StopCoroutine(mainRoutine);

                if (fadeOutDuration > 0)
                {
                    cancelToken = StopSourceDelayed(audioPoolObject, 0, true, fadeOutDuration);
                }
                else
                {
                    Singleton<SoundManager>.Instance.StopSource(audioPoolObject);
                }
            }

            return cancelToken;
        }

        /// <summary>
        /// Starts from the first non-null clip, then queues a move to trackIndex, so the coroutine
        /// switches to that clip on its first frame with the given crossfade.
        /// </summary>
        public void Play(int trackIndex = 0, float crossfadeDuration = 0, bool crossfadeFromStart = true)
        {
            // Resetting lastIndex lets the sequence treat the clip at index 0 as the one already
            // running.
            lastIndex = 0;
            if (type == ESequenceType.Track)
            {
                soundManager.PlayTrackCrossFaded(CalculateAndGetValidTrack(0), crossfadeDuration);
            }
            else
            {
                var audioType = (type == ESequenceType.TimelineMusic)
                    ? EAudioType.MUSIC
                    : EAudioType.SFX;
                audioPoolObject = soundManager.PlayTimeline(CalculateAndGetValidTrack(0), audioType);
            }

            ToIndex(trackIndex, crossfadeDuration, crossfadeFromStart);
            // The coroutine runs on the SoundManager, so disabling or destroying that component
            // ends the sequence.
            mainRoutine = soundManager?.StartCoroutine(sequence());
        }
    }

    /// <summary>
    /// Fades volume to zero with a cubic ease, then StopSource clears the clip and puts the volume
    /// back at 1 so the source is ready for reuse.
    /// </summary>
    private IEnumerator FadeoutSource(AudioSource source, float duration)
    {
        float startingVolume = source.volume;
        yield return CoroutineUtility.FloatRoutine(
            AnimRoutineConfigFloat.Get(startingVolume, 0, duration, EAnimTimeType.DURATION),
            Interpolator.Get(EaseStyle.CubicEaseInOut),
            (result) =>
            {
                source.volume = result.value;
            });
        StopSource(source);
    }

    /// <summary>
    /// Effects are stopped before the fade, and despawning waits on the fade's routine only when
    /// FadeTo returns a token.
    /// </summary>
    private IEnumerator FadeoutSource(AudioPoolObject source, float duration)
    {
        if (source == null)
        {
            yield break;
        }

        // Stop all effects before fading out
        source.StopEffects();

        var cancelToken = source.FadeTo(0, duration);
        if (cancelToken != null)
        {
            yield return cancelToken.routine;
        }

        StopSource(source);
    }

    /// <summary>
    /// Deprecated. Use PlaySingle(CustomAudioClip) instead
    /// </summary>
    /// <param name="clip"></param>
    public void PlaySingle(AudioClip clip)
    {
        // Only logs an error; nothing is played.
        logger.PLAYER_ERROR(GameLogCategory.INFRA, "Deprecated! Please use PlaySingle(CustomAudioClip) instead");
    }

    /// <summary>
    /// Deprecated. Use PlaySingle(CustomAudioClip) instead
    /// </summary>
    /// <param name="clip"></param>
    /// <param name="volume"></param>
    public void PlaySingle(AudioClip clip, float volume)
    {
        logger.PLAYER_ERROR(GameLogCategory.INFRA, "Deprecated! Please use PlaySingle(CustomAudioClip) instead");
    }

    /// <summary>
    /// Deprecated. Use PlayTrack(CustomAudioClip) instead
    /// </summary>
    /// <param name="track"></param>
    /// <param name="stopPlayingTime"></param>
    public void PlayTrack(AudioClip track, float stopPlayingTime = 0)
    {
        logger.PLAYER_ERROR(GameLogCategory.INFRA, "Deprecated! Please use PlayTrack(CustomAudioClip) instead");
    }

    /// <summary>
    /// OneShot clips wait for the clip's delay and play on the shared one-shot source; other clips
    /// take a pooled object on the Sfx group that despawns itself when it ends.
    /// </summary>
    public void PlaySingle(CustomAudioClip clip)
    {
        if (!ValidateCustomAudioClip(clip))
        {
            return;
        }

        if (clip.OneShot)
        {
            StartCoroutine(PlayOneShotRoutine());
        
            IEnumerator PlayOneShotRoutine()
            {
                yield return WaitForSecondsCustom.Get(clip.Delay, true);
                onShotAudioSource.PlayOneShot(clip.audioClip, clip.Volume);
            
                logger.PLAYER_DEBUG(GameLogCategory.INFRA, "Playing One Shot", clip.name);
            }
        }
        else
        {
            // SpawAudio may return null, in which case the sound is dropped without a message
            // here.
            AudioPoolObject sfx = sfxPoolManager.SpawAudio(clip, audioMixerController.SfxGroup);
            if (sfx != null)
            {
                sfx.OnEnded += OnSfxEnded;

                // The handler removes itself before despawning, so a pooled object reused later
                // does not carry this subscription.
                void OnSfxEnded(AudioPoolObject poolObject)
                {
                    poolObject.OnEnded -= OnSfxEnded;
                    sfxPoolManager.Despawn(poolObject, 0);
                }
            }
        }
    }

    /// <summary>
    /// An unknown name is already logged by GetCustomAudioClipByName and then ignored here.
    /// </summary>
    public void PlaySingle(string customAudioClipName)
    {
        (bool isSuccess, CustomAudioClip customClip) = GetCustomAudioClipByName(customAudioClipName);
            
        if (isSuccess)
        {
            customClip.Play();
        }
    }

    /// <summary>
    /// These properties forward straight to the mixer controller; the volumes are linear values
    /// rather than mixer decibels.
    /// </summary>
    public float SfxGroupVolume { get => audioMixerController.SfxGroupLinearVolume; set => audioMixerController.SfxGroupLinearVolume = value; }
    public float MusicGroupVolume { get => audioMixerController.MusicGroupLinearVolume; set => audioMixerController.MusicGroupLinearVolume = value; }
    public float MasterGroupVolume { get => audioMixerController.MasterGroupLinearVolume; set => audioMixerController.MasterGroupLinearVolume = value; }

    public bool SfxMute { get => audioMixerController.SfxMute; set => audioMixerController.SfxMute = value; }
    public bool MusicMute { get => audioMixerController.MusicMute; set => audioMixerController.MusicMute = value; }
    public bool MasterMute { get => audioMixerController.MasterMute; set => audioMixerController.MasterMute = value; }

    /// <summary>
    /// Clip that was on the track source before a timed PlayTrack replaced it, restored by
    /// RestoreStoredTrackClip once the timed clip fades out.
    /// </summary>
    private AudioClip storedLoopTrack;
    private int activeTrackSourceID;

    /// <summary>
    /// Stopped and cleared by InterruptTrackRoutines along with the crossfade routine.
    /// </summary>
    private Coroutine multiTrackRoutine;
    /// <summary>
    /// Crossfade started by PlayTrackCrossFaded; cleared whenever the track routines are
    /// interrupted so a new fade cannot overlap an old one.
    /// </summary>
    private Coroutine crossFadeRoutine;
    
    public float TrackVolume
    {
        get { return TrackSource.volume; }
        // Setting the volume also silences the support source, cutting any crossfade tail still
        // audible on it.
        set
        {
            TrackSource.volume = value;
            trackSources[1 - activeTrackSourceID].volume = 0;
        }
    }

    /// <summary>
    /// Captured by PauseTrack when pausing, then used as the fade target when unpausing.
    /// </summary>
    public float TrackVolumeBeforePause { get; private set; }

    /// <summary>
    /// Used before starting or stopping the track so a running crossfade does not keep writing
    /// volumes over the new ones.
    /// </summary>
    private void InterruptTrackRoutines(bool resetVolume)
    {
        if (multiTrackRoutine != null) StopCoroutine(multiTrackRoutine);

        multiTrackRoutine = null;

        if (crossFadeRoutine != null) StopCoroutine(crossFadeRoutine);

        crossFadeRoutine = null;

        if (resetVolume)
            TrackSource.volume = TrackVolume;
    }

    /// <summary>
    /// Advances t by frame time over duration, so 0.5 seconds at 60 frames per second takes about
    /// 30 steps; a zero duration gives an infinite step that clamps to 1 and finishes in one frame.
    /// </summary>
    IEnumerator LerpVolume_Routine(AudioSource source, float target, float duration, Action finishedLerp = null)
    {
        var startVolume = source.volume;
        var t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / duration;
            t = Mathf.Clamp01(t);
            source.volume = Mathf.Lerp(startVolume, target, t);
            yield return YieldInstructionUtility.WaitForEndOfFrame;
        }

        if (finishedLerp != null)
        {
            finishedLerp();
        }
    }

    /// <summary>
    /// Restarts the stored clip from its beginning at full volume and forgets it, so it is restored
    /// once per stored clip.
    /// </summary>
    private void RestoreStoredTrackClip()
    {
        if (storedLoopTrack)
        {
            TrackSource.clip = storedLoopTrack;
            TrackSource.volume = 1f;
            TrackSource.Play();
            storedLoopTrack = null;
        }
    }

    /// <summary>
    /// A positive stopPlayingTime stores the current clip, plays this one, and after that many
    /// seconds fades it out and restores the stored clip.
    /// </summary>
    public void PlayTrack(CustomAudioClip track, float stopPlayingTime = 0)
    {
        if (!ValidateCustomAudioClip(track))
        {
            return;
        }

        if (TrackSource == null)
            return;

        if (stopPlayingTime > 0)
        {
            storedLoopTrack = TrackSource.clip;
        }

        // All clip settings are applied before the playing check so they take effect on the shared
        // source either way.
        TrackSource.time = 0;

        TrackSource.clip = track.audioClip;
        TrackSource.spatialBlend = track.Audio2D ? 0 : 1;
        TrackSource.volume = track.Volume;
        TrackSource.pitch = track.Pitch;
        TrackSource.loop = track.Loop;
        TrackSource.priority = track.priority;
        TrackSource.panStereo = track.Pan;

        if (TrackSource.isPlaying)
        {
            return;
        }

        InterruptTrackRoutines(true);

        // The CustomAudioClip's delay is applied by Unity's PlayDelayed, in seconds.
        TrackSource.PlayDelayed(track.Delay);

        if (stopPlayingTime > 0)
        {
            // After stopPlayingTime, PauseTrackWithAction fades the track out and then calls
            // RestoreStoredTrackClip.
            InvokeAlternatives.Invoke(this, stopPlayingTime, PauseTrackWithAction, false);
        }
    }

    /// <summary>
    /// Keeps the old track audible by cloning it onto the support source at its current position,
    /// then loads the new clip silent on the main source and fades the two in opposite directions.
    /// With nothing playing it falls back to PlayTrack with no fade.
    /// </summary>
    public void PlayTrackCrossFaded(CustomAudioClip track, float crossfadeDuration = 1, bool crossfadeFromStart = true)
    {
        if (!ValidateCustomAudioClip(track))
        {
            return;
        }

        if (TrackSource == null)
            return;

        if (!TrackSource.isPlaying)
        {
            PlayTrack(track);
            return;
        }

        SupportTrackSource.timeSamples = TrackSource.timeSamples;
        SupportTrackSource.clip = TrackSource.clip;
        SupportTrackSource.spatialBlend = TrackSource.spatialBlend;
        SupportTrackSource.volume = TrackSource.volume;
        SupportTrackSource.pitch = TrackSource.pitch;
        SupportTrackSource.loop = TrackSource.loop;
        SupportTrackSource.priority = TrackSource.priority;
        SupportTrackSource.panStereo = TrackSource.panStereo;
        SupportTrackSource.Play();

        TrackSource.clip = track.audioClip;
        TrackSource.spatialBlend = track.Audio2D ? 0 : 1;
        TrackSource.volume = 0;
        TrackSource.pitch = track.Pitch;
        TrackSource.loop = track.Loop;
        TrackSource.priority = track.priority;
        TrackSource.panStereo = track.Pan;

        // Continuing from the old position wraps it into the new clip's length: an old position of
        // 300000 samples over a 200000-sample clip starts the new clip at sample 100000.
        TrackSource.timeSamples = crossfadeFromStart ? 0 : (int)Mathf.Repeat(SupportTrackSource.timeSamples, TrackSource.clip.samples);

        // Any earlier crossfade is stopped here so it cannot fight the new fade over the same two
        // sources.
        InterruptTrackRoutines(true);

        TrackSource.PlayDelayed(track.Delay);

        if (crossfadeDuration > 0)
        {
            crossFadeRoutine = StartCoroutine(CrossfadeTrack());
        }
        else
        {
            // A zero duration switches at once: the new clip jumps to its volume and the support
            // source is stopped and silenced.
            TrackSource.volume = track.Volume;
            SupportTrackSource.Stop();
            SupportTrackSource.volume = 0;
        }

        return;

        // Both volumes follow one 0-to-1 value, so at the halfway point a clip with volume 0.8 is
        // at 0.4 while an old track that began at 1 is at 0.5.
        IEnumerator CrossfadeTrack()
        {
            float targetVolume = track.Volume;
            float lastTrackVolume = SupportTrackSource.volume;
            yield return CoroutineUtility.FloatRoutine(
                0,
                1,
                crossfadeDuration,
                (result) =>
                {
                    TrackSource.volume = Mathf.Lerp(0, targetVolume, result.value);
                    SupportTrackSource.volume = Mathf.Lerp(lastTrackVolume, 0, result.value);
                });
            SupportTrackSource.Stop();
        }
    }

    public void PlayTrack(string customAudioClipName, float stopPlayingTime = 0)
    {
        (bool isSuccess, CustomAudioClip customClip) = GetCustomAudioClipByName(customAudioClipName);
            
        if (isSuccess)
        {
            PlayTrack(customClip, stopPlayingTime);
        }
    }

    /// <summary>
    /// Returns success plus the clip so callers can skip playback; a missing collection logs an
    /// error and a missing name logs a warning.
    /// </summary>
    public (bool, CustomAudioClip) GetCustomAudioClipByName(string name)
    {
        if (customAudioClipCollection == null)
        {
            logger.PLAYER_ERROR(GameLogCategory.INFRA, "CustomAudioClipCollection is Null");
            return (false, null);
        }
        
        CustomAudioClip clip = customAudioClipCollection.GetClip(name);
        
        if (clip == null)
        {
            logger.WARNING(GameLogCategory.INFRA, "Clip: ", name, " not found!");
            return (false, null);
        }

        return (true, clip);
    }

    /// <summary>
    /// Also clears the clip, so PauseTrack afterwards does nothing until another track is loaded.
    /// </summary>
    public void StopTrack()
    {
        TrackSource.Stop();
        TrackSource.clip = null;
        InterruptTrackRoutines(true);
    }

    /// <summary>
    /// Passes the current playing state as the pause flag, so a playing track fades out over 0.1
    /// seconds before the stored clip is restored.
    /// </summary>
    public void PauseTrackWithAction()
    {
        PauseTrack(TrackSource.isPlaying, 0.1f, RestoreStoredTrackClip);
    }

    /// <summary>
    /// Pausing only fades the volume; the AudioSource keeps playing silently, and unpausing fades
    /// back to the volume saved at the last pause.
    /// </summary>
    public void PauseTrack(bool pause, float fadeDuration, Action executeOnFinish = null)
    {
        if (TrackSource == null)
        {
            return;
        }

        if (TrackSource.clip == null)
        {
            return;
        }

        if (pause)
        {
            TrackVolumeBeforePause = TrackVolume;
        }

        float target = pause
            ? 0
            : TrackVolumeBeforePause;

        StartCoroutine(LerpVolume_Routine(TrackSource, target, fadeDuration, executeOnFinish));
    }

    /// <summary>
    /// Captures the current volume and lerps the track volume toward targetVolume over
    /// transitionDuration, each step also silencing the support source through the TrackVolume
    /// setter.
    /// </summary>
    public IEnumerator SetTrackVolumeRoutine(float targetVolume, float transitionDuration = 0.25f, float startDelay = 0, Action endAction = null)
    {
        if (TrackSource == null)
            yield return null;

        if (TrackSource.clip == null)
            yield return null;

        float vol = TrackVolume;

        yield return CoroutineUtility.CurveRoutine(transitionDuration, (t, v) => { TrackVolume = Mathf.Lerp(vol, targetVolume, t); }, endAction);
    }

    /// <summary>
    /// Runs the volume change as a coroutine on this component and returns immediately.
    /// </summary>
    public void SetTrackVolume(float targetVolume, float transitionDuration = 0.25f, float startDelay = 0, Action endAction = null)
    {
        StartCoroutine(SetTrackVolumeRoutine(targetVolume, transitionDuration, startDelay, endAction));
    }

    public AudioPoolObject PlayTimeline(string customAudioClipName, EAudioType type = EAudioType.MUSIC)
    {
        (bool isSuccess, CustomAudioClip customClip) = GetCustomAudioClipByName(customAudioClipName);
            
        if (isSuccess)
        {
            return PlayTimeline(customClip, type);
        }

        return null;
    }

    (AudioPoolObject, float) PlayTimelineInternal(CustomAudioClip clip, EAudioType type)
    {
        if (!ValidateCustomAudioClip(clip))
        {
            return (null, 0.0f);
        }

        float delay = clip.Delay;

        AudioPoolObject poolObject = null;

        AudioMixerGroup mixerGroup = type == EAudioType.MUSIC
            ? audioMixerController.MusicGroup
            : audioMixerController.SfxGroup;

        poolObject = sfxPoolManager.SpawAudio(clip, mixerGroup);

        if (poolObject == null)
        {
            return (null, 0.0f);
        }

        // For a looping clip with a loop limit, the object despawns once its loop count passes the
        // limit: with MaxLoops 2 it despawns when the count reaches 3. Other clips despawn when
        // they end.
        if (clip.MaxLoops > -1 && clip.Loop)
        {
            poolObject.OnLoop += obj =>
            {
                if (obj.Loops > clip.MaxLoops)
                {
                    sfxPoolManager.Despawn(obj, 0);
                }
            };
        }
        else
        {
            poolObject.OnEnded += StopThisAudio;
        }

        return (poolObject, delay);

        void StopThisAudio(AudioPoolObject obj)
        {
            obj.OnEnded -= StopThisAudio;
            StopSource(obj);
        }
    }

    /// <summary>
    /// The returned object stays active until it ends, reaches its loop limit, or is stopped by the
    /// caller.
    /// </summary>
    public AudioPoolObject PlayTimeline(CustomAudioClip clip, EAudioType type = EAudioType.MUSIC)
    {
        return PlayTimelineInternal(clip, type).Item1;
    }

    /// <summary>
    /// Schedules the stop at duration plus the clip delay, so a 2-second duration with a 0.5-second
    /// delay stops 2.5 seconds after this call.
    /// </summary>
    public AudioPoolObject PlayTimeline(CustomAudioClip clip, float duration, bool useFade0ut = false, float fadeoutDuration = 0.15f, EAudioType type = EAudioType.MUSIC)
    {
        var (pooledAudioSource, delay) = PlayTimelineInternal(clip, type);

        StopSourceDelayed(pooledAudioSource, duration + delay, useFade0ut, fadeoutDuration);

        return pooledAudioSource;
    }

    /// <summary>
    /// Resets the clip and volume as well as stopping, so a reused source never starts silent after
    /// a fade-out.
    /// </summary>
    public void StopSource(AudioSource source)
    {
        if (source == null)
        {
            logger.PLAYER_ERROR(GameLogCategory.INFRA, "StopSource()-> Audio Source is null");
            return;
        }

        source.Stop();
        source.clip = null;
        source.volume = 1;
    }

    /// <summary>
    /// Despawning hands the object back to the pool right away, with no fade.
    /// </summary>
    public void StopSource(AudioPoolObject source)
    {
        if (source == null)
        {
            logger.PLAYER_WARNING(GameLogCategory.INFRA, "StopSource()-> Audio Source is null");
            return;
        }

        sfxPoolManager.Despawn(source, 0);
    }

    /// <summary>
    /// Waits delay seconds, then fades the pooled object out or despawns it immediately.
    /// </summary>
    public IEnumerator StopSourceDelayedRoutine(AudioPoolObject source, float delay, bool useFadeout = false, float fadeoutDuration = 0.15f)
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(delay);

        if (useFadeout)
        {
            StartCoroutine(FadeoutSource(source, fadeoutDuration));
        }
        else
        {
            StopSource(source);
        }
    }

    public IEnumerator StopSourceDelayedRoutine(AudioSource source, float delay, bool useFadeout = false, float fadeoutDuration = 0.15f)
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(delay);
        
        if (useFadeout)
        {
            StartCoroutine(FadeoutSource(source, fadeoutDuration));
        }
        else
        {
            StopSource(source);
        }
    }

    /// <summary>
    /// Static so callers without a manager reference can schedule a stop; the returned token's
    /// cancel action stops the source at once.
    /// </summary>
    static public RoutineCancelToken StopSourceDelayed(AudioPoolObject source, float delay, bool useFadeout = false, float fadeoutDuration = 0.15f)
    {
        var routine = Singleton<SoundManager>.Instance.StartCoroutine(Singleton<SoundManager>.Instance.StopSourceDelayedRoutine(source, delay, useFadeout, fadeoutDuration));
        return new RoutineCancelToken(Singleton<SoundManager>.Instance, routine, () => { Singleton<SoundManager>.Instance.StopSource(source); });
    }

    static public RoutineCancelToken StopSourceDelayed(AudioSource source, float delay, bool useFadeout = false, float fadeoutDuration = 0.15f)
    {
        // Interrupting first keeps a running crossfade from raising the track volume during the
        // stop.
        if (source == Singleton<SoundManager>.Instance.TrackSource)
        {
            Singleton<SoundManager>.Instance.InterruptTrackRoutines(true);
        }

        var routine = Singleton<SoundManager>.Instance.StartCoroutine(Singleton<SoundManager>.Instance.StopSourceDelayedRoutine(source, delay, useFadeout, fadeoutDuration));
        return new RoutineCancelToken(Singleton<SoundManager>.Instance, routine, () => { Singleton<SoundManager>.Instance.StopSource(source); });
    }

    /// <summary>
    /// Runs the base singleton setup before creating the two looping track sources, routing them to
    /// the music group and loading the clip collection.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        sfxPoolManager = GetComponent<SFXPoolManager>();
        if (sfxPoolManager == null)
        {
            // The RequireComponent attribute on the class makes Unity add this component in the
            // editor, so the lookup above normally succeeds.
            gameObject.AddComponent<SFXPoolManager>();
        }

        // Sound Settings
        audioMixerController?.Initialize();

        int trackCount = 2;
        trackSources = new AudioSource[trackCount];

        for (int i = 0; i < trackCount; i++)
        {
            trackSources[i] = gameObject.AddComponent<AudioSource>();
            trackSources[i].loop = true;
            trackSources[i].playOnAwake = false;
            trackSources[i].volume = 1;
            trackSources[i].priority = trackPriority;
            trackSources[i].outputAudioMixerGroup = audioMixerController.MusicGroup;
        }

        // Must follow the track source setup; UpdateSettings then loads the collection's stored
        // data.
        customAudioClipCollection?.OnApplicationEnteredPlayMode();

        UpdateSettings();
    }

    protected override void OnDestroy()
    {
        // The collection is told that play mode is ending before the base singleton teardown.
        customAudioClipCollection?.OnApplicationExitPlayMode();

        base.OnDestroy();
    }

    /// <summary>
    /// Logs a warning and does nothing when no collection is assigned.
    /// </summary>
    public void UpdateSettings()
    {
        if (customAudioClipCollection == null)
        {
            logger.PLAYER_WARNING(GameLogCategory.INFRA, "Custom Audio Clip Collection is Null");
            return;
        }

        customAudioClipCollection.LoadAndUpdateData();
    }

    /// <summary>
    /// A null CustomAudioClip is logged as a warning, while one without an AudioClip is logged as
    /// an error; every play path returns early on false.
    /// </summary>
    private bool ValidateCustomAudioClip(CustomAudioClip clip)
    {
        if (clip == null)
        {
            logger.PLAYER_WARNING(GameLogCategory.INFRA, "CustomAudioClip is null");
            return false;
        }

        if (clip.audioClip == null)
        {
            logger.PLAYER_ERROR(GameLogCategory.INFRA, "Audio clip inside CustomAudioClip is null");
            return false;
        }

        return true;
    }
}
