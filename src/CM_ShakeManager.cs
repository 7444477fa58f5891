/*
 * Plays Cinemachine camera shakes chosen by preset name. Awake indexes every
 * CinemachineImpulseSource under this object by its GameObject name. Shake looks a name up and
 * fires a one-off impulse, optionally scaled by a force. StartContinuousShake copies the preset's
 * noise profile, frequency and amplitude onto the Perlin noise component of the brain's active
 * virtual camera, then ramps the amplitude up over the envelope's attack. StopContinuousShake
 * ramps it back down over the decay. The continuousShaking flag and the cached noise component and
 * definition are shared by the start and stop calls, so a stop acts on whatever the last start set
 * up.
 */
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using com.telbeno.common.log;

public sealed class CM_ShakeManager : Singleton<CM_ShakeManager>
{
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(CM_ShakeManager));

    /// <summary>
    /// Keyed by GameObject name and filled once in Awake; lookups need an exact, case-sensitive
    /// match.
    /// </summary>
    private Dictionary<string, CinemachineImpulseSource> impulses = new Dictionary<string, CinemachineImpulseSource>();

    [Header("ContinuousShake")]
    [SerializeField]
    private CinemachineBrain brain;
    /// <summary>
    /// True from the start of the attack ramp until the decay's completion callback runs, so a new
    /// continuous shake can't begin while the previous one is still fading out.
    /// </summary>
    private bool continuousShaking = false;
    private CinemachineBasicMultiChannelPerlin continuousShakeNoise;
    private CinemachineImpulseDefinition continuousDefinition;
    /// <summary>
    /// Held so StopContinuousShake can cancel an unfinished attack; it is set back to null when the
    /// attack completes or is cancelled.
    /// </summary>
    private Coroutine continuousAttackRoutine;


    [Header("Editor Test Only")]
    [SerializeField]
    private KeyCode shakeKey = KeyCode.Space;
    [SerializeField]
    private string shakeName = "";
    [SerializeField]
    private float force = 1f;
    [SerializeField]
    private bool enableShakeTest;
    [SerializeField]
    private bool useCustomForce;
    [SerializeField]
    private bool continuousShake;

    protected override void Awake()
    {
        base.Awake();

        // Runs only once, so impulse sources added later are never found by Shake.
        var impulseSources = GetComponentsInChildren<CinemachineImpulseSource>();

        foreach (CinemachineImpulseSource source in impulseSources)
        {
            // Dictionary.Add throws if two sources share a name, so each preset object needs a
            // unique name.
            impulses.Add(source.name, source);
        }
    }
    public void Shake(string shakeName)
    {
        CinemachineImpulseSource impulse;

        if (impulses.TryGetValue(shakeName, out impulse))
        {
            impulse.GenerateImpulse();
            logger.PLAYER_DEBUG(GameLogCategory.INGAME, "Shaking camera with preset: ", shakeName,
                " Settings: ", impulse.m_ImpulseDefinition);
        }
        else
        {
            logger.PLAYER_WARNING(GameLogCategory.INGAME, "Shake preset: ", shakeName, " not found");
        }
    }
    public void Shake(string shakeName, float force)
    {
        CinemachineImpulseSource impulse;

        if (impulses.TryGetValue(shakeName, out impulse))
        {
            // force multiplies the source's default impulse, so 1 matches the no-argument call and
            // 0.5 halves it.
            impulse.GenerateImpulse(force);
            logger.PLAYER_DEBUG(GameLogCategory.INGAME, "Shaking camera with preset: ", shakeName,
                "Custom Force: ", force, " Settings: ", impulse.m_ImpulseDefinition);
        }
        else
        {
            logger.PLAYER_WARNING(GameLogCategory.INGAME, "Shake preset: ", shakeName, " not found");
        }
    }

    public void StartContinuousShake(string shakeName)
    {
        CinemachineImpulseSource impulse;

        // continuousShaking becomes true when the attack ramp starts, so another start fails this
        // check and StopContinuousShake can cut the attack short.
        if (impulses.TryGetValue(shakeName, out impulse) && !continuousShaking)
        {
            // The noise goes onto the camera that is live at start, and it stays on that cached
            // camera even if the brain later blends elsewhere.
            var vcam = brain.ActiveVirtualCamera as CinemachineVirtualCamera;
            continuousShakeNoise = vcam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            // An existing Perlin component is reused; an added one stays on the camera after the
            // shake ends, left at zero amplitude.
            if (continuousShakeNoise == null)
            {
                continuousShakeNoise = vcam.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            }

            continuousDefinition = impulse.m_ImpulseDefinition;
            // The raw signal must be a NoiseSettings asset; any other signal type gives a null
            // profile here.
            continuousShakeNoise.m_NoiseProfile = continuousDefinition.m_RawSignal as NoiseSettings;
            continuousShakeNoise.m_FrequencyGain = continuousDefinition.m_FrequencyGain;

            var envelope = continuousDefinition.m_TimeEnvelope;
            continuousShaking = true;
            // Each step's curve value v is scaled by the preset's amplitude gain, so with a gain
            // of 2 and v at 0.5 the noise runs at 1. The completion callback pins the amplitude to
            // the full gain and clears the routine handle.
            continuousAttackRoutine = StartCoroutine(CoroutineUtility.CurveRoutine(envelope.m_AttackTime, envelope.m_AttackShape,
                (t, v) => continuousShakeNoise.m_AmplitudeGain = v * continuousDefinition.m_AmplitudeGain,
                () =>
                {
                    continuousShakeNoise.m_AmplitudeGain = continuousDefinition.m_AmplitudeGain;
                    continuousAttackRoutine = null;
                }));

            logger.PLAYER_DEBUG(GameLogCategory.INGAME, "Shaking camera with preset: ", shakeName,
                    "Custom Force: ", force, " Settings: ", impulse.m_ImpulseDefinition);
        }
        else
        {
            logger.PLAYER_WARNING(GameLogCategory.INGAME, "Shake preset: ", shakeName, " not found");
        }
    }
    public void StopContinuousShake()
    {
        if (continuousShaking)
        {
            if (continuousAttackRoutine != null)
            {
                // Cancelling leaves the amplitude where the attack reached, and the decay below
                // overwrites it with its own curve values from its first step.
                StopCoroutine(continuousAttackRoutine);
                continuousAttackRoutine = null;
            }
            var envelope = continuousDefinition.m_TimeEnvelope;
            // The decay routine isn't stored, so calling this again during a decay starts a second
            // decay alongside the first. continuousShaking turns false only when a decay
            // completes.
            StartCoroutine(CoroutineUtility.CurveRoutine(envelope.m_DecayTime, envelope.m_DecayShape,
                 (t, v) => continuousShakeNoise.m_AmplitudeGain = v * continuousDefinition.m_AmplitudeGain,
                 () =>
                 {
                     // The amplitude is forced to 0 whatever the decay curve ends on, and only
                     // after that can a new continuous shake start.
                     continuousShakeNoise.m_AmplitudeGain = 0f;
                     continuousShaking = false;
                 }));

            logger.PLAYER_DEBUG(GameLogCategory.INGAME, "Stopping continuous camera shake");
        }

    }
}
