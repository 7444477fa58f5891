/*
 * Adapts the abstract light controller interface to QuixantLightController, forwarding most calls
 * unchanged. Initialization turns each GoldfingerLightSettings entry into a playable asset through
 * the CabinetLightController singleton. Play first converts the setting's enums into brightness,
 * speed and colour values. Initialize must run before any lights are added, because it is where
 * the controller fetches the pool it spawns senders from.
 */
using com.telbeno.common.log;
using System.Collections.Generic;
using UnityEngine;

public class QuixantLightAdapter : AbstractLightController
{
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(QuixantLightAdapter));

    [SerializeField]
    private QuixantLightController quixantLightController;

    public override void Initialize()
    {
        quixantLightController.Initialize();
    }

    public override void InitializeSystemLights(int schema, Dictionary<string, GoldfingerLightSettings> lightsCollection)
    {
        // The schema is stored before any setups are added, because each new data sender reads its
        // schema definition from it.
        quixantLightController.InitializeSystemLights(schema);

        foreach (var light in lightsCollection)
        {
            var playableAsset = Singleton<CabinetLightController>.Instance.GetPlayableAsset(light.Value);

            // Entries that resolve to no playable asset are skipped silently. For the rest, the
            // dictionary key becomes the setup's id.
            if (playableAsset == null)
            {
                continue;
            }

            quixantLightController.AddSystemLightSetup(playableAsset, light.Key);
        }
    }

    public override void InitializeGameLights(Dictionary<string, GoldfingerLightSettings> lightsCollection)
    {
        // Despawns the previous game lights first, so repeated calls replace the set instead of
        // adding to it.
        quixantLightController.InitializeGameLights();

        foreach (var light in lightsCollection)
        {
            var playableAsset = Singleton<CabinetLightController>.Instance.GetPlayableAsset(light.Value);

            if (playableAsset == null)
            {
                continue;
            }

            quixantLightController.AddGameLightSetup(playableAsset, light.Key);
        }
    }

    public override void Play(string id, GoldfingerLightSettings lightSetting)
    {
        IPatternLight.LightPattern pattern = lightSetting.Pattern;
        IPatternLight.LightColor color = lightSetting.Color;
        IPatternLight.LightSpeed speed = lightSetting.Speed;
        IPatternLight.LightBrightness brightness = lightSetting.Brightness;

        // Only the first element of the returned tuple is used as the brightness value.
        var brightnessValue = Singleton<CabinetLightController>.Instance.GetGoldfingerBrightness(pattern, brightness).Item1;
        var speedValue = Singleton<CabinetLightController>.Instance.GetNormalizedGoldfingerSpeed(pattern, (int)speed);
        var colorOverride = Singleton<CabinetLightController>.Instance.GetGoldfingerColor(pattern, color);

        quixantLightController.Play(id, brightnessValue, speedValue, colorOverride, lightSetting);
    }

    public override void ProcessFrameUpdate(float deltaTime)
    {
        quixantLightController.ProcessFrameUpdate(deltaTime);
    }

    public override bool IsPlaying(string id)
    {
        return quixantLightController.IsPlaying(id);
    }

    public override void Stop(string id, float fadeOut = 0f, bool callOnEnded = false)
    {
        quixantLightController.Stop(id, fadeOut, callOnEnded);
    }

    public override void DestroyGameLights()
    {
        quixantLightController.DestroyGameLights();
    }

    public override void StopAll()
    {
        quixantLightController.StopAll();
    }

    public override void StopAll(float fadeOut, bool includePausedTimelines = false, bool callOnEnded = false)
    {
        // Passes true for the log flag, so this overload writes a warning while the parameterless
        // overload does not.
        quixantLightController.StopAll(fadeOut, includePausedTimelines, callOnEnded, true);
    }

    public override CabinetLightTimelineSetup GetSetup(string id)
    {
        return quixantLightController.GetSetup(id);
    }
}
