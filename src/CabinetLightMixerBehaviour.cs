using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// A behaviour that is attached to a track in the timeline editor.
/// The track can add a mixer that can combine clips and other tracks together.
/// This mixer is mixing together light effects.
/// </summary>
public class CabinetLightMixerBehaviour : PlayableBehaviour
{
    Color m_DefaultValue;

    CabinetLightDataSender trackBinding;

    /// <summary>
    /// Sums per light ID for one frame; cleared at the end of every ProcessFrame so nothing carries
    /// over.
    /// </summary>
    private readonly Dictionary<int, Color> lightInformation = new Dictionary<int, Color>();

    /// <summary>
    /// Reference to the track asset that this behaviour is attached to.
    /// This is a custom variable set at the time this behaviour is created.
    /// </summary>
    public CabinetLightTrack track;
    protected ELightMode lightMode => track.lightMode;
    protected int overridePriority => track.overridePriority;
    protected float intensityMultiplier => track.intensityMultiplier;
    protected bool colorBlackOverrides => track.colorBlackOverrides;

    /// <summary>
    /// This function is called when the currently played instance of the playable is evaluated.
    /// This is called at regular intervals while the game is running or when the timeline editor needs to evaluate the data.
    /// Here the current color of the light is computed based on the values to blend from the clips set on the track in the timline editor.
    /// </summary>
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // The bound sender arrives as player data; with nothing bound the frame is skipped.
        trackBinding = playerData as CabinetLightDataSender;

        if (trackBinding == null)
        {
            return;
        }

        trackBinding.lightStripe = track.lightStripe;

        int inputCount = playable.GetInputCount();

        for (int i = 0; i < inputCount; i++)
        {
            ScriptPlayable<CabinetLightBehaviour> inputPlayable = (ScriptPlayable<CabinetLightBehaviour>)playable.GetInput(i);
            CabinetLightBehaviour input = inputPlayable.GetBehaviour();
            input.Update(trackBinding);

            float inputWeight = playable.GetInputWeight(i);

            // Turns clip local time into 0..1 progress with the duration CabinetLightTrack stored.
            float time = (float)(inputPlayable.GetTime() / input.clipDuration);
            Color[] clipColors = input.EvaluateClipTime(time);

            // Clip colours share indices with trackBinding.LightIds, since Update sizes the buffer
            // to LightIds.Length.
            for (int iLight = 0; iLight < clipColors.Length; iLight++)
            {
                int lightID = trackBinding.LightIds[iLight];

                // Weight and intensity scale all four channels, and clips add: two clips at weight
                // 0.5 with red 1 give red 1. Sums can exceed 1.
                Color value = clipColors[iLight] * inputWeight * intensityMultiplier;
                if (!lightInformation.ContainsKey(lightID))
                {
                    lightInformation.Add(lightID, value);
                }
                else
                {
                    Color newColor = lightInformation[lightID];
                    newColor += value;
                    lightInformation[lightID] = newColor;
                }
            }
        }

        // Each light ID touched by any clip is sent once, after all clips are summed.
        foreach (KeyValuePair<int, Color> entry in lightInformation)
        {
            SendMixedLightData(entry.Value, entry.Key);
        }

        lightInformation.Clear();
    }

    private void SendMixedLightData(Color lightColor, int lightID)
    {
        var mode = lightMode;

        // A black result is sent as Add instead of the track's mode unless colorBlackOverrides is
        // set. Alpha is not checked.
        if (lightColor.r == 0 && lightColor.g == 0 && lightColor.b == 0 && !colorBlackOverrides)
        {
            mode = ELightMode.Add;
        }

        var lightData = new LightColorData()
        {
            color = lightColor,
            mode = mode,
            overridePriority = overridePriority
        };
        trackBinding.SendLightData(lightData, lightID, track.lightStripe);
    }
}
