/*
 * Drives a single normalized time value through an easing step and hands the result to a
 * subclass's OnLerp. Setting time, or calling Initialize with update true, runs UpdateTime, which
 * does one of three things: a plain from..to lerp, a cached ease, or an animation curve sample. It
 * then raises OnTimeValueChange with the raw time. Awake initializes without updating, and the
 * inspector setting decides whether the first update happens in Awake, in Start, or not at all.
 * The time is also exposed to the tween system as member 0.
 */
using System;
using System.Collections.Generic;
using QuavoVia.Easing;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public abstract class LerpBase : TweenableBase<float>
{
    public enum EEaseType
    {
        Ease,
        AnimationCurve
    }

    private enum EInitializeUpdateTimeMode
    {
        AWAKE,
        START,
        NONE
    }

    [Header("Lerp")] [SerializeField] private bool bypassEase;

    [SerializeField] private EInitializeUpdateTimeMode initializationTimeUpdateMode;

    [SerializeField] private EEaseType easeType;

    [SerializeField] private EaseStyle m_EaseStyle;

    [SerializeField] private AnimationCurve animationCurve = AnimationCurve.Linear(0, 0, 1, 1);

    [SerializeField] public float from;

    [SerializeField] public float to = 1.0f;

    [RangeAttribute(0, 1)] [SerializeField] protected float m_Time;

    /// <summary>
    /// Serialized, so once it is stored as true the defaults captured by GetDefaultValues are not
    /// captured again.
    /// </summary>
    [HideInInspector] [SerializeField] private bool initialized;

    [SerializeField] protected UnityEvent<float> OnTimeValueChange;

    private Ease ease;

    private EaseStyle lastEaseStyle;

    protected abstract void OnLerp(float t);

    protected virtual void Awake()
    {
        Initialize(false);

        if (initializationTimeUpdateMode == EInitializeUpdateTimeMode.AWAKE)
        {
            UpdateTime();
        }
    }

    protected virtual void Start()
    {
        if (initializationTimeUpdateMode == EInitializeUpdateTimeMode.START)
        {
            UpdateTime();
        }
    }

    public float time
    {
        get => m_Time;
        set
        {
            m_Time = value;

            UpdateTime();
        }
    }

    public virtual void Initialize(bool update = true)
    {
        if (!initialized)
        {
            initialized = true;

            GetDefaultValues();
        }

        if (update)
        {
            UpdateTime();
        }
    }

    protected virtual void GetDefaultValues()
    {
    }

    protected void UpdateTime()
    {
        if (bypassEase)
        {
            // Plain unclamped lerp: from 0, to 1 and time 0.25 gives OnLerp(0.25); values outside
            // 0..1 pass through unchanged.
            OnLerp(Mathf.LerpUnclamped(from, to, m_Time));
        }
        else
        {
            switch (easeType)
            {
                case EEaseType.Ease:
                    // The ease is looked up only on first use or when the style has changed since
                    // the last update.
                    if (ease == null || m_EaseStyle != lastEaseStyle)
                    {
                        ease = EaseMethods.GetEase(m_EaseStyle);
                        lastEaseStyle = m_EaseStyle;
                    }

                    OnLerp(EaseMethods.EasedLerp(ease, from, to, m_Time));
                    break;
                case EEaseType.AnimationCurve:
                default:
                    // The curve is sampled at the lerped position, not at the raw time: from 0, to
                    // 2 and time 0.5 samples the curve at 1.
                    OnLerp(animationCurve.Evaluate(Mathf.LerpUnclamped(from, to, m_Time)));
                    break;
            }
        }

        // Listeners receive the raw time, not the eased value passed to OnLerp.
        OnTimeValueChange?.Invoke(m_Time);
    }

    public override float GetTweenableValue(int index)
    {
        if (index == 0)
        {
            return m_Time;
        }

        // Any other index reads as 0, and writing to it is ignored.
        return 0;
    }

    public override void SetTweenableValue(int index, float value)
    {
        if (index == 0)
        {
            time = value;
        }
    }

    public override Dictionary<int, string> TweenableMembers { get; } = new Dictionary<int, string>()
    {
        { 0, "Time" }
    };
}
