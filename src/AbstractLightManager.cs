using UnityEngine;

public abstract class AbstractLightManager : MonoBehaviour
{
    [field: SerializeField]
    public bool UpdateVisualLights { get; set; }

    protected byte[][] ledLightsBytesArray;

    public abstract BezelLightsSettings Settings { get; protected set; }

    public abstract void Initialize();

    public virtual void SaveSettings()
    {
        // Empty. To be overridden by subclasses
    }

    /// <summary>
    /// Called from CabinetLightController.FixedUpdate every third fixed step.
    /// </summary>
    public abstract void ProcessLightsData();

    public virtual void UpdateLightsData(LightColorData colorData, int lightID, EStripeType stripe)
    {
        // Empty. To be overridden by subclasses
    }
}
