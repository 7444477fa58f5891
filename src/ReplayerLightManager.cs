/*
 * Manager for the simulated display only. Mixed colors are buffered on the matching lights of one
 * schema. The schema is processed with a callback that copies each light's buffered color to its
 * visual. No brightness, contrast or hue adjustment is applied, and no byte frame is sent to
 * hardware.
 */
using System;
using UnityEngine;

public class ReplayerLightManager : AbstractLightManager
{
    [SerializeField] private CabinetLightsStripesSchema lightsSchema;

    [Obsolete("This is a legacy code for Quixant board support. Returns null intentionally.")]
    public override BezelLightsSettings Settings { get; protected set; }

    public override void Initialize() { }

    public override void UpdateLightsData(LightColorData colorData, int lightID,
        EStripeType stripe)
    {
        // Every light in the stripe whose ID matches gets the data.
        CabinetLogicLight[] lights = lightsSchema.GetStripeLights(stripe);

        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i].ID == lightID)
            {
                lights[i].AddToBuffer(colorData);
            }
        }
    }
    public override void ProcessLightsData()
    {
        // The byte arrays are allocated once and are not written here.
        if (ledLightsBytesArray == null)
        {
            lightsSchema.Initialize(ref ledLightsBytesArray);
        }
        lightsSchema.ProcessLightsData(UpdateLogicLight);
    }

    /// <summary>
    /// Channel and index are ignored; only the visual is updated.
    /// </summary>
    private void UpdateLogicLight(CabinetLogicLight logicLight, int channel, int index)
    {
        logicLight.UpdateVisualLights(logicLight.lightColor);
    }

}
