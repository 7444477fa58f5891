/*
 * Colour math shared by the cabinet lights: 8-bit quantisation, four blend modes used to merge
 * light samples, and an HSV-based contrast, brightness and hue adjustment. Each blend writes its
 * result into the first argument.
 */
using System;
using UnityEngine;

public static class CabinetLightHelper
{
    private const float resolution = 255.0f;
    private const float mult = 1 / resolution;

	/// <summary>
	/// Snaps r, g and b to the nearest multiple of 1/255 and leaves alpha untouched. For example,
	/// 0.33 becomes 84.15, rounds to 84, and yields about 0.3294.
	/// </summary>
	public static void RemapColor(ref Color color)
    {
		// To\From HEX normalization
		// We need to round the RGB multiplication
		int colorR = Mathf.RoundToInt(color.r * resolution);
		color.r = colorR * mult;
		
		int colorG = Mathf.RoundToInt(color.g * resolution);
		color.g = colorG * mult;
		
		int colorB = Mathf.RoundToInt(color.b * resolution);
		color.b = colorB * mult;
	}

	/// <summary>
	/// No clamping is done, so summed channels can exceed 1.
	/// </summary>
	public static void Add(ref Color a, ref Color b) 
		=> a += b;

	public static void Multiply(ref Color a, ref Color b) 
		=> a *= b;
	
	/// <summary>
	/// Screen blend: 1 - (1 - a)(1 - b) per channel, alpha included. Screening onto black gives b.
	/// </summary>
	public static void Screen(ref Color a, ref Color b) 
		=> a = Color.white - (Color.white - a) * (Color.white - b);
	
	public static void Average(ref Color a, ref Color b) 
		=> a = (a + b) * 0.5f;

	/// <summary>
	/// Reference https://github.com/Unity-Technologies/Graphics/blob/master/Packages/com.unity.shadergraph/Editor/Resources/Shaders/Includes/Colors.hlsl#L40
	/// </summary>
	public static Color ApplyContrastBrightnessHue(float brightness, float contrast, float contrastPivot, float hue, Color value)
	{
		// Saturation is passed through unchanged. The returned colour comes from HSVToRGB, so the
		// alpha of value is not kept.
		Color.RGBToHSV(value, out float hSV_H, out float hSV_S, out float hSV_V);
		float diff = hSV_V - contrastPivot;
		float diffAbs = Math.Abs(diff) * contrast;
		// Moves V away from the pivot by contrast times its distance. For example, V 0.6 with
		// pivot 0.5 and contrast 1 becomes 0.7.
		hSV_V += (diffAbs * Math.Sign(diff));
		// Brightness then scales V. With brightness 0.2, the 0.7 above becomes 0.84, and the clamp
		// keeps V within 0..1.
		hSV_V *= (1.0f + brightness);
		hSV_V = Mathf.Clamp01(hSV_V);
		hSV_H += hue;
		// Wraps the hue into 0..1. For example, 0.9 + 0.2 gives 1.1, which becomes 0.1.
		hSV_H -= Mathf.Floor(hSV_H);
		return Color.HSVToRGB(hSV_H, hSV_S, hSV_V);
	}
}
