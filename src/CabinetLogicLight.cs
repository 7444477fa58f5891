/*
 * Logic light that collects colour samples during a frame and resolves them into a single colour.
 * ProcessBuffer picks the top-priority override, or else blends the other samples in arrival
 * order. It then quantises the result, raises OnColorChanged and empties the buffer.
 * UpdateVisualLights separately paints the configured meshes.
 */
using Scriptable.Events;
using System.Collections.Generic;
using UnityEngine;

public class CabinetLogicLight : MonoBehaviour
{
    // light id used to match the incoming per-light data
    [field: SerializeField] public int ID { get; private set; }
    [SerializeField] private SetMeshColor[] lightMeshes;
    /// <summary>
    /// Created on first use.
    /// </summary>
    private List<LightColorData> lightColorDataBuffer {
        get {
            if (lazyList == null)
            {
                lazyList = new List<LightColorData>();
            }

            return lazyList;
        }
    }
    public Color lightColor => color; 
    public UnityColorEvent OnColorChanged;

    private List<LightColorData> lazyList;
    private Color color;

    public void AddToBuffer(LightColorData lightColorData)
    {
        lightColorDataBuffer.Add(lightColorData);
    }

    public void ProcessBuffer()
    {
        var incomingDataCount = lightColorDataBuffer.Count;
        // With no buffered samples the light resolves to black.
        color = Color.black;

        if (incomingDataCount > 0)
        {
            int highestPriorityOverrideIndex = -1;
            int lastPriority = 0;
            Color accumulated = Color.black;

            for (int dataIndex = 0; dataIndex < incomingDataCount; dataIndex++)
            {
                LightColorData curr = lightColorDataBuffer[dataIndex];

                // The test uses >=, so among equal priorities the later override wins. Because
                // lastPriority starts at 0, overrides with negative priority, or with lower
                // priority than one already seen, fall through to the switch and are ignored.
                if(curr.mode == ELightMode.Override && curr.overridePriority >= lastPriority)
                {
                    lastPriority = curr.overridePriority;
                    highestPriorityOverrideIndex = dataIndex;
                    continue;
                }

                // Blending starts from black, in arrival order. For example, Add (0.4, 0, 0) then
                // Screen (0.5, 0.5, 0.5) gives red 0.7 and green 0.5, while a leading Multiply
                // stays black.
                switch (curr.mode)
                {
                    case ELightMode.Add:
                        CabinetLightHelper.Add(ref accumulated, ref curr.color);
                        break;
                    case ELightMode.Multiply:
                        CabinetLightHelper.Multiply(ref accumulated, ref curr.color);
                        break;
                    case ELightMode.Screen:
                        CabinetLightHelper.Screen(ref accumulated, ref curr.color);
                        break;
                    case ELightMode.Average:
                        CabinetLightHelper.Average(ref accumulated, ref curr.color);
                        break;
                }
            }

            if(highestPriorityOverrideIndex != -1)
            {
                // An override replaces the blended result completely.
                color = lightColorDataBuffer[highestPriorityOverrideIndex].color;
            }
            else
            {
                color = accumulated;
            }

            // Samples must be re-sent every frame, because the buffer is emptied here.
            lightColorDataBuffer.Clear();
        }

        // HEX colors are used, we need to normalize color in the same way
        CabinetLightHelper.RemapColor(ref color);
        // Fires on every call, even when the colour has not changed.
        OnColorChanged?.Invoke(color);
    }

    public void UpdateVisualLights(Color color)
    {
        // it's possible that there are no lights configured in the level we are testing
        if (lightMeshes != null)
        {
            for (int i = 0; i < lightMeshes.Length; i++)
            {
                lightMeshes[i].SetColor(color);
            }
        }
    }
}
