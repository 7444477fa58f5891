/*
 * Plays a pattern on the cabinet pattern-light device and mirrors it with a timeline preview whose
 * colour, intensity and speed are adjusted to match. The light controller singleton supplies the
 * adjusted values and the playable asset. ProcessFrameUpdate advances the preview by the scaled
 * delta each frame.
 */
using com.telbeno.cabinet;
using com.telbeno.common.log;
using System;
using UnityEngine;
using UnityEngine.Playables;

public class GoldfingerLightController : AbstractLightController
{
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(GoldfingerLightController));

    [SerializeField] private CabinetLightDataSender dataSender;
    [SerializeField] private PlayableDirector playableLightsSim;
    
    private string currentId = "";
    private float speedMultiplier;

    public override void Play(string id, GoldfingerLightSettings lightSetting)
    {
        // Does nothing when the board has no pattern lights.
        if (Cabinet.HAL.patternlights == null)
        {
            return;
        }

        var pattern = lightSetting.Pattern;
        var color = lightSetting.Color;
        var speed = lightSetting.Speed;
        var brightness = lightSetting.Brightness;

        var colorAdjusted = CabinetLightController.Instance.GetGoldfingerColor(pattern, color);
        var speedAdjusted = CabinetLightController.Instance.GetNormalizedGoldfingerSpeed(pattern, (int)speed);
        var colorSettings = CabinetLightController.Instance.GetAnimationColorSettings(color);
        // One call returns both the preview intensity and the brightness sent to the device.
        var (brightnessAdjusted, brightnessChannel) = CabinetLightController.Instance.GetGoldfingerBrightness(pattern, brightness);

        // The asset is assigned before the colour override is applied, because
        // SetAnimationColorOverride reads the clips of the director's current asset.
        playableLightsSim.playableAsset = CabinetLightController.Instance.GetPlayableAsset(lightSetting);
        dataSender.ColorOverride = colorAdjusted;
        dataSender.LightIntensity = brightnessAdjusted;
        dataSender.SetAnimationColorOverride(pattern, colorSettings);
        speedMultiplier = speedAdjusted;
        playableLightsSim.Play();

        this.currentId = id;
        Cabinet.HAL.patternlights.pattern(pattern, color, speed, brightnessChannel);
    }

    public override bool IsPlaying(string id)
    {
        // True only for the id passed to the last Play, and only while the preview director is
        // playing.
        return currentId.Equals(id) && playableLightsSim.state == PlayState.Playing;
    }

    public override void Stop(string id, float fadeOut = 0f, bool callOnEnded = false)
    {
        if (Cabinet.HAL.patternlights != null)
        {
            // Switching off means sending the NONE pattern at OFF brightness. This path does not
            // touch the preview director.
            Cabinet.HAL.patternlights.pattern(IPatternLight.LightPattern.NONE,
                IPatternLight.LightColor.RED,
                IPatternLight.LightSpeed.VERY_SLOW,
                IPatternLight.LightBrightness.OFF);
        }
    }

    public override void StopAll()
    {
    }

    public override void ProcessFrameUpdate(float deltaTime)
    {
        if (!playableLightsSim.playableGraph.IsValid())
        {
            return;
        }

        // Advances the preview by deltaTime times the speed set in Play. Before the first Play
        // builds a graph, nothing happens.
        playableLightsSim.playableGraph.Evaluate(deltaTime * speedMultiplier);
    }
}
