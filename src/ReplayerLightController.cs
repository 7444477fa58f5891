/*
 * Drives a hardware pattern light and a local timeline simulation of the same pattern. Play asks
 * CabinetLightController for the playable asset, color, speed, animation colors and brightness,
 * configures the data sender, and starts the director. It then sends the pattern to the HAL. The
 * simulation is advanced manually by ProcessFrameUpdate, which evaluates the graph by deltaTime
 * times the stored speed.
 */
using System;
using com.telbeno.cabinet;
using com.telbeno.common.log;
using UnityEngine;
using UnityEngine.Playables;

public class ReplayerLightController : AbstractLightController
{
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(GoldfingerLightController));

    [SerializeField] private CabinetLightDataSender dataSender;
    [SerializeField] private PlayableDirector playableLightsSim;


    private string currentId = "";
    private float speedMultiplier = 0;

    public override void Play(string id, GoldfingerLightSettings lightSetting)
    {
        // Without a pattern light device, nothing is configured and the simulation does not start.
        if (Cabinet.HAL.patternlights == null) return;

        IPatternLight.LightPattern lightMode = lightSetting.Pattern;
        IPatternLight.LightColor lightColor = lightSetting.Color;
        IPatternLight.LightSpeed lightSpeed = lightSetting.Speed;
        IPatternLight.LightBrightness lightIntensity = lightSetting.Brightness;

        // A null color is passed on as null to the sender's ColorOverride.
        Color? replayerColor = CabinetLightController.Instance.GetReplayerColor(lightMode, lightColor);
        float speed = CabinetLightController.Instance.GetNormalizedReplayerSpeed(lightMode, (int)lightSpeed);
        CabinetLightAnimationSettings_Colors colors = CabinetLightController.Instance.GetAnimationColorSettings(lightColor);

        (float intensity, IPatternLight.LightBrightness brightness) =
            CabinetLightController.Instance.GetReplayerBrightness(lightMode, lightIntensity);

        // The asset is assigned before Play so the director builds its graph from it.
        playableLightsSim.playableAsset = CabinetLightController.Instance.GetPlayableAsset(lightSetting);

        dataSender.ColorOverride = replayerColor;
        dataSender.LightIntensity = intensity;
        dataSender.SetAnimationColorOverride(lightMode, colors);

        // Stored for ProcessFrameUpdate; it stays 0 until the first Play, so evaluation advances
        // no time before then.
        speedMultiplier = speed;

        playableLightsSim.Play();
        currentId = id;

        Cabinet.HAL.patternlights.pattern(lightMode, lightColor, lightSpeed, brightness);
    }

    public override bool IsPlaying(string id)
    {
        // True only for the id given to the last Play, and only while the director reports
        // Playing.
        return currentId.Equals(id) && playableLightsSim.state == PlayState.Playing;
    }

    public override void Stop(string id, float fadeOut = 0, bool callOnEnded = false)
    {
        // Sends pattern NONE, speed OFF and brightness 0 to the hardware; the director and
        // currentId are left as they are.
        if (Cabinet.HAL.patternlights != null)
            Cabinet.HAL.patternlights.pattern(IPatternLight.LightPattern.NONE, IPatternLight.LightColor.WHITE, IPatternLight.LightSpeed.OFF, 0);
    }

    public override void StopAll()
    {

    }

    public override void ProcessFrameUpdate(float deltaTime)
    {
        // The graph is invalid until the director has built one, so evaluation is skipped until
        // then.
        if (!playableLightsSim.playableGraph.IsValid()) return;

        //Calculate timeleap to check progress on the animation
        playableLightsSim.playableGraph.Evaluate(deltaTime * speedMultiplier);

    }
}
