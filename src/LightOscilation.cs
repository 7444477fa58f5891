/*
 * Drives a light's intensity along an animation curve that is stretched in time and scaled by
 * multipliers drawn at random from inspector ranges, with optional flicker from a noise texture. A
 * cycle lasts the curve's last key time times the length multiplier. When a cycle completes, every
 * multiplier is drawn again and the next cycle starts. The light eases toward each frame's target
 * instead of jumping to it.
 */
using NaughtyAttributes;
using UnityEngine;

public class LightOscilation : MonoBehaviour
{
    public Light itsLight;
    public Texture2D noiseTexture;
    public AnimationCurve intensityOverTime;
    [MinMaxSlider(0, 16)]
    public Vector2 multiplierIntensity = new(1f, 2f);
    [MinMaxSlider(-1, 1)]
    public Vector2 multiplierIntensityNoise = new(-0.15f, 0.15f);
    [MinMaxSlider(1, 64)]
    public Vector2 multiplierIntensityNoiseSpeed = new(3f, 9f);
    [MinMaxSlider(0, 16)]
    public Vector2 multiplierLength = new(2f, 4f);
    private float time;
    private float timeDelta;
    private float timeEllapsed;
    private float timeEllapsedNormalized;
    private float multiplierIntensityCurrent;
    private float multiplierIntensityNoiseCurrent;
    private float multiplierIntensityNoiseSpeedCurrent;
    private float multiplierLengthCurrent;
    private float initialOffset;

    private void OnEnable()
    {
        multiplierIntensityCurrent = multiplierIntensity.RandomInRange();
        multiplierIntensityNoiseCurrent = multiplierIntensityNoise.RandomInRange();
        multiplierLengthCurrent = multiplierLength.RandomInRange();
        multiplierIntensityNoiseSpeedCurrent = multiplierIntensityNoiseSpeed.RandomInRange();
        // The instance ID offsets the noise lookup, so lights enabled together sample different
        // pixels.
        initialOffset = GetInstanceID();
    }

    private void Update()
    {
        int keyCount = intensityOverTime.length;
        // A curve needs at least two keys to give a cycle length.
        if (keyCount < 2)
            return;

        time = Time.time;
        timeDelta = Time.deltaTime;
        timeEllapsed += timeDelta;
        // Progress through the cycle. For example, a last key at 1 s and a length multiplier of 3
        // give a 3 s cycle, so 1.5 s elapsed is 0.5.
        timeEllapsedNormalized = Mathf.Clamp01(timeEllapsed / (intensityOverTime.keys[keyCount - 1].time * multiplierLengthCurrent));

        float intensity = intensityOverTime.Evaluate(timeEllapsedNormalized) * multiplierIntensityCurrent;

        if (noiseTexture != null)
        {
            float offset = time * multiplierIntensityNoiseSpeedCurrent + initialOffset;
            // Steps diagonally across the texture, wrapping on each axis. The red channel times
            // the noise multiplier is a fractional change; for example, red 0.5 and multiplier 0.1
            // raise intensity by 5%.
            Vector2Int pixel = new Vector2Int((int)(offset % noiseTexture.width), (int)(offset % noiseTexture.height));
            float noiseValue = noiseTexture.GetPixel(pixel.x, pixel.y).r;
            intensity += intensity * (noiseValue * multiplierIntensityNoiseCurrent);
        }

        // Both steps use six times the frame time: the lerp gives a proportional ease, and
        // MoveTowards adds a fixed step so the value actually reaches the target.
        itsLight.intensity = Mathf.Lerp(itsLight.intensity, intensity, timeDelta * 6f);
        itsLight.intensity = Mathf.MoveTowards(itsLight.intensity, intensity, timeDelta * 6f);

        if (timeEllapsedNormalized >= 1f)
        {
            timeEllapsed = 0f;
            multiplierIntensityCurrent = multiplierIntensity.RandomInRange();
            multiplierIntensityNoiseCurrent = multiplierIntensityNoise.RandomInRange();
            multiplierLengthCurrent = multiplierLength.RandomInRange();
            multiplierIntensityNoiseSpeedCurrent = multiplierIntensityNoiseSpeed.RandomInRange();
        }
    }
}
