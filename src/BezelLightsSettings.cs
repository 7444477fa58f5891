/*
 * Serializable group of colour adjustment values exposed through read/write properties:
 * brightness, contrast with its pivot, hue, an RGB pattern, and a flag for applying them to the
 * simulator. Nothing in this class applies the values itself.
 */
using System;
using UnityEngine;

[Serializable]
public class BezelLightsSettings
{
    [SerializeField]
    private float brightness;

    [SerializeField]
    private float contrast;
    public float Brightness { get => brightness; set => brightness = value; }
    public float Contrast { get => contrast; set => contrast = value; }

    /// <summary>
    /// Defaults to the midpoint 0.5, while every other field starts at its type's default value.
    /// </summary>
    [SerializeField]
    private float contrastPivot = 0.5f;
    public float ContrastPivot { get => contrastPivot; set => contrastPivot = value; }

    [SerializeField]
    private float hue;
    public float Hue { get => hue; set => hue = value; }

    [SerializeField]
    private bool applyModificationsToSimulator;
    public bool ApplyModificationsToSimulator { get => applyModificationsToSimulator; set => applyModificationsToSimulator = value; }


    [SerializeField]
    private ERGBPattern rgbPattern;
    public ERGBPattern RgbPattern { get => rgbPattern; set => rgbPattern = value; }
}
