using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

/// <summary>
/// A playable track that has a mixer that is used to blend together timline clips that can mix light color effects.
/// </summary>
[TrackColor(0.855f, 0.8623f, 0.870f)]
[TrackClipType(typeof(CabinetLightClip))]
[TrackBindingType(typeof(CabinetLightDataSender))]
public class CabinetLightTrack : TrackAsset
{
    /// <summary>
    /// Scales every clip colour on this track, on top of the clip weights.
    /// </summary>
    public float intensityMultiplier = 1f;
    public ELightMode lightMode;
    public EStripeType lightStripe;
    public int overridePriority;
    public bool colorBlackOverrides;

    /// <summary>
    /// Clips can be blended and mixed together so here we create a mixer to do this.
    /// </summary>
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        //Create a mixer that uses light data that can be combined together.
        ScriptPlayable<CabinetLightMixerBehaviour> scriptPlayable =
        ScriptPlayable<CabinetLightMixerBehaviour>.Create(graph, inputCount);

        // The mixer reads mode, priority, stripe and intensity through this reference every frame.
        // go must carry a CabinetLightDataSender and a PlayableDirector.
        scriptPlayable.GetBehaviour().track = this;

        // needed to relink back to the track, on deserialization
        CabinetLightDataSender lightSender = go.GetComponent<CabinetLightDataSender>();

        // Calculates duration of each blending clip in relation to the actual timline duration
        PlayableDirector playableDirector = go.GetComponent<PlayableDirector>();

        // doing it in here instead of in the state machine so the complexity to actual drive the animation stays in here
        playableDirector.SetGenericBinding(this, lightSender);

        // Stores each clip's scaled duration on its template. Example: a 4 s clip at time scale
        // 0.5 stores 2, and local time reaches 2 at its end. TrackClipType limits clips to
        // CabinetLightClip.
        foreach (var clip in GetClips())
        {
            CabinetLightClip playableClip = clip.asset as CabinetLightClip;
            playableClip.template.clipDuration = clip.duration * clip.timeScale;
        }

        return scriptPlayable;
    }
}
