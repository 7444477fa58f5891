/*
 * Groups the five bezel stripes of logic lights by hardware channel and sizes the per-channel LED
 * byte buffers. Initialize must run once before ProcessLightsData, because it fills the channel
 * lists that ProcessLightsData walks. ProcessLightsData has each light resolve its buffered colour
 * and then hands it to a callback together with its channel and byte offset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CabinetLightsStripesSchema : MonoBehaviour
{
    /// <summary>
    /// Stripes assigned to a channel number of 4 or higher are never collected.
    /// </summary>
    private const int channels = 4; 
    
    [SerializeField] private BezelLightsSchemaDefinition schemaDefinition;

    [field: SerializeField] public CabinetLogicLight[] topLights { get; private set; }
    [field: SerializeField] public CabinetLogicLight[] leftLights { get; private set; }
    [field: SerializeField] public CabinetLogicLight[] bottomLights { get; private set; }
    [field: SerializeField] public CabinetLogicLight[] rightLights { get; private set; }
    [field: SerializeField] public CabinetLogicLight[] bellyLights { get; private set; }

    private List<CabinetLogicLight[]> allLights = new(channels);
    private Dictionary<int, List<CabinetLogicLight>> lightsByChannel = new();

    public void Initialize(ref byte[][] ledLightsBytesArray)
    {
        // The order top, left, bottom, right, belly must match allStripes below, because both
        // lists are indexed by the same stripeId.
        allLights.Add(topLights);
        allLights.Add(leftLights);
        allLights.Add(bottomLights);
        allLights.Add(rightLights);
        allLights.Add(bellyLights);

        var allStripes = new BezelLightsSchemaDefinition.StripeDefinition[]
        {
            schemaDefinition.top,
            schemaDefinition.left,
            schemaDefinition.bottom,
            schemaDefinition.right,
            schemaDefinition.belly
        };

        // Within a channel, lights follow stripe order. For example, top (10 lights) and left (8
        // lights) on channel 0 give an 18-light list.
        for (int channelId = 0; channelId < channels; channelId++)
        {
            for (int stripeId = 0; stripeId < allStripes.Length; stripeId++)
            {
                if ((int)allStripes[stripeId].channel == channelId)
                {
                    if (!lightsByChannel.ContainsKey(channelId))
                    {
                        lightsByChannel.Add(channelId, new List<CabinetLogicLight>());
                    }

                    // Each call appends again, so a second Initialize would duplicate every light.
                    lightsByChannel[channelId].AddRange(allLights[stripeId]);
                }
            }
        }

        // The array is sized by the number of channels in use but indexed by channel id. The ids
        // in use must therefore run from 0 with no gaps.
        ledLightsBytesArray = new byte[lightsByChannel.Keys.Count][];
        foreach(var entry in lightsByChannel)
        {
            // Three bytes per light, so the 18-light example needs 54 bytes.
            ledLightsBytesArray[entry.Key] = new byte[entry.Value.Count * 3];
        }
    }
    
    public CabinetLogicLight[] GetStripeLights(EStripeType stripeType)
    {
        return stripeType switch
        {
            EStripeType.Top => topLights,
            EStripeType.Bottom => bottomLights,
            EStripeType.Left => leftLights,
            EStripeType.Right => rightLights,
            EStripeType.Belly => bellyLights,
            _ => null,
        };
    }
    
    public void ProcessLightsData(Action<CabinetLogicLight, int, int> assignPattern)
    {
        foreach (var entry in lightsByChannel)
        {
            var channel = entry.Key;
            for (int lightId = 0; lightId < entry.Value.Count; lightId++)
            {  
                var logicLight = entry.Value[lightId];
                logicLight.ProcessBuffer();

                // Passes the light's byte offset in its channel buffer. For example, the third
                // light gets offset 6.
                assignPattern(logicLight, channel, lightId * 3);
            }
        }
    }
}
