/*
 * Light manager that routes light data into the logic lights of a stripe schema and paints their
 * meshes with the resolved colours. UpdateLightsData buffers the samples, and ProcessLightsData
 * resolves them once per frame.
 */
using System;
using UnityEngine;

public class GoldfingerLightManager : AbstractLightManager
{
    [SerializeField] private CabinetLightsStripesSchema lightsSchema;

    [Obsolete("This is a legacy code for Quixant board support. Returns null intentionally.")]
    public override BezelLightsSettings Settings { get; protected set; } = null; // returns null by design

    public override void Initialize()
    {
        
    }

    public override void UpdateLightsData(LightColorData colorData, int lightID, EStripeType stripe)
    {
        // The stripe must be one of the five the schema knows, because an unknown stripe yields
        // null here.
        var lightsFromThisStripe = lightsSchema.GetStripeLights(stripe);
        // Every light on the stripe with a matching ID receives the sample, duplicates included.
        for (int i = 0; i < lightsFromThisStripe.Length; i++) { 
            if(lightsFromThisStripe[i].ID == lightID)
                lightsFromThisStripe[i].AddToBuffer(colorData);
        }
    }

    public override void ProcessLightsData()
    {
        // The schema is set up lazily on the first processing call, and only once, since a second
        // Initialize would duplicate lights.
        if (ledLightsBytesArray == null)
        {
            lightsSchema.Initialize(ref ledLightsBytesArray);
        }
        lightsSchema.ProcessLightsData(UpdateLogicLight);
    }

    /// <summary>
    /// Channel and index are not used here; only the light's resolved colour is painted.
    /// </summary>
    private void UpdateLogicLight(CabinetLogicLight logicLight, int channel, int index)
    {
        logicLight.UpdateVisualLights(logicLight.lightColor);
    }
}
