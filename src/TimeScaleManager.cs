/*
 * Drives Time.timeScale from queued curve-based animations, reached through the static instance.
 * Update refreshes the shared frame timing, removes animations whose normalized time has reached
 * 1, and advances the rest. LateUpdate then mixes the upscale and downscale values into a target
 * and moves Time.timeScale toward it. When both lists are empty the target is timescale_Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SlotsGame.SharedResources;

public class TimeScaleManager : Service<TimeScaleManager>
{
    public bool allowTimescaleAnimation = true;
    public bool continuouslyRestoreToDefaults = true;
    public float resetTimescaleSmoothing = 0.6f;
    public float updatingSpeed = 6f;
    [Range (0f, 4f)]
    public float timescale_Default = 1f;
    /// <summary>
    /// Mirrors Time.timeScale. It is refreshed in OnEnable, in every Update, and at the start of
    /// UpdateTimescale.
    /// </summary>
    [Range (0f, 4f), ReadOnly]
    public float timescale_Current = 1f;
    [ReadOnly]
    public List<AnimationParameters> animations_Upscale = new List<AnimationParameters>(16);
    [ReadOnly]
    public List<AnimationParameters> animations_Downscale = new List<AnimationParameters>(16);

    /// <summary>
    /// Unscaled seconds since a frame last had any animation, clamped to resetTimescaleSmoothing.
    /// </summary>
    float idleTime = 0f;
    /// <summary>
    /// Passed to every Animate call and filled from unscaled time, so animation progress does not
    /// depend on the timescale being changed.
    /// </summary>
    [SerializeField, ReadOnly] Data_Frame frame;
    float unscaledTime = 0f, unscaledTime_Delta = 0f;

    void OnEnable ()
    {
        timescale_Current = Time.timeScale;
    }

    /// <summary>
    /// Removal comes before animating, so an animation that reaches 1 during Animate still counts
    /// in this frame's LateUpdate and is removed next frame.
    /// </summary>
    void Update()
    {
        UpdateCurrentFrameData ();
        RemoveCompleteAnimations ();
        UpdateRemainingAnimations ();


        //  LOCAL FUNCTIONS:
        //  =========================================================================================
        void UpdateCurrentFrameData ()
        {
            timescale_Current = Time.timeScale;
            unscaledTime = Time.unscaledTime;
            unscaledTime_Delta = Time.unscaledDeltaTime;
            frame.time = unscaledTime;
            frame.time_Delta = unscaledTime_Delta;
        }

        void RemoveCompleteAnimations ()
        {
            RemoveElapsedAnimations (animations_Downscale);
            RemoveElapsedAnimations (animations_Upscale);


            //  LOCAL FUNCTIONS:
            //  =====================================================================================
            void RemoveElapsedAnimations (List<AnimationParameters> animations)
            {
                // The delete list is created only when needed, so most frames allocate nothing.
                // Removal happens after the loop, because changing a List inside foreach throws
                // InvalidOperationException.
                List<AnimationParameters> animationsToDelete = null;
                foreach (AnimationParameters anim in animations)
                {
                    if (anim.time_Ellapsed_Normalized >= 1f)
                    {
                        if (animationsToDelete == null)
                            animationsToDelete = new List<AnimationParameters>();

                        animationsToDelete.Add (anim);
                    }
                }

                if (animationsToDelete == null)
                    return;

                foreach (AnimationParameters anim in animationsToDelete)
                    animations.Remove (anim);
            }
        }

        void UpdateRemainingAnimations ()
        {
            int count = animations_Downscale.Count ();
            for (int i = 0; i < count; i++)
                animations_Downscale[i].Animate (frame);

            count = animations_Upscale.Count ();
            for (int i = 0; i < count; i++)
                animations_Upscale[i].Animate (frame);
        }
    }

    /// <summary>
    /// LateUpdate runs after all Update calls, so the values advanced this frame are the ones
    /// combined here.
    /// </summary>
    void LateUpdate()
    {
        UpdateTimescale ();
    }

    void UpdateTimescale ()
    {
        timescale_Current = Time.timeScale;
        // This is the fraction of the gap to the target closed this frame. With a 0.016 s frame
        // and speed 6, that is 0.096; Mathf.Lerp clamps it to 1 on long frames.
        float valueCorrection = unscaledTime_Delta * updatingSpeed;

        float resultingAnimations_Timescales = timescale_Default;
        float downscaleValue = 1f;
        float upscaleValue = timescale_Default;


        // UPSCALE
        if (animations_Upscale.Count () > 0)
        {
            float max = animations_Upscale.Max (_animations => _animations.value);
            float average = animations_Upscale.Average (_animations => _animations.value);

            // Upscale values 2 and 1.4 average 1.7, and Lerp toward the max 2 gives about 1.8,
            // then multiplied by timescale_Default.
            upscaleValue = Mathf.Lerp (average, max, 0.333f) * timescale_Default;
            upscaleValue = Mathf.Clamp (upscaleValue, 0f, Mathf.Infinity);
            idleTime = 0f;
        }

        // DOWNSCALE
        if (animations_Downscale.Count () > 0)
        {
            float min = animations_Downscale.Min (_animations => _animations.value);
            float average = animations_Downscale.Average (_animations => _animations.value);

            // Downscale values 0.2 and 0.6 average 0.4, and Lerp toward the min 0.2 gives about
            // 0.333.
            downscaleValue = Mathf.Lerp (average, min, 0.333f);
            downscaleValue = Mathf.Clamp (downscaleValue, 0f, Mathf.Infinity);
            idleTime = 0f;
        }

        // The two results multiply: 1.8 * 0.333 is about 0.6. With one list empty, that side
        // contributes timescale_Default or 1.
        resultingAnimations_Timescales = upscaleValue * downscaleValue;
        // While animations run, idleTime was just reset, so lerp is this frame's delta divided by
        // the smoothing, e.g. 0.016 / 0.6. Squared, that is about 0.0007, a very slight pull
        // toward the default.
        idleTime = Mathf.Clamp (idleTime + unscaledTime_Delta, 0f, resetTimescaleSmoothing);
        float lerp = Mathf.Clamp01 (idleTime / resetTimescaleSmoothing);
        float lerpPow2 = lerp * lerp;
        resultingAnimations_Timescales = Mathf.Lerp (resultingAnimations_Timescales, timescale_Default, lerpPow2);
        // Starting from the live Time.timeScale also pulls outside changes to it toward the
        // target.
        resultingAnimations_Timescales = Mathf.Lerp (timescale_Current, resultingAnimations_Timescales, valueCorrection);

        Time.timeScale = resultingAnimations_Timescales;
    }

    /// <summary>
    /// The length is the time of the curve's last key, so the curve needs at least one key, or Last
    /// throws.
    /// </summary>
    public static void AnimateTimescale_Upscale (AnimationCurve curve, float multiplier_Length = 1f, float multiplier_Value = 1f)
        => instance.animations_Upscale.Add (new AnimationParameters() { value_Curve = curve, length = curve.keys.Last ().time, time_Scale = multiplier_Length, value_Scale = multiplier_Value });

    public static void AnimateTimescale_Downscale (AnimationCurve curve, float multiplier_Length = 1f, float multiplier_Value = 1f)
        => instance.animations_Downscale.Add (new AnimationParameters() { value_Curve = curve, length = curve.keys.Last ().time, time_Scale = multiplier_Length, value_Scale = multiplier_Value });
}
