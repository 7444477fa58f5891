/*
 * Tints and scales per-light colour data and forwards it to the cabinet light manager singleton,
 * and pushes colour overrides into the timeline clips it plays. A pooled object holding a
 * PlayableDirector calls SendLightData for each light sample. SendLightData applies ColorOverride,
 * then LightIntensity, then hands the result to CabinetLightManager.Instance.
 * SetAnimationColorOverride reads the director cached in Awake, so it must not run before Awake.
 */
using QuavoVia.Pool;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[RequireComponent(typeof(PlayableDirector))]
public class CabinetLightDataSender : PoolObjectBehaviour
{
    public PlayableDirector Director { get; private set; }

    [Range(0,1)]
    public float LightIntensity = 1f;
    public Color? ColorOverride;

    /// <summary>
    /// Holds the per-stripe ID tables that LightIds picks from.
    /// </summary>
    public BezelLightsSchemaDefinition schemaDefinition;
    [HideInInspector]
    public EStripeType lightStripe;

    /// <summary>
    /// Returns the ID array of the stripe selected by lightStripe, or null for a stripe value
    /// outside the five handled cases.
    /// </summary>
    public int[] LightIds
    {
        get
        {
            switch (lightStripe)
            {
                case EStripeType.Top:
                    return schemaDefinition.top.lightsID;
                case EStripeType.Bottom:
                    return schemaDefinition.bottom.lightsID;
                case EStripeType.Left:
                    return schemaDefinition.left.lightsID;
                case EStripeType.Right:
                    return schemaDefinition.right.lightsID;
                case EStripeType.Belly:
                    return schemaDefinition.belly.lightsID;
                default:
                    return null;
            }
        }
    }

    private void Awake()
    {
        Director = GetComponent<PlayableDirector>();
    }

    public void SendLightData(LightColorData colorData, int lightID, EStripeType stripe)
    {
        if (ColorOverride.HasValue)
        {
            // Component-wise tint. For example, colour (1, 0.5, 0, 1) with override (0, 1, 1, 1)
            // becomes (0, 0.5, 0, 1).
            colorData.color *= ColorOverride.Value;
        }

        // Scales all four channels, alpha included, so the example above at intensity 0.5 becomes
        // (0, 0.25, 0, 0.5).
        colorData.color *= LightIntensity;

        // The data is dropped when no manager can be found in the scene.
        CabinetLightManager.Instance?.UpdateLightData(colorData, lightID, stripe);
    }

    /// <summary>
    /// Updates the color override of the CabinetLightClips placed under the Background track of the timeline
    /// </summary>
    public void SetAnimationColorOverride(IPatternLight.LightPattern lightPattern, CabinetLightAnimationSettings_Colors colorSetting)
    {
        var timeline = Director.playableAsset as TimelineAsset;
        if (timeline == null)
        {
            return;
        }
        var tracks = timeline.GetRootTracks();
        // Only PILOT_GAMES changes anything; every other pattern returns without touching the
        // clips.
        if(lightPattern == IPatternLight.LightPattern.PILOT_GAMES) //the only pattern using track tints is PILOT_GAMES
        {
            // Takes the first root track whose name contains "Background". Only its direct child
            // tracks are scanned, not deeper levels.
            var trackTintedRoot = tracks.FirstOrDefault(asset => asset.name.Contains("Background"));
            if(trackTintedRoot == null)
            {
                return;
            }
            var childTracks = trackTintedRoot.GetChildTracks();
            foreach (var track in childTracks)
            {
                foreach (var clip in track.GetClips())
                {
                    // Clips of any other asset type are skipped.
                    var cabinetLightClip = clip.asset as CabinetLightClip;
                    if(cabinetLightClip != null)
                    {
                        cabinetLightClip.template.SetColorsOverride(colorSetting);
                    }
                }
            }
        }
    }
}
