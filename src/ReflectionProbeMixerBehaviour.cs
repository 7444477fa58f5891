using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Mixer of a ReflectionProbeTrack: the bound probe's intensity is its clips' intensities blended
/// by their weights, with the probe's own intensity filling what the clips leave.
/// </summary>
public class ReflectionProbeMixerBehaviour : PlayableBehaviour
{
    ReflectionProbe trackBinding;
    float defaultIntensity;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        ReflectionProbe probe = playerData as ReflectionProbe;
        if (probe == null)
        {
            return;
        }
        if (trackBinding != probe)
        {
            trackBinding = probe;
            defaultIntensity = probe.intensity;
        }

        float blendedIntensity = 0f;
        float totalWeight = 0f;
        int inputCount = playable.GetInputCount();
        for (int i = 0; i < inputCount; i++)
        {
            float inputWeight = playable.GetInputWeight(i);
            ScriptPlayable<ReflectionProbeBehaviour> inputPlayable = (ScriptPlayable<ReflectionProbeBehaviour>)playable.GetInput(i);
            blendedIntensity += inputPlayable.GetBehaviour().intensity * inputWeight;
            totalWeight += inputWeight;
        }

        probe.intensity = blendedIntensity + defaultIntensity * (1f - Mathf.Min(totalWeight, 1f));
    }
}
