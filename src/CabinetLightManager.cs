/*
 * Scene singleton that chooses one board-specific light manager at initialisation and forwards
 * light data, processing and saving to it. Senders call UpdateLightData each frame, and
 * ProcessLightsData then resolves the buffered data. Every forwarding call is a no-op until
 * Initialize has chosen a manager. It runs in edit mode as well, so enable and disable in the
 * editor also move the static instance.
 */
using com.telbeno.common.log;
using UnityEngine;
using NaughtyAttributes;

[ExecuteInEditMode]
public class CabinetLightManager: MonoBehaviour
{
    private const string TEST_GROUP_NAME = "Editor only test";
    public enum LightBoard
    {
        Quixant,
        Goldfinger,
        Replayer
    }

    static CabinetLightManager instance;
    public static bool hasInstance => instance != null;
    /// <summary>
    /// Falls back to a scene search when no instance is registered. This can still return null.
    /// </summary>
    public static CabinetLightManager Instance
    {
        get {
            if (instance == null)
            {
                instance = FindObjectOfType<CabinetLightManager>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Throws if read before Initialize, because no manager has been chosen yet.
    /// </summary>
    public BezelLightsSettings settings => lightsManager.Settings;
    /// <summary>
    /// Copied into the chosen manager only inside Initialize, so it must be set before that call.
    /// </summary>
    public bool updateVisualLights { get; set; }

    [SerializeField] private QuixantLightManager quixantManager;
    [SerializeField] private GoldfingerLightManager goldfingerManager;
    [SerializeField] private ReplayerLightManager replayerManager;
    private AbstractLightManager lightsManager;

    [SerializeField, Header(TEST_GROUP_NAME)] private LightBoard editorLightBoard;
    [SerializeField] private bool editorTest;

    void Awake()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<CabinetLightManager>();
        }
    }

    public void Initialize(IPatternLight.LightControllerType controllerType)
    {
        // The first call wins. Later calls are ignored, even with a different controller type.
        if(lightsManager != null)
        {
            return;
        }

        // A controller type not listed here makes the switch expression throw.
        lightsManager = controllerType switch
        {
            IPatternLight.LightControllerType.Quixant => quixantManager,
            IPatternLight.LightControllerType.Goldfinger => goldfingerManager,
            IPatternLight.LightControllerType.Replayer => replayerManager,
        };
        lightsManager.UpdateVisualLights = updateVisualLights;
        lightsManager.Initialize();
    }

    private void OnEnable()
    {
        // The most recently enabled manager replaces any earlier one as the singleton.
        instance = this;
    }

    private void OnDisable()
    {
        instance = null;
    }

    public void SaveSettings()
    {
        lightsManager?.SaveSettings();
    }

    public void UpdateLightData(LightColorData colorData, int lightID, EStripeType stripe)
    {
        lightsManager?.UpdateLightsData(colorData, lightID, stripe);
    }

    public void ProcessLightsData()
    {
        lightsManager?.ProcessLightsData();
    }
}
