/*
 * Shakes a target transform's local position using two Perlin noise channels after a random delay,
 * as an animation component whose speed shortens both the delay and the shake. Animate restarts
 * the coroutine from zero. The coroutine draws a random length and strength, moves the target on X
 * and Y each frame as shaped by a weight curve and a frequency curve, and returns it to its origin
 * when done. isRunning and the elapsed fields expose progress.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using SlotsGame.SharedResources;

//-----------------------------------------------------------------

public class Shake_Transform : AnimationComponent
{
    public Transform target;

    [MinMaxSlider(0.0F, 4.0F)] public Vector2 range_Delay;
    public AnimationCurve curve_Weight;
    public AnimationCurve curve_Frequency;

    [MinMaxSlider(0.0F, 16.0F)] public Vector2 range_Length;
    private float scale_Length;

    [MinMaxSlider(0.0F, 16.0F)] public Vector2 range_Value;
    private float scale_Value;

    [ProgressBar(1.0F, EColor.Blue)]
    [SerializeField] private float _time_Ellapsed_Normalized;
    public float time_Ellapsed_Normalized
    {
        get
        {
            return _time_Ellapsed_Normalized;
        }
    }

    [ReadOnly, SerializeField] private float _time_Ellapsed;
    public float time_Ellapsed
    {
        get
        {
            return _time_Ellapsed;
        }
    }

    [ReadOnly] public Vector3 position_Displacement;

    private bool _isRunning;
    public override bool isRunning
    {
        get
        {
            return _isRunning;
        }
    }

    //-----------------------------------------------------------------

    public override void Animate()
    {
        if (isActiveAndEnabled == false
        || gameObject.activeInHierarchy == false)
        {
            return;
        }

        if (isActiveAndEnabled == false
        || gameObject.activeInHierarchy == false)
        {
            return;
        }

        _time_Ellapsed = 0;
        _time_Ellapsed_Normalized = 0;

        // Stopping any running shake first makes a new call restart the shake instead of
        // overlapping it.
        StopAllCoroutines();
        _isRunning = false;
        StartCoroutine(AnimateValue());
    }

    //-----------------------------------------------------------------

    private IEnumerator AnimateValue()
    {
        target.localPosition = Vector3.zero;

        // The delay is divided by speed, so a 2-second delay at speed 2 waits 1 second.
        float time_Start = Time.time + Random.Range(range_Delay.x, range_Delay.y) / speed;

        while (Time.time < time_Start)
        {
            yield return new WaitForEndOfFrame();
            // isRunning turns true only after the first delay frame; with no delay, the loop below
            // sets it.
            _isRunning = true;
        }

        _time_Ellapsed = 0;
        _time_Ellapsed_Normalized = 0;

        // The length also scales with speed: a drawn length of 3 at speed 1.5 shakes for 2
        // seconds. The strength does not scale with speed.
        scale_Length = Random.Range(range_Length.x, range_Length.y) / speed;
        scale_Value = Random.Range(range_Value.x, range_Value.y);

        time_Start = Time.time;

        // The seed mixes instance ID, start time, world position and name hash, so the noise path
        // varies between objects and between starts.
        float seed = ((gameObject.GetInstanceID() + time_Start + transform.position.x + transform.position.y) / gameObject.name.GetHashCode());

        // The loop ends when the clock passes the end time or the summed frame time reaches the
        // length, whichever comes first.
        for (float time_End = time_Start + scale_Length, time_Now = Time.time; time_Now < time_End && time_Ellapsed_Normalized < 1F; time_Now = Time.time)
        {
            _isRunning = true;
            _time_Ellapsed_Normalized = Mathf.Clamp01(time_Ellapsed / scale_Length);

            // X & Y
            float frequency = curve_Frequency.Evaluate(_time_Ellapsed_Normalized) * 4F;
            // Noise is sampled at time multiplied by frequency, where frequency is the curve value
            // times 4, and remapped from 0..1 to -1..1. Y samples 1024 seconds ahead so it moves
            // apart from X.
            float position_Displacement_X = MathExtensions.Remap(Mathf.PerlinNoise((time_Now * frequency), seed), 0F, 1F, -1F, 1F);
            float position_Displacement_Y = MathExtensions.Remap(Mathf.PerlinNoise(((time_Now + 1024F) * frequency), seed), 0F, 1F, -1F, 1F);

            position_Displacement.x = position_Displacement_X;
            position_Displacement.y = position_Displacement_Y;

            // The weight curve is read at normalized progress and scaled by the drawn strength.
            // For example, a curve value of 0.5 with strength 4 gives up to 2 units of offset per
            // axis.
            float weight = curve_Weight.Evaluate(time_Ellapsed_Normalized) * scale_Value;
            target.localPosition = position_Displacement = position_Displacement * weight;

            yield return new WaitForEndOfFrame();
            // Elapsed time grows by Time.deltaTime after each frame, and this drives the
            // normalized progress above.
            _time_Ellapsed += Time.deltaTime;
        }

        target.localPosition = Vector3.zero;
        _isRunning = false;
    }
}
