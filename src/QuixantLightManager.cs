/*
 * Light manager that turns buffered per-light colors into LED byte frames. Initialize takes the
 * schema index from the game terminal and loads persisted settings from the cabinet model;
 * SaveSettings writes them back. UpdateLightsData buffers mixed colors on the matching logic
 * lights of the selected schema. ProcessLightsData then picks a byte-order writer from the
 * settings' RGB pattern, allocates the byte arrays once, and lets the schema call that writer with
 * each light's channel and byte index. It then hands the frame to the HAL lights device. Each
 * writer adjusts brightness, contrast and hue, stores three bytes, and can update the simulator
 * preview.
 */
using System;
using System.Collections.Generic;
using com.telbeno.cabinet;
using UnityEngine;

public class QuixantLightManager : AbstractLightManager
{
    /// <summary>
    /// Serialized through its backing field; Initialize replaces it when valid persisted settings
    /// exist.
    /// </summary>
    [field: SerializeField] public override BezelLightsSettings Settings { get; protected set; }

    [SerializeField] private List<CabinetLightsStripesSchema> definitions;

    /// <summary>
    /// Index into definitions, 0 unless the terminal supplies one; it must be within the list or
    /// currentDefinition throws.
    /// </summary>
    private int schema;

    private CabinetLightsStripesSchema currentDefinition => definitions[schema];

    /// <summary>
    /// Starts as NONE and the delegate starts null, so the first ProcessLightsData always chooses a
    /// writer.
    /// </summary>
    private ERGBPattern currentPattern = ERGBPattern.NONE;

    /// <summary>
    /// Called with the light, its output channel and the byte index of its first color byte; every
    /// writer fills three consecutive bytes from that index.
    /// </summary>
    private Action<CabinetLogicLight, int, int> onAssignPattern;

    /// <summary>
    /// Reused preview color; only r, g and b are copied into it, so alpha keeps its default.
    /// </summary>
    private Color cachedColor;

    public override void Initialize()
    {
        // Without a terminal instance the schema index keeps its current value.
        if (GameTerminal.Instance != null)
        {
            schema = GameTerminal.Instance.BezelLightsSchema;
        }

        // An empty string or a failed deserialization leaves the serialized Settings in place.
        string defaultSettings = Cabinet.model.bezelLightsSettings.Value;

        if (!string.IsNullOrEmpty(defaultSettings))
        {
            BezelLightsSettings defaultBezelLightsSettings = PulltabsUtility.Deserialize<BezelLightsSettings>(defaultSettings, false, PulltabsUtility.ESerializer.UTF8Json);

            if (defaultBezelLightsSettings != null)
            {
                Settings = defaultBezelLightsSettings;
            }
        }
    }

    public override void SaveSettings()
    {
        // With no settings, the stored value is left untouched.
        if (Settings != null)
        {
            Cabinet.model.bezelLightsSettings.Value = PulltabsUtility.Serialize<BezelLightsSettings>(Settings, false, PulltabsUtility.ESerializer.UTF8Json);
        }
    }

    public override void UpdateLightsData(LightColorData colorData, int lightID,
        EStripeType stripe)
    {
        // Linear scan over the stripe; every light whose ID matches receives the data, including
        // duplicates.
        CabinetLogicLight[] lights = currentDefinition.GetStripeLights(stripe);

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
        // Chooses the writer again only when the configured pattern differs from the last one
        // applied, so a settings change takes effect on the next process.
        if (currentPattern != Settings.RgbPattern || onAssignPattern == null)
        {
            SetStripeLightPattern(Settings.RgbPattern);
        }

        // The inherited byte arrays are allocated once by the schema, which receives them by ref.
        if (ledLightsBytesArray == null)
        {
            currentDefinition.Initialize(ref ledLightsBytesArray);
        }

        // The schema invokes onAssignPattern with each light's channel and byte offset.
        currentDefinition.ProcessLightsData(onAssignPattern);

        // A frame is only sent when the HAL exposes a lights device.
        if (Cabinet.HAL.lights != null)
            Cabinet.HAL.lights.writeFrame(ref ledLightsBytesArray);
    }

    /// <summary>
    /// Called with the correct pattern depending on the setter value
    /// </summary>
    private void SetStripeLightPattern(ERGBPattern pattern)
    {
        switch (pattern)
        {
            case ERGBPattern.RGB:
                onAssignPattern = AssignRGB;
                break;
            case ERGBPattern.RBG:
                onAssignPattern = AssignRBG;
                break;
            case ERGBPattern.GRB:
                onAssignPattern = AssignGRB;
                break;
            case ERGBPattern.GBR:
                onAssignPattern = AssignGBR;
                break;
            case ERGBPattern.BRG:
                onAssignPattern = AssignBRG;
                break;
            case ERGBPattern.BGR:
                onAssignPattern = AssignBGR;
                break;
            // Values without a case use the RGB writer.
            default:
                onAssignPattern = AssignRGB;
                currentPattern = ERGBPattern.RGB;
                break;
        }

        // Recording the requested pattern stops the check in ProcessLightsData from rebuilding the
        // delegate every frame.
        currentPattern = pattern;
    }

    private void AssignRGB(
        CabinetLogicLight light, int channel, int index)
    {
        (byte r, byte g, byte b, Color color) = ConvertLightColor(light);
        // Bytes are stored in red, green, blue order from index.
        ledLightsBytesArray[channel][index] = r;
        ledLightsBytesArray[channel][index + 1] = g;
        ledLightsBytesArray[channel][index + 2] = b;

        // UpdateVisualLights is inherited and gates the preview update.
        if (UpdateVisualLights)
        {
            // The preview shows the brightness, contrast and hue adjusted color when enabled,
            // otherwise the raw buffered color.
            Color visualColor = Settings.ApplyModificationsToSimulator ?
                color :
                light.lightColor;
            cachedColor.r = visualColor.r;
            cachedColor.g = visualColor.g;
            cachedColor.b = visualColor.b;
            light.UpdateVisualLights(cachedColor);
        }
    }

    private void AssignRBG(
        CabinetLogicLight light, int channel, int index)
    {
        (byte r, byte g, byte b, Color color) = ConvertLightColor(light);
        // Green and blue swap places. The preview color is permuted the same way as the bytes.
        ledLightsBytesArray[channel][index] = r;
        ledLightsBytesArray[channel][index + 1] = b;
        ledLightsBytesArray[channel][index + 2] = g;

        if (UpdateVisualLights)
        {
            Color visualColor = Settings.ApplyModificationsToSimulator ?
                color :
                light.lightColor;
            light.UpdateVisualLights(new Color(
                visualColor.r, visualColor.b, visualColor.g));
        }
    }

    private void
        AssignGRB(CabinetLogicLight light, int channel, int index)
    {
        (byte r, byte g, byte b, Color color) = ConvertLightColor(light);
        // Green comes first, then red, then blue; the preview follows the same order.
        ledLightsBytesArray[channel][index] = g;
        ledLightsBytesArray[channel][index + 1] = r;
        ledLightsBytesArray[channel][index + 2] = b;

        if (UpdateVisualLights)
        {
            Color visualColor = Settings.ApplyModificationsToSimulator ?
                color :
                light.lightColor;

            light.UpdateVisualLights(new Color(
                visualColor.g, visualColor.r, visualColor.b));
        }
    }

    private void
        AssignGBR(CabinetLogicLight light, int channel, int index)
    {
        (byte r, byte g, byte b, Color color) = ConvertLightColor(light);
        // Order is green, blue, red, for both bytes and preview.
        ledLightsBytesArray[channel][index] = g;
        ledLightsBytesArray[channel][index + 1] = b;
        ledLightsBytesArray[channel][index + 2] = r;

        if (UpdateVisualLights)
        {
            Color visualColor = Settings.ApplyModificationsToSimulator ?
                color :
                light.lightColor;
            light.UpdateVisualLights(new Color(
                visualColor.g, visualColor.b, visualColor.r));
        }
    }

    private void
        AssignBGR(CabinetLogicLight light, int channel, int index)
    {
        (byte r, byte g, byte b, Color color) = ConvertLightColor(light);
        // Order is blue, green, red, for both bytes and preview.
        ledLightsBytesArray[channel][index] = b;
        ledLightsBytesArray[channel][index + 1] = g;
        ledLightsBytesArray[channel][index + 2] = r;

        if (UpdateVisualLights)
        {
            Color visualColor = Settings.ApplyModificationsToSimulator ?
                color :
                light.lightColor;

            light.UpdateVisualLights(new Color(
                visualColor.b, visualColor.g, visualColor.r));
        }
    }

    private void
        AssignBRG(CabinetLogicLight light, int channel, int index)
    {
        (byte r, byte g, byte b, Color color) = ConvertLightColor(light);
        // Order is blue, red, green, for both bytes and preview.
        ledLightsBytesArray[channel][index] = b;
        ledLightsBytesArray[channel][index + 1] = r;
        ledLightsBytesArray[channel][index + 2] = g;

        if (UpdateVisualLights)
        {
            Color visualColor = Settings.ApplyModificationsToSimulator ?
                color :
                light.lightColor;
            light.UpdateVisualLights(new Color(
                visualColor.b, visualColor.r, visualColor.g));
        }
    }

    /// <summary>
    /// Applies the settings' brightness, contrast, pivot and hue, converts the result from gamma to
    /// linear space, and scales it to 0 to 255 with a truncating cast. Example: a linear channel of
    /// 0.5 becomes 127. It also returns the adjusted gamma-space color for the preview.
    /// </summary>
    private (byte R, byte G, byte B, Color normalized) ConvertLightColor(CabinetLogicLight
        logicLight)
    {
        Color newColor = CabinetLightHelper.ApplyContrastBrightnessHue(
            Settings.Brightness,
            Settings.Contrast,
            Settings.ContrastPivot,
            Settings.Hue,
            logicLight.lightColor);

        return ((byte)(newColor.linear.r * 255), (byte)(newColor.linear.g * 255),
            (byte)(newColor.linear.b * 255), newColor);
    }
}
