/*
 * Produces a shaking offset vector over a set duration, driven by a coroutine on a host
 * MonoBehaviour that is supplied at play time. Play restarts the shake, reports each frame's value
 * through onUpdate, and at the end reports a zero vector and calls onEnd. In HARD mode each frame
 * draws fresh hard noise scaled by strength and the intensity curve. Otherwise a 3D noise
 * generator advances with frame time, using strength as amplitude. Stop halts the current run and
 * zeroes the value.
 */
using System;
using System.Collections;
using QuavoVia.Easing;
using QuavoVia.Noiser;
using UnityEngine;

//-----------------------------------------------------------------

[Serializable]
public class Shaker
{
    [field: SerializeField] public float duration { get; set; } = 0.5f;
    [field: SerializeField] public Vector3 strength { get; set; } = new Vector3(0.01f, 0.01f, 0.01f);
    [field: SerializeField] public int loops { get; set; }
    [field: SerializeField] public Vector3 perlinNoiseFrequency { get; set; } = new Vector3(10f, 10f, 10f);
    [field: SerializeField] public AnimationCurve intensityCurve { get; set; } = AnimationCurves.EaseEase;
    [field: SerializeField] public EShakeMode shakeMode { get; set; }
    public Vector3 value { get; private set; }
    public bool isPlaying { get; private set; }

    private Noiser3D noiser;
    private Coroutine playingRoutine;
    private MonoBehaviour host;

    //-----------------------------------------------------------------

    public Shaker(float duration, Vector3 strength, int loops, Vector3 perlinNoiseFrequency, AnimationCurve intensityCurve, EShakeMode shakeMode)
    {
        this.duration = duration;
        this.strength = strength;
        this.loops = loops;
        this.perlinNoiseFrequency = perlinNoiseFrequency;
        this.intensityCurve = intensityCurve;
        this.shakeMode = shakeMode;
    }

    //-----------------------------------------------------------------

    public Coroutine Play(MonoBehaviour host, Action<Vector3> onUpdate = null, Action onEnd = null)
    {
        // The host is kept so Stop can end the coroutine later. The noise generator is created
        // once and reused, and in PERLINNOISE mode it is re-randomized on each play.
        this.host = host;

        if (noiser == null)
        {
            noiser = new Noiser3D();
        }

        if (shakeMode == EShakeMode.PERLINNOISE)
        {
            noiser.RandomizeNoise();
        }

        // Any earlier run is stopped before the new one starts, so one Shaker drives at most one
        // coroutine. Stop also clears isPlaying, which is set again just below.
        Stop();

        isPlaying = true;
        playingRoutine = host.StartCoroutine(PlayRoutine());
        return playingRoutine;

        //-----------------------------------------------------------------

        IEnumerator PlayRoutine()
        {
            // A linear 0-to-1 tween over duration seconds supplies the progress. With a duration
            // of 0.5, progress reaches 0.5 at about 0.25 seconds.
            yield return CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0, 1, duration, EAnimTimeType.DURATION),
                Interpolator.Get(EaseStyle.Linear),
                OnUpdate);

            // These final steps run only when the tween finishes. A run cut short by Stop skips
            // onEnd and the last zero update.
            isPlaying = false;
            value = Vector3.zero;
            onUpdate?.Invoke(value);
            onEnd?.Invoke();

            //-----------------------------------------------------------------

            void OnUpdate(UpdateResult<float> result)
            {
                float progress = result.easeTime;

                if (shakeMode == EShakeMode.HARD)
                {
                    // The intensity curve scales strength at the current progress. For example, a
                    // curve value of 0.5 on strength 0.01 per axis gives hard noise of 0.005 per
                    // axis.
                    value = NoiseGeneretor.GetHardNoise(strength * intensityCurve.Evaluate(progress), 0.001f);
                }
                else
                {
                    // Amplitude and frequency are copied every frame, so changes to strength or
                    // noise frequency mid-shake take effect at once.
                    noiser.Amplitude = strength;
                    noiser.Frequency = perlinNoiseFrequency;
                    noiser.Update(Time.deltaTime);
                    value = noiser.Noise;
                }

                onUpdate?.Invoke(value);
            }
        }
    }

    //-----------------------------------------------------------------

    public void Stop()
    {
        value = Vector3.zero;
        isPlaying = false;

        if (playingRoutine != null)
        {
            host?.StopCoroutine(playingRoutine);
        }
    }

    //-----------------------------------------------------------------

    public enum EShakeMode
    {
        HARD, PERLINNOISE
    }
}
