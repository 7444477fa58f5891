/*
 * The serialized fields copy to and from CustomAudioClipSettings through SetSettings and
 * GetSettings. lastPlayTime is unserialized runtime state that only Play and ResetCoolDown touch.
 */
using UnityEngine;

/// <summary>
/// An AudioClip with its playback settings. Volume, Delay, Pitch and Pan are drawn anew between
/// their min and max on every read when their random flag is set. Play goes through the
/// SoundManager, at most once per playCoolDown seconds.
/// </summary>
[CreateAssetMenu(fileName = "CustomAudioClip", menuName = "Data/References/Custom Audio Clip")]
public class CustomAudioClip : ScriptableObject
{
    public AudioClip audioClip;

    [SerializeField] private float volume = 1f;
    [SerializeField] private bool useRandomVolume;
    [SerializeField] private float minVolume = 1f;
    [SerializeField] private float maxVolume = 1f;

    [SerializeField] private float delay;
    [SerializeField] private bool useRandomDelay;
    [SerializeField] private float minDelay;
    [SerializeField] private float maxDelay;

    [SerializeField] private float pitch = 1f;
    [SerializeField] private bool useRandomPitch;
    [SerializeField] private float minPitch = 1f;
    [SerializeField] private float maxPitch = 1f;

    [SerializeField] private bool audio2D = true;
    [SerializeField] private float pan;
    [SerializeField] private bool useRandomPan;
    [SerializeField] private float minRandPan;
    [SerializeField] private float maxRandPan;

    [SerializeField] private float playCoolDown;
    [SerializeField] private bool loop;
    [SerializeField] private int maxLoops = -1;
    public bool bypassPlay;
    /// <summary>
    /// Unity audio priority of the source that plays it as a track: 0 is the most important.
    /// </summary>
    [Range(0, 255)] public int priority = 128;
    [SerializeField] private bool oneShot;

    /// <summary>
    /// Subtracting float.MinValue from Time.time gives a huge difference, so the first Play, and
    /// the first after ResetCoolDown, always passes the cooldown.
    /// </summary>
    private float lastPlayTime = float.MinValue;

    /// <summary>
    /// Each read draws a new value, so a caller that needs one value in two places must read it
    /// once and keep it.
    /// </summary>
    public float Volume => useRandomVolume ? Random.Range(minVolume, maxVolume) : volume;
    public float Delay => useRandomDelay ? Random.Range(minDelay, maxDelay) : delay;
    public float Pitch => useRandomPitch ? Random.Range(minPitch, maxPitch) : pitch;
    public float Pan => useRandomPan ? Random.Range(minRandPan, maxRandPan) : pan;
    public bool Audio2D => audio2D;
    public bool Loop => loop;
    /// <summary>
    /// -1 means no limit.
    /// </summary>
    public int MaxLoops => maxLoops;
    public bool OneShot => oneShot;

    public void Play()
    {
        // Example: with cooldown 0.5 and a play at 10.0 s, a call at 10.3 returns and one at 10.5
        // plays. Time.time is scaled time, so the cooldown does not run out while the time scale
        // is 0. A bypassed call leaves lastPlayTime unchanged.
        if (bypassPlay || Time.time - lastPlayTime < playCoolDown)
        {
            return;
        }

        // The cooldown starts here even when no SoundManager instance exists and nothing plays.
        lastPlayTime = Time.time;
        Singleton<SoundManager>.Instance?.PlaySingle(this);
    }

    public void ResetCoolDown()
    {
        lastPlayTime = float.MinValue;
    }

    /// <summary>
    /// Copies every setting but leaves audioClip and priority as they are; GetSettings likewise
    /// omits priority.
    /// </summary>
    public void SetSettings(CustomAudioClipSettings settings)
    {
        volume = settings.volume;
        useRandomVolume = settings.useRandomVolume;
        minVolume = settings.minVolume;
        maxVolume = settings.maxVolume;
        delay = settings.delay;
        useRandomDelay = settings.useRandomDelay;
        minDelay = settings.minDelay;
        maxDelay = settings.maxDelay;
        pitch = settings.pitch;
        useRandomPitch = settings.useRandomPitch;
        minPitch = settings.minPitch;
        maxPitch = settings.maxPitch;
        audio2D = settings.audio2D;
        pan = settings.pan;
        useRandomPan = settings.useRandomPan;
        minRandPan = settings.minRandPan;
        maxRandPan = settings.maxRandPan;
        playCoolDown = settings.playCoolDown;
        loop = settings.loop;
        maxLoops = settings.maxLoops;
        bypassPlay = settings.bypassPlay;
        oneShot = settings.oneShot;
    }

    public CustomAudioClipSettings GetSettings()
    {
        // Arguments follow the constructor's order, not the fields' order: the asset name goes
        // first, and the pan random flag and range come after bypassPlay.
        return new CustomAudioClipSettings(name, volume, useRandomVolume, minVolume, maxVolume, delay,
            useRandomDelay, minDelay, maxDelay, pitch, useRandomPitch, minPitch, maxPitch,
            audio2D, pan, playCoolDown, loop, maxLoops, bypassPlay, useRandomPan, minRandPan,
            maxRandPan, oneShot);
    }
}
