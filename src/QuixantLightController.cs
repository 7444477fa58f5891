/*
 * Keeps two groups of pooled light data senders, one for system lights and one for game lights.
 * Each group holds its setups in a list for ordered per-frame updates and in a dictionary keyed by
 * id for lookup. A setup is created by spawning a sender from the attached PoolManager, giving it
 * the playable asset and the current schema definition, and wrapping its transform in a
 * CabinetLightTimelineSetup. Fade-outs run as coroutines tracked on each setup. Initialize must be
 * called first, and InitializeSystemLights before any setup is added.
 */
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using com.telbeno.common.log;
using QuavoVia.Pool;
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PoolManager))]
public class QuixantLightController : MonoBehaviour
{
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(QuixantLightController));

    /// <summary>
    /// Suffix for each sender's GameObject name; for example, an asset named Idle produces
    /// Idle_LightDataSender.
    /// </summary>
    private const string lightDataSenderName = "_LightDataSender";

    /// <summary>
    /// This field is only checked for null: IsPlaying, Stop and StopAll return early when it is
    /// unassigned.
    /// </summary>
    [SerializeField]
    private BezelLightsCollection systemBezelLights;
    [SerializeField]
    private BezelLightsSchemaCollection bezelLightsSchemaCollection;

    /// <summary>
    /// Index into schemasDefinitions applied to every sender created afterwards; changing it does
    /// not update senders that already exist.
    /// </summary>
    private int schema;

    private List<CabinetLightDataSender> gameLightDataSendersList = new List<CabinetLightDataSender>();
    private List<CabinetLightTimelineSetup> gameLightSetupList = new List<CabinetLightTimelineSetup>();
    private Dictionary<string, CabinetLightTimelineSetup> gameLightSetupDict = new Dictionary<string, CabinetLightTimelineSetup>();

    private List<CabinetLightDataSender> systemLightDataSenderList = new List<CabinetLightDataSender>();
    private List<CabinetLightTimelineSetup> systemLightSetupList = new List<CabinetLightTimelineSetup>();
    private Dictionary<string, CabinetLightTimelineSetup> systemLightSetupDict = new Dictionary<string, CabinetLightTimelineSetup>();

    private PoolManager dataLightSenderPoolManager;

    public void Initialize()
    {
        dataLightSenderPoolManager = GetComponent<PoolManager>();
    }

    public void InitializeSystemLights(int schema)
    {
        this.schema = schema;
    }

    public void InitializeGameLights()
    {
        DestroyGameLights();
    }

    public void AddSystemLightSetup(PlayableAsset asset, string customName = null)
    {
        AddLightSetup(asset, ref systemLightDataSenderList, ref systemLightSetupList, ref systemLightSetupDict, customName);
    }

    public void AddGameLightSetup(PlayableAsset asset, string customName = null)
    {
        AddLightSetup(asset, ref gameLightDataSendersList, ref gameLightSetupList, ref gameLightSetupDict, customName);
    }

    /// <summary>
    /// The id is customName when given, otherwise the asset name. A duplicate id within the same
    /// group makes Dictionary.Add throw after the sender and the list entry have already been
    /// added.
    /// </summary>
    private void AddLightSetup(PlayableAsset asset, ref List<CabinetLightDataSender> dataSenderList, ref List<CabinetLightTimelineSetup> setupList, ref Dictionary<string, CabinetLightTimelineSetup> setupDict, string customName = null)
    {
        var lightSetup = CreateCabinetLightTimeline(asset, dataSenderList, dataLightSenderPoolManager, customName);

        setupList.Add(lightSetup);

        var id = customName ?? asset.name;
        setupDict.Add(id, lightSetup);
    }

    private CabinetLightTimelineSetup CreateCabinetLightTimeline(PlayableAsset animationAsset, List<CabinetLightDataSender> lightDataSenderList, PoolManager poolManager, string customName = null)
    {
        // Senders are parented under this controller and start at full intensity, 1.
        var lightDataSender = poolManager.Spawn(Vector3.zero, Quaternion.identity, transform) as CabinetLightDataSender;
        lightDataSender.LightIntensity = 1f;

        var senderName = customName ?? animationAsset.name;
        lightDataSender.name = $"{senderName}{lightDataSenderName}";
        lightDataSenderList.Add(lightDataSender);

        lightDataSender.Director.playableAsset = animationAsset;
        lightDataSender.schemaDefinition = bezelLightsSchemaCollection.schemasDefinitions[schema];

        CabinetLightTimelineSetup setup = new CabinetLightTimelineSetup();
        setup.Initialize(lightDataSender.transform);

        return setup;
    }

    public CabinetLightTimelineSetup GetSetup(string id)
    {
        // Game lights are searched before system lights, so a game id that matches a system id
        // takes precedence.
        if (gameLightSetupDict.TryGetValue(id, out var game))
        {
            return game;
        }

        if (systemLightSetupDict.TryGetValue(id, out var system))
        {
            return system;
        }

        // Unknown ids log a warning and return null, which TryGetTimelineSetup turns into false.
        logger.PLAYER_WARNING(GameLogCategory.INFRA, "Could not find id:", id);
        return null;
    }

    private bool TryGetTimelineSetup(string id, out CabinetLightTimelineSetup setup)
    {
        setup = GetSetup(id);

        return (setup != null);
    }

    public void Play(string id, float brightness, float speed, Color? color, GoldfingerLightSettings lightSetting)
    {
        if (!TryGetTimelineSetup(id, out var setup))
        {
            return;
        }

        // Stops a pending fade. Clearing fadeRoutine also makes that fade's curve callback stop
        // writing intensity, because the callback compares fadeRoutine against the routine it
        // captured.
        if (setup.fadeRoutine != null)
        {
            StopCoroutine(setup.fadeRoutine);
            setup.fadeRoutine = null;
        }

        setup.LightIntensity = brightness;
        setup.DataSender.ColorOverride = color;
        var animationSettings = Singleton<CabinetLightController>.Instance.GetAnimationColorSettings(lightSetting.Color);
        setup.DataSender.SetAnimationColorOverride(lightSetting.Pattern, animationSettings);

        // Restarts the timeline in loop mode from time 0, using the speed passed in.
        setup.Play(DirectorWrapMode.Loop, 0, speed, null);
    }

    public void ProcessFrameUpdate(float deltaTime)
    {
        // System lights are advanced before game lights on every frame.
        for (int i = 0; i < systemLightSetupList.Count; i++)
        {
            systemLightSetupList[i].Update(deltaTime);
        }

        for (int i = 0; i < gameLightSetupList.Count; i++)
        {
            gameLightSetupList[i].Update(deltaTime);
        }
    }

    public bool IsPlaying(string id)
    {
        if (systemBezelLights == null)
        {
            return false;
        }

        if (!TryGetTimelineSetup(id, out var setup))
        {
            return false;
        }

        return setup.IsPlaying;
    }

    public void Stop(string id, float fadeOut = 0f, bool callOnEnded = false)
    {
        logger.PLAYER_WARNING(GameLogCategory.INFRA, "Called Stop light method for: ", id);

        if (systemBezelLights == null)
        {
            return;
        }

        if (!TryGetTimelineSetup(id, out var setup))
        {
            return;
        }

        // A negative fade is treated as zero and takes the immediate-stop branch.
        fadeOut = Mathf.Max(0f, fadeOut);

        if (fadeOut > 0f)
        {
            if (setup.fadeRoutine != null)
            {
                StopCoroutine(setup.fadeRoutine);
            }

            // Storing the new routine before starting it makes any earlier curve callback see a
            // different routine and stop changing intensity.
            setup.fadeRoutine = StopFadeOut(setup, fadeOut, callOnEnded);
            StartCoroutine(setup.fadeRoutine);
        }
        else
        {
            setup.Stop(callOnEnded);
        }
    }

    public void StopAll(float fadeOut = 0, bool includePausedTimelines = false, bool callOnEnded = false, bool log = false)
    {
        if (log)
        {
            logger.PLAYER_WARNING(GameLogCategory.INFRA, "Called Stop all light method.");
        }

        if (systemBezelLights == null)
        {
            return;
        }

        fadeOut = Mathf.Max(0f, fadeOut);

        for (int i = 0; i < gameLightSetupList.Count; i++)
        {
            var setup = gameLightSetupList[i];

            // Setups that are not playing are skipped unless includePausedTimelines is set.
            if (!setup.IsPlaying && !includePausedTimelines)
            {
                continue;
            }

            if (fadeOut > 0f)
            {
                if (setup.fadeRoutine != null)
                {
                    StopCoroutine(setup.fadeRoutine);
                }

                setup.fadeRoutine = StopFadeOut(setup, fadeOut, callOnEnded);
                StartCoroutine(setup.fadeRoutine);
            }
            else
            {
                setup.Stop(callOnEnded);
            }
        }

        for (int i = 0; i < systemLightSetupList.Count; i++)
        {
            var setup = systemLightSetupList[i];

            if (!setup.IsPlaying && !includePausedTimelines)
            {
                continue;
            }

            if (fadeOut > 0f)
            {
                if (setup.fadeRoutine != null)
                {
                    StopCoroutine(setup.fadeRoutine);
                }

                setup.fadeRoutine = StopFadeOut(setup, fadeOut, callOnEnded);
                StartCoroutine(setup.fadeRoutine);
            }
            else
            {
                setup.Stop(callOnEnded);
            }
        }
    }

    public void DestroyGameLights()
    {
        gameLightSetupDict.Clear();
        gameLightSetupList.Clear();

        // Senders are returned to the pool after both lookups are cleared. System lights are not
        // touched.
        for (int i = 0; i < gameLightDataSendersList.Count; i++)
        {
            dataLightSenderPoolManager.Despawn(gameLightDataSendersList[i]);
        }

        gameLightDataSendersList.Clear();
    }

    private IEnumerator StopFadeOut(CabinetLightTimelineSetup setup, float fadeDuration, bool callOnEnded = false)
    {
        // Captures the starting intensity and this routine's identity. The curve then lerps
        // intensity from that value toward 0 as t goes from 0 to 1.
        var lightIntensity = setup.LightIntensity;
        var routine = setup.fadeRoutine;

        // The curve runs as its own coroutine, so stopping StopFadeOut does not stop it; the
        // identity check is what silences it.
        StartCoroutine(CoroutineUtility.CurveRoutine(fadeDuration, (t, v) => 
        {
            if (setup.fadeRoutine != routine)
            {
                return;
            }

            setup.LightIntensity = Mathf.Lerp(lightIntensity, 0f, t);
        }));

        // Waits the full fade duration independently of the curve, then stops the timeline and
        // restores intensity to 1 for the next Play.
        yield return YieldInstructionUtility.RequestWaitForSeconds(fadeDuration);

        setup.Stop(callOnEnded);
        setup.LightIntensity = 1f;
    }
}
