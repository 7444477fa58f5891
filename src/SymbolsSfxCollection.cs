/*
 * Holds per-symbol sound clips in an asset and looks one up by symbol type, alongside a
 * serializable struct grouping volume, delay, pitch, pan and playback options. The lookup casts
 * the SymbolType to an int and indexes a fixed-order array built from the clip fields, logging a
 * warning and returning null when the index runs past its end.
 */
using UnityEngine;

/// <summary>
/// Plain serializable data with no behaviour; Unity saves its public fields with whatever asset or
/// component holds it.
/// </summary>
[System.Serializable]
public struct CustomAudioClipSettings
{
    [SerializeField]
    public string name;
    [SerializeField]
    public float volume;
    [SerializeField]
    public bool useRandomVolume;
    [SerializeField]
    public float minVolume;
    [SerializeField]
    public float maxVolume;


    [SerializeField]
    public float delay;
    [SerializeField]
    public bool useRandomDelay;
    [SerializeField]
    public float minDelay;
    [SerializeField]
    public float maxDelay;


    [SerializeField]
    public float pitch;
    [SerializeField]
    public bool useRandomPitch;
    [SerializeField]
    public float minPitch;
    [SerializeField]
    public float maxPitch;


    [SerializeField]
    public bool audio2D;
    [SerializeField]
    public float pan;
    [SerializeField]
    public bool useRandomPan;
    [SerializeField]
    public float minRandPan;
    [SerializeField]
    public float maxRandPan;


    [SerializeField]
    public float playCoolDown;
    [SerializeField]
    public bool loop;
    [SerializeField]
    public int maxLoops;
    [SerializeField]
    public bool bypassPlay;
    [SerializeField]
    public bool oneShot;

    /// <summary>
    /// Parameter order differs from field order: pan comes before playCoolDown, loop, maxLoops and
    /// bypassPlay, and useRandomPan, minRandPan and maxRandPan follow them, so pass arguments by
    /// this signature.
    /// </summary>
    public CustomAudioClipSettings(string name, float volume, bool useRandomVolume, float minVolume, float maxVolume, float delay,
    bool useRandomDelay, float minDelay, float maxDelay, float pitch, bool useRandomPitch, float minPitch, float maxPitch,
    bool audio2D, float pan, float playCoolDown, bool loop, int maxLoops, bool bypassPlay, bool useRandomPan, float minRandPan,
    float maxRandPan, bool oneShot)
    {
        this.name = name;
        this.volume = volume;
        this.useRandomVolume = useRandomVolume;
        this.minVolume = minVolume;
        this.maxVolume = maxVolume;
        this.delay = delay;
        this.useRandomDelay = useRandomDelay;
        this.minDelay = minDelay;
        this.maxDelay = maxDelay;
        this.pitch = pitch;
        this.useRandomPitch = useRandomPitch;
        this.minPitch = minPitch;
        this.maxPitch = maxPitch;
        this.audio2D = audio2D;
        this.pan = pan;
        this.playCoolDown = playCoolDown;
        this.loop = loop;
        this.maxLoops = maxLoops;
        this.bypassPlay = bypassPlay;

        this.useRandomPan = useRandomPan;
        this.minRandPan = minRandPan;
        this.maxRandPan = maxRandPan;
        this.oneShot = oneShot;
    }
}

[CreateAssetMenu(fileName = "SymbolClips", menuName = "Data/References/Symbol Sfxs")]
public class SymbolsSfxCollection : ScriptableObject
{
    /// <summary>
    /// Declaration order here does not decide lookup order; AudioClips does.
    /// </summary>
    [SerializeField] private CustomAudioClip p1, p2, p3, p4, p5, p6, p7, p8, bonus, wild, freeplays, bonus1, bonus2, bonus3, collectable1, collectable2, collectable3, collectable4, collectable5;
    [SerializeField] private CustomAudioClip p9, p10, p11, p12, p13, p14, p15, p16;

    protected static readonly com.telbeno.common.log.ILog logger = com.telbeno.common.log.LoggerFactory.getLogger(typeof(SymbolsSfxCollection));


    /// <summary>
    /// Position in this array is the SymbolType value: p1–p8 at 0–7, bonus 8, wild 9, freeplays 10,
    /// bonus1–bonus3 11–13, collectable1–collectable5 14–18 and p9–p16 19–26, 27 entries in all. A
    /// new array is built on every read.
    /// </summary>
    public CustomAudioClip[] AudioClips
    {
        get =>
        new CustomAudioClip[]
        {
            p1,
            p2,
            p3,
            p4,
            p5,
            p6,
            p7,
            p8,
            bonus,
            wild,
            freeplays,
            bonus1,
            bonus2,
            bonus3,
            collectable1,
            collectable2,
            collectable3,
            collectable4,
            collectable5,
            p9,
            p10,
            p11,
            p12,
            p13,
            p14,
            p15,
            p16
        };
    }

    public CustomAudioClip GetAudioClip(SymbolType type)
    {
        // Example: a SymbolType of 19 returns p9; 27 or more logs the warning and returns null.
        int i = (int)type;
        if (AudioClips.Length <= i)
        {
            logger.WARNING(com.telbeno.common.log.LogCategory.CORE, string.Format("Index ({0}) is outside the bounds of the array (AudioClip). AudioClip.Length:{1}", i, AudioClips.Length));
            return null;
        }
        return AudioClips[i];
    }
}
