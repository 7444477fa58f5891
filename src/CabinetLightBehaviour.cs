/*
 * Computes one color per bound light for a single timeline clip. Every serialized setting is read
 * through a property that prefers the matching override asset when one is assigned. Update must
 * run before EvaluateClipTime so the color buffer matches the binding's light count.
 * EvaluateClipTime fills and returns that same buffer on every call. In animated mode it offsets,
 * scales and remaps time, limits work to a percentage range of lights and gives each index its own
 * delayed time. In non-animated mode it paints either a gradient across the lights or one flat
 * color.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

/// <summary>
/// A behaviour that is attached to a playable
/// </summary>
[Serializable]
public class CabinetLightBehaviour : PlayableBehaviour
{
    /// <summary>
    /// Set by the track to the clip duration times its time scale; the mixer divides playable time
    /// by it, so EvaluateClipTime receives time normalized to the clip length.
    /// </summary>
    public double clipDuration;

    // Colors Settings

    [SerializeField] float colorCurveTimeMultiplier = 1;

    [SerializeField] AnimationCurve colorCurve = AnimationCurve.Linear(0, 0, 1, 1);

    [SerializeField] Gradient colorGradiente = new Gradient();

    [SerializeField] bool fixedAnimationUseGradient;

    /// <summary>
    /// When assigned, the color properties below read from this asset instead of the three inline
    /// color fields; SetColorsOverride(null) returns to the inline fields.
    /// </summary>
    [SerializeField] CabinetLightAnimationSettings_Colors colorsOverride;

    public void SetColorsOverride(CabinetLightAnimationSettings_Colors colorSettings)
    {
        colorsOverride = colorSettings;
    }

    // Iteration Settings
    [SerializeField] float each = 1;

    [SerializeField] float eachOffset = 1;

    [SerializeField] bool useSpaceBeween;

    [SerializeField] float eachSpaceBetween;

    [SerializeField] CabinetLightAnimationSettings_Iteration iterationOverride;


    // Timing Settings
    [SerializeField] float delay = 1;

    [SerializeField] bool useFixedTime;

    [SerializeField] float fixedTime;

    [SerializeField] float timeOffset;

    [SerializeField] float timeMultiplier = 1;

    [SerializeField] bool animated = true;

    [SerializeField] Color color = Color.white;

    [SerializeField] AnimationCurve timeRemapCurve = AnimationCurve.Linear(0, 0, 1, 1);

    [SerializeField] CabinetLightAnimationSettings_Timing timingOverride;


    // Range Settings
    [SerializeField] float startRange;

    [SerializeField] float endRange = 100;

    [SerializeField] bool reversed;

    [SerializeField] CabinetLightAnimationSettings_Range rangeOverride;


    // Color Functions
    float ColorCurveTimeMultiplier => colorsOverride != null ? colorsOverride.ColorCurveTimeMultiplier : colorCurveTimeMultiplier;
    /// <summary>
    /// Unity's overloaded null check treats a destroyed override asset as null, so the inline field
    /// is used again.
    /// </summary>
    AnimationCurve ColorCurve => colorsOverride != null ? colorsOverride.ColorCurve : colorCurve;
    Gradient ColorGradient => colorsOverride != null ? colorsOverride.ColorGradient : colorGradiente;

    // Iteration Functions
    float Each => iterationOverride != null ? iterationOverride.Each : each;
    float EachOffset => iterationOverride != null ? iterationOverride.EachOffset : eachOffset;
    bool UseSpaceBeween => iterationOverride != null ? iterationOverride.UseSpaceBeween : useSpaceBeween;
    float EachSpaceBetween => iterationOverride != null ? iterationOverride.EachSpaceBetween : eachSpaceBetween;

    // Timing Functions
    float Delay => timingOverride != null ? timingOverride.Delay : delay;

    bool UseFixedTime => timingOverride != null ? timingOverride.UseFixedTime : useFixedTime;
    float FixedTime => timingOverride != null ? timingOverride.FixedTime : fixedTime;
    float TimeOffset => timingOverride != null ? timingOverride.TimeOffset : timeOffset;
    float TimeMultiplier => timingOverride != null ? timingOverride.TimeMultiplier : timeMultiplier;

    bool Animated => timingOverride != null ? timingOverride.Animated : animated;
    Color Color => timingOverride != null ? timingOverride.Color : color;
    AnimationCurve TimeRemapCurve => timingOverride != null ? timingOverride.TimeRemapCurve : timeRemapCurve;

    // Range Settings
    float StartRange => rangeOverride != null ? rangeOverride.StartRange : startRange;
    float EndRange => rangeOverride != null ? rangeOverride.EndRange : endRange;
    bool Reversed => rangeOverride != null ? rangeOverride.Reversed : reversed;


    /// <summary>
    /// Reused buffer, returned by reference. Slots not written during an evaluation, such as lights
    /// outside the range, keep their earlier values.
    /// </summary>
    Color[] idsColor;
    int lightCount;
    /// <summary>
    /// Reallocates only when the binding's light count changes; a new array starts as all zero
    /// colors, so lights stay black until written.
    /// </summary>
    public void Update(CabinetLightDataSender trackBinding)
    {
        if (idsColor == null || idsColor.Length != trackBinding.LightIds.Length)
        {
            lightCount = trackBinding.LightIds.Length;
            idsColor = new Color[lightCount];
        }
    }

    public Color[] EvaluateClipTime(float time)
    {
        // Get color data
        if (Animated)
        {
            // The offset is divided by the multiplier so that after scaling it adds exactly
            // TimeOffset. Example: time 0.5, offset 0.2, multiplier 2 gives 0.6, scaled to 1.2.
            time += TimeOffset / TimeMultiplier;
            if (UseFixedTime)
            {
                // A fixed time replaces the offset time entirely but is still multiplied below.
                time = FixedTime;
            }

            float scaledTime = time * TimeMultiplier;

            // When scaled time is exactly zero, the buffer is returned without being recalculated.
            if (scaledTime == 0) return idsColor;

            // The remap curve reads the scaled time. The default linear curve returns it unchanged
            // between 0 and 1.
            time = TimeRemapCurve.Evaluate(scaledTime);

            // Percentages become light indices. Example: 20 lights, StartRange 25, EndRange 100
            // gives start 5 and end 20, so 15 indices are processed.
            int end = Mathf.RoundToInt((EndRange / 100f) * (lightCount));
            int startRangeInt = Mathf.RoundToInt((StartRange / 100f) * (lightCount));

            // The callback index counts from the range start, so startRangeInt is added before
            // writing into the buffer.
            PlayableTweenUtils.DelayedTime(end - startRangeInt, time, Delay, Reversed, (index, delayedTime) =>
            {
                if (UseSpaceBeween)
                {
                    // Each, EachOffset and EachSpaceBetween are truncated to int here. The first
                    // callback lights an index; the second sets it to black.
                    PlayableTweenUtils.IntercalatedIndex(index, (int)Each, (int)EachOffset, (int)EachSpaceBetween, (i) =>
                    {
                        // Brightness along the gradient comes from the color curve evaluated at
                        // the index's delayed time times the color multiplier.
                        idsColor[i + startRangeInt] = ColorGradient.Evaluate(ColorCurve.Evaluate(delayedTime * ColorCurveTimeMultiplier));
                    },
                        (i) =>
                        {
                            idsColor[i + startRangeInt] = Color.black;
                        });
                }
                else
                {
                    // Float remainder selects lit indices. Example: Each 3 and EachOffset 1 light
                    // indices 2, 5, 8. With Each 0 the remainder is NaN, so every light is black.
                    if ((index + EachOffset) % Each == 0)
                    {
                        idsColor[index + startRangeInt] = ColorGradient.Evaluate(ColorCurve.Evaluate(delayedTime * ColorCurveTimeMultiplier));
                    }
                    else
                    {
                        idsColor[index + startRangeInt] = Color.black;
                    }
                }
            });
        }
        else
        {
            // This flag has no override property and is always read from the inline field.
            if (fixedAnimationUseGradient)
            {
                for (int i = 0; i < lightCount; i++)
                {
                    // The gradient is sampled at i divided by the count. Example: 4 lights sample
                    // 0, 0.25, 0.5 and 0.75, so the gradient's end key is never reached.
                    idsColor[i] = ColorGradient.Evaluate((float)i / lightCount);
                }
            }
            else
            {
                for (int i = 0; i < lightCount; i++)
                {
                    // Uses the timing override's color when one is assigned, otherwise the inline
                    // color.
                    idsColor[i] = Color;
                }
            }
        }

        return idsColor;
    }
}
