/*
 * Sends cabinet light requests to one hardware backend, chosen at startup from the controller type
 * the cabinet reports, and keeps the light settings looked up by name. Initialize picks the
 * backend, initializes it and the light manager, then registers the system lights.
 * InitializeGameLights later swaps in the settings for one game. Play turns a name into its
 * settings, looking in game lights first, stops other lights when needed and hands the settings to
 * the backend. FixedUpdate drives the backend and the light manager every third physics step, and
 * the remaining helpers turn pattern, brightness, speed and colour values into the numbers and
 * colours each backend uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using com.telbeno.common.log;
using UnityEngine;
using UnityEngine.Playables;

public class CabinetLightController : Singleton<CabinetLightController>
{
    #region Variables

    private static readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetLightController));

    /// <summary>
    /// The backend and the light manager run on one fixed step in three, and the time passed to
    /// them is multiplied by the same factor.
    /// </summary>
    private const int FRAME_SKIPPING = 3;
    /// <summary>
    /// The top brightness and speed level for each backend; ConvertToScale splits the normalized
    /// range into this many steps.
    /// </summary>
    private readonly int goldfingerMaxBrightness = 2;
    private readonly float minNormalizedBrightness = 0.2f;
    private readonly float maxNormalizedBrightness = 0.8f;
    private readonly int goldfingerMaxSpeed = 4;
    private readonly float minNormalizedSpeed = 0.3f;
    private readonly float maxNormalizedSpeed = 1f;
    private readonly int replayerMaxSpeed = 3;
    private readonly int replayerMaxBrightness = 9;

    protected override bool dontDestroyOnLoad => true;

    /// <summary>
    /// Settings are keyed by asset name. Game lights are replaced for each game, while system
    /// lights are filled once.
    /// </summary>
    private readonly Dictionary<string, GoldfingerLightSettings> gameLights = new();
    private readonly Dictionary<string, GoldfingerLightSettings> systemLights = new();
    private string currentGameId = "";
    private int frameCounter = 0;
    private int schema;

    [SerializeField] private PlayableAsset[] patternsPlayableAssets;
    [SerializeField] private CabinetLightAnimationSettings_Colors[] colorAnimationSettings;

    [SerializeField] protected GoldfingerLightCollection[] gamesLightsCollections;
    [SerializeField] protected GoldfingerLightCollection systemLightsCollection;

    [SerializeField] private QuixantLightAdapter quixantAdapter;
    [SerializeField] private GoldfingerLightController goldfingerController;
    [SerializeField] private ReplayerLightController replayerController;

    private AbstractLightController lightController;

    /// <summary>
    /// The pending delayed step of PlaySequence; Play stops it, so a new request cancels the queued
    /// one.
    /// </summary>
    private IEnumerator playSequenceRoutine;

    #endregion

    #region Built-in

    public void Initialize()
    {
        // Repeated calls return here, so the system lights are added only once; adding the same
        // names a second time would throw.
        if (lightController != null)
        {
            return;
        }

        var lightType = Cabinet.HAL.patternlights.getLightController();

        // Maps the reported controller type to the matching serialized backend reference.
        lightController = lightType switch
        {
            IPatternLight.LightControllerType.Quixant => quixantAdapter,
            IPatternLight.LightControllerType.Goldfinger => goldfingerController,
            IPatternLight.LightControllerType.Replayer => replayerController
        };

        lightController.Initialize();
        CabinetLightManager.Instance.Initialize(lightType);

        // The schema must be read before InitializeSystemLights, which passes it to the backend.
        schema = GameTerminal.Instance.BezelLightsSchema;

        InitializeSystemLights();
        logger.PLAYER_DEBUG(LogCategory.LIGHT_CONTROLLER,
            $"Lights initialized: {lightController.GetType()}");
    }

    private void InitializeSystemLights()
    {
        if (systemLightsCollection == null)
        {
            return;
        }

        foreach (var goldfingerLightSettings in systemLightsCollection.LightSettings)
        {
            // Keys are asset names, so two settings with the same name make Add throw
            // ArgumentException.
            systemLights.Add(goldfingerLightSettings.name, goldfingerLightSettings);
        }

        lightController.InitializeSystemLights(schema, systemLights);
    }


    public void InitializeGameLights(string gameName)
    {
        // Asking for the game that is already loaded does nothing and keeps its lights as they
        // are.
        if (systemLightsCollection == null || gamesLightsCollections == null || currentGameId.Equals(gameName))
        {
            return;
        }

        // Clears the previous game's settings and tells the backend to drop them before the new
        // set is registered.
        DestroyGameLights();
        foreach (var lightsCollection in gamesLightsCollections)
        {
            if (!lightsCollection.Id.Equals(gameName))
            {
                continue;
            }

            // Every collection whose Id matches adds its settings, so several matching collections
            // are merged; a repeated name throws.
            foreach (var goldfingerLightSettings in lightsCollection.LightSettings)
            {
                gameLights.Add(goldfingerLightSettings.name, goldfingerLightSettings);
            }
        }

        // Unlike Play, this calls the backend without a null check, so Initialize must have run
        // first.
        lightController.InitializeGameLights(gameLights);
        currentGameId = gameName;
    }

    public void Play(string id)
    {
        var lightSetting = GetLightSettingById(id);
        if (lightSetting == null)
        {
            return;
        }

        // Starting a light that is not already playing first stops every other light, so one
        // pattern shows at a time; playing the current id again skips the stop.
        if (!IsPlaying(id) && lightController != null)
        {
            lightController.StopAll();
        }


        // Any queued second step from PlaySequence is cancelled, so a direct Play overrides a
        // pending sequence.
        if (playSequenceRoutine != null)
        {
            StopCoroutine(playSequenceRoutine);
        }

        lightController?.Play(id, lightSetting);
        logger.PLAYER_DEBUG(LogCategory.LIGHT_CONTROLLER, $"Playing: {id}");
    }

    private GoldfingerLightSettings GetLightSettingById(string id)
    {
        // Game lights are searched first, so a game setting with the same name as a system light
        // wins.
        if (gameLights.TryGetValue(id, out var setting))
        {
            return setting;
        }

        if (systemLights.TryGetValue(id, out setting))
        {
            return setting;
        }

        logger.PLAYER_WARNING(LogCategory.LIGHT_CONTROLLER, "Could not find id: ", id);
        return null;
    }

    /// <summary>
    /// Plays the first light now and the second after duration seconds, unless another Play call
    /// comes in between and cancels the wait.
    /// </summary>
    public void PlaySequence(string firstId, string secondId, float duration)
    {
        Play(firstId);
        playSequenceRoutine = PlaySequenceRoutine(secondId, duration);
        StartCoroutine(playSequenceRoutine);
    }

    /// <summary>
    /// Plays the light now and runs the callback after duration seconds, unless a later Play
    /// cancels the wait.
    /// </summary>
    public void PlaySequence(string id, Action sequenceCallback, float duration)
    {
        Play(id);
        playSequenceRoutine = PlaySequenceRoutine(sequenceCallback, duration);
        StartCoroutine(playSequenceRoutine);
    }

    private IEnumerator PlaySequenceRoutine(string secondId, float duration)
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(duration);

        Play(secondId);
    }

    private IEnumerator PlaySequenceRoutine(Action callback, float duration)
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(duration);

        callback?.Invoke();
    }

    private void FixedUpdate()
    {
        if (!CabinetLightManager.hasInstance)
        {
            return;
        }

        // Fires on the first call and then on every third, because the counter goes 0, reset, 1,
        // 2, 3. With a 0.02 s fixed step the backend receives 0.06 s per update.
        if (frameCounter % FRAME_SKIPPING == 0)
        {
            float deltatime = Time.fixedDeltaTime * FRAME_SKIPPING;

            lightController?.ProcessFrameUpdate(deltatime);
            CabinetLightManager.Instance.ProcessLightsData();
            frameCounter = 0;
        }

        frameCounter++;
    }

    public bool IsPlaying(string id) => lightController != null && lightController.IsPlaying(id);
    public void Stop(string id, float fadeOut = 0, bool callOnEnded = false) => lightController?.Stop(id, fadeOut, callOnEnded);
    public void DestroyGameLights()
    {
        // Also resets currentGameId, so the next InitializeGameLights call reloads even the same
        // game.
        gameLights.Clear();
        currentGameId = "";
        lightController?.DestroyGameLights();
    }

    /// <summary>
    /// A_SOLID_COLOR and the blink patterns use full brightness, and blinks report OFF as the
    /// second value. Other patterns are scaled.
    /// </summary>
    public (float, IPatternLight.LightBrightness) GetGoldfingerBrightness(
        IPatternLight.LightPattern lightPattern,
        IPatternLight.LightBrightness lightBrightness)
    {
        // Scaled case: the step is (0.8 - 0.2) / 2 = 0.3, so brightness value 0 gives 0.8, 1 gives
        // 0.5 and 2 gives 0.2; larger values give dimmer light.
        return lightPattern switch
        {
            IPatternLight.LightPattern.A_SOLID_COLOR =>
                (maxNormalizedBrightness, IPatternLight.LightBrightness.HIGH),

            IPatternLight.LightPattern.FLASHING or IPatternLight.LightPattern.FAST_STROBING =>
                (maxNormalizedBrightness, IPatternLight.LightBrightness.OFF),

            _ => (ConvertToScale((int)lightBrightness, minNormalizedBrightness, maxNormalizedBrightness,
                    goldfingerMaxBrightness),
                lightBrightness)
        };
    }

    public float GetNormalizedGoldfingerSpeed(IPatternLight.LightPattern lightPattern, int speed)
    {
        // Solid and flashing patterns ignore the speed and use 1. Otherwise the step is (1 - 0.3)
        // / 4 = 0.175, so speed 0 gives 1 and speed 4 gives 0.3.
        return lightPattern is IPatternLight.LightPattern.A_SOLID_COLOR or IPatternLight.LightPattern.FLASHING
            ? maxNormalizedSpeed
            : ConvertToScale(speed, minNormalizedSpeed, maxNormalizedSpeed, goldfingerMaxSpeed);
    }

    private float ConvertToScale(int val, float scaledMin, float scaledMax, int maxVal)
    {
        // Linear map where val 0 gives scaledMax and val equal to maxVal gives scaledMin; values
        // outside 0 to maxVal land outside that range, since nothing clamps them.
        float step = (scaledMax - scaledMin) / maxVal;
        return scaledMax - val * step;
    }

    public (float, IPatternLight.LightBrightness) GetReplayerBrightness(
        IPatternLight.LightPattern lightPattern,
        IPatternLight.LightBrightness lightBrightness)
    {
        // Same rules as the Goldfinger version but over nine levels: the step is 0.6 / 9, about
        // 0.067, so value 3 gives 0.6.
        return lightPattern switch
        {
            IPatternLight.LightPattern.A_SOLID_COLOR =>
                (maxNormalizedBrightness, IPatternLight.LightBrightness.HIGH),

            IPatternLight.LightPattern.FLASHING or IPatternLight.LightPattern.FAST_STROBING =>
                (maxNormalizedBrightness, IPatternLight.LightBrightness.OFF),

            _ => (ConvertToScale((int)lightBrightness, minNormalizedBrightness, maxNormalizedBrightness,
                    replayerMaxBrightness),
                lightBrightness)
        };
    }

    public float GetNormalizedReplayerSpeed(IPatternLight.LightPattern lightPattern, int speed)
    {
        // Three levels here: the step is 0.7 / 3, about 0.233, so speed 1 gives about 0.767 and
        // speed 3 gives 0.3.
        return lightPattern is IPatternLight.LightPattern.A_SOLID_COLOR or IPatternLight.LightPattern.FLASHING
            ? maxNormalizedSpeed
            : ConvertToScale(speed, minNormalizedSpeed, maxNormalizedSpeed, replayerMaxSpeed);
    }

    public Color? GetReplayerColor(IPatternLight.LightPattern lightPattern, IPatternLight.LightColor lightColor)
    {
        switch (lightPattern)
        {
            // These multi-colour patterns get no single colour, which the method signals by
            // returning null.
            case IPatternLight.LightPattern.C_CYCLE_ALL_COLORS or IPatternLight.LightPattern.D_FADE_ALL_COLORS
                or IPatternLight.LightPattern.F_GREEN_BLUE or IPatternLight.LightPattern.G_MOVING_RAINBOW
                or IPatternLight.LightPattern.H_MOVING_RAINBOW_SPACED or IPatternLight.LightPattern.I_WHITE_LED_CHASER
                or IPatternLight.LightPattern.J_RAINBOW:
                return null;
        }

        // Orange and yellow share one orange tone on this backend; colours not listed fall back to
        // red.
        return lightColor switch
        {
            IPatternLight.LightColor.RED => Color.red,
            IPatternLight.LightColor.ORANGE or IPatternLight.LightColor.YELLOW => new Color(1, 0.6f, 0),
            IPatternLight.LightColor.GREEN => Color.green,
            IPatternLight.LightColor.CYAN => Color.cyan,
            IPatternLight.LightColor.BLUE => Color.blue,
            IPatternLight.LightColor.PURPLE => Color.magenta,
            _ => Color.red
        };
    }

    public Color? GetGoldfingerColor(IPatternLight.LightPattern lightPattern, IPatternLight.LightColor lightColor)
    {
        switch (lightPattern)
        {
            case IPatternLight.LightPattern.C_CYCLE_ALL_COLORS or IPatternLight.LightPattern.D_FADE_ALL_COLORS
                or IPatternLight.LightPattern.F_GREEN_BLUE or IPatternLight.LightPattern.G_MOVING_RAINBOW
                or IPatternLight.LightPattern.H_MOVING_RAINBOW_SPACED or IPatternLight.LightPattern.I_WHITE_LED_CHASER
                or IPatternLight.LightPattern.J_RAINBOW:
                return null;
        }

        // Differs from the Replayer mapping only in giving yellow its own colour.
        return lightColor switch
        {
            IPatternLight.LightColor.RED => Color.red,
            IPatternLight.LightColor.ORANGE => new Color(1, 0.6f, 0),
            IPatternLight.LightColor.YELLOW => Color.yellow,
            IPatternLight.LightColor.GREEN => Color.green,
            IPatternLight.LightColor.CYAN => Color.cyan,
            IPatternLight.LightColor.BLUE => Color.blue,
            IPatternLight.LightColor.PURPLE => Color.magenta,
            _ => Color.red
        };
    }

    public CabinetLightAnimationSettings_Colors GetAnimationColorSettings(
        IPatternLight.LightColor lightColor)
    {
        // Indexes by the colour's enum value, so the serialized array must be ordered to match; a
        // colour past its length throws IndexOutOfRangeException.
        return colorAnimationSettings[(int) lightColor];
    }

    public PlayableAsset GetPlayableAsset(GoldfingerLightSettings lightSetting)
    {
        // Finds the asset whose name equals the pattern's enum name; returns null when none
        // matches.
        return patternsPlayableAssets.FirstOrDefault(asset => asset.name.Equals(lightSetting.Pattern.ToString()));
    }

    #endregion

    #region Legacy code

    [Obsolete("Use the other Play method signature instead. This is a legacy code supporting the Quixant board. Should not be used anymore.")]
    public void Play(string id, DirectorWrapMode mode = DirectorWrapMode.Hold, double time = 0,
        float fadeIn = 0, float speedMultiplier = 1,
        Action endAction = null)
    {
        // All extra arguments are ignored, so the call behaves exactly like Play(id).
        Play(id);
    }

    [Obsolete("This is a legacy code supporting the Quixant board. Should not be used anymore.")]
    public void StopAll(float fadeOut = 0f, bool includePausedTimelines = false, bool callOnEnded = false) =>
        lightController?.StopAll(fadeOut, includePausedTimelines, callOnEnded);
    #endregion
}
