using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Draws on a given Material's texture-based alpha channel.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class UIScratchMask : MonoBehaviour
{
    [System.Serializable]
    public class ScratchEvent : UnityEvent<float> { }

    public ScratchEvent OnScratch;

    // Brush profile curve
    public int scratchRadius = 10;
    public AnimationCurve brushProfile;

    // Main texture to draw on
    public Material targetMaterial;

    private Texture2D maskTexture;

    [SerializeField]
    private RectTransform targetRectTransform;
    private int width;
    private int height;

    private float totalPixels;
    private float scratchedPixels; // used to calculate the % of cleaning

    private Vector2 lastSmartPos;
    bool firstTouch = true;
    public float subdivision = 50;
    public float minDistance = 60;

    // Read-only
    public float Percentage { get; private set; }

    private void Awake()
    {
        if (targetRectTransform == null) targetRectTransform = GetComponent<RectTransform>();

        // The mask has one texel per sizeDelta unit, truncated, e.g. 300.7 x 200 gives 300 x 200.
        width = (int)targetRectTransform.sizeDelta.x;
        height = (int)targetRectTransform.sizeDelta.y;

        Reset();
    }

    /// <summary>
    /// Rebuilds the mask fully opaque and zeroes progress. The previous runtime texture is
    /// destroyed first because Unity does not collect it.
    /// </summary>
    public void Reset()
    {
        // Clean up previous texture
        if (maskTexture) DestroyImmediate(maskTexture);

        // Create new mask texture
        maskTexture = new Texture2D(width, height, TextureFormat.Alpha8, false);
        maskTexture.filterMode = FilterMode.Bilinear;

        totalPixels = width * height;
        scratchedPixels = 0;  // reset cleaned pixel counter

        // Undoes an earlier InstantClear, which set the material alpha to 0.
        SetAlpha(1); // ensures material alpha value is 1 before starting
        Percentage = 0;

        // Fill the mask with 255's
        byte[] bytes = new byte[width * height];
        // Alpha8 holds one byte per texel, so width * height bytes exactly fill the texture.
        for (int i = 0; i < bytes.Length; i++) bytes[i] = 255;
        maskTexture.LoadRawTextureData(bytes);
        maskTexture.Apply(false);

        targetMaterial.SetTexture("_MaskTex", maskTexture);
    }

    public void SetAlpha(float alpha)
    {
        targetMaterial.SetFloat("_Alpha", alpha);
    }

    public void SmartScratch(int xCenter, int yCenter)
    {
        Vector2 newPos = new Vector2(xCenter, yCenter);
        // The first point of a stroke has no predecessor, so it becomes its own; the distance is 0
        // and it gets a single stamp.
        if (firstTouch)
        {
            lastSmartPos = newPos;
            firstTouch = false;
        }

        float distance = Vector2.Distance(newPos, lastSmartPos);

        // When the point is farther than minDistance from the last one, stamps are placed along
        // the line every subdivision units, since distance / (distance / subdivision) equals
        // subdivision. For example, distance 130 and subdivision 50 stamp at 0, 50 and 100.
        if (distance > minDistance)
        {
            float t = 0;
            while (t < distance)
            {
                Vector2 temPos = Vector2.Lerp(lastSmartPos, newPos, t / distance);
                Scratch((int)temPos.x, (int)temPos.y);
                t += (distance / (distance / subdivision));
            }
        }
        else
        {
            Scratch(xCenter, yCenter);
        }

        lastSmartPos = new Vector2(xCenter, yCenter);
    }

    /// <summary>
    /// Call this when a stroke ends, or the next stroke is joined to the end point of the last one.
    /// </summary>
    public void OnSmartScratchEnd()
    {
        firstTouch = true;
    }

    public void Scratch(int xCenter, int yCenter)
    {
        // The whole texture is copied out and written back on every stamp.
        Color32[] pixels = maskTexture.GetPixels32();
        bool changed = false;

        // Scan all pixels inside the brush's radius
        for (int x = -scratchRadius; x <= scratchRadius; x++)
        {
            // Half-height of the brush column at offset x, e.g. radius 10 and x 6 give 8. Ceil can
            // reach texels slightly past the radius, which then sample the curve at 1.
            var dy = (int)Mathf.Ceil(Mathf.Sqrt(scratchRadius * scratchRadius - x * x));

            for (int y = -dy; y <= dy; y++)
            {
                int xPos = xCenter + x;
                int yPos = yCenter + y;

                // Sample the brush profile at this distance
                // where 0 - center of brush, 1 - border of brush
                float normalizedDistance = Mathf.Clamp01(new Vector2(xPos - xCenter, yPos - yCenter).magnitude / scratchRadius);
                // The curve value is how much alpha one stamp removes: 1 clears 255, 0.5 about
                // 127.
                float brushStrength = brushProfile.Evaluate(normalizedDistance);

                changed |= TryScratchPixel(xPos, yPos, ref pixels, brushStrength);
            }
        }

        // changed is true once any in-bounds texel still had alpha. For example, 1500 cleared
        // texels out of 60000 give 0.025.
        if (changed)
        {
            // Scratched more than zero pixels
            Percentage = scratchedPixels / totalPixels;
            per = Percentage;
            OnScratch?.Invoke(Percentage);

            // Write to the texture
            maskTexture.SetPixels32(pixels);
            maskTexture.Apply(false);

            // Sync the texture with the material
            targetMaterial.SetTexture("_MaskTex", maskTexture);
        }
    }

    public float per;
    // Try to scratch a pixel, will keep track it's scratched away enough - counts them as scratched.
    private bool TryScratchPixel(int xPos, int yPos, ref Color32[] pixels, float intensity = 1)
    {
        // Make sure it's inside the texture
        if (xPos >= 0 && xPos < width && yPos >= 0 && yPos < height)
        {
            // Row-major index, e.g. width 300 and (10, 2) give 610.
            int index = yPos * width + xPos;

            // If it hasn't been cleaned yet
            if (pixels[index].a > 0)
            {
                // How opaque is the brush? (how much of the pixel it clears away)
                byte newValue = (byte)Mathf.Clamp(pixels[index].a - (byte)(intensity * 255), 0, 255);
                pixels[index].a = newValue;

                // Count it as fully cleaned
                if (newValue == 0)
                {
                    // Texels already at 0 are skipped above, so each cleared texel is counted only
                    // once.
                    scratchedPixels++;
                }

                // Returns true for any in-bounds texel above 0, even when the curve gave 0 and
                // nothing changed.
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Hides the layer through the material alpha and reports 1. It does not touch the mask texture
    /// or scratchedPixels, and it does not fire OnScratch.
    /// </summary>
    public void InstantClear()
    {
        SetAlpha(0);
        Percentage = 1;
    }

    void OnDestroy()
    {
        // The runtime-created texture must be destroyed explicitly.
        DestroyImmediate(maskTexture);
    }
}
