/*
 * Provides the shared behaviour of a slot symbol. Subclasses supply the renderer, transform and
 * colour accessors, and this base builds fades, focus dimming and timed move, scale and colour
 * tweens on top of them with coroutines. Each tween kind keeps its own coroutine handle, so a new
 * call replaces a running tween of the same kind. Visibility and focus share one handle and cancel
 * each other. Animation hooks are empty virtuals for subclasses, and a set of events, raised
 * through public Invoke methods, lets other code react to the appear, hide, trigger and
 * expectation phases.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using _Core._Scripts.Utility;
// ReSharper disable PossibleNullReferenceException

public abstract class SlotSymbolBase : MonoBehaviour
{
    public event System.Action OnSymbolLandsOnExpectationEndAction;

    [NaughtyAttributes.ReorderableList]
    [SerializeField] protected List<SlotSymbolBase> m_AuxSymbols = new List<SlotSymbolBase>();

    public List<SlotSymbolBase> auxSymbols => m_AuxSymbols;

    public SymbolType Symbol { get; protected set; }
    /// <summary>
    /// The scale SetFocused treats as full size. It must be set before focusing, otherwise the
    /// default zero vector collapses the symbol.
    /// </summary>
    public Vector3 defaultRenderScale { get; set; }

    public abstract void SetSortingOrder(int sortingOrder);
    public abstract void SetSprite(SlotSymbolBase from);
    protected Coroutine moveToCoroutine;
    protected Coroutine scaleToCoroutine;
    protected Coroutine colorCoroutine;

    public abstract Renderer render { get; }
    public abstract Vector3 localPosition { get; set; }
    public abstract Vector3 position { get; set; }
    public abstract Color color { get; set; }
    public abstract Vector3 scale { get; set; }
    public abstract float alpha { get; set; }

    /// <summary>
    /// Maps to the renderer's forceRenderingOff, so disabling hides the symbol without deactivating
    /// the object or stopping its coroutines.
    /// </summary>
    public virtual bool renderEnabled { get => !render.forceRenderingOff; set => render.forceRenderingOff = !value; }

    protected Coroutine focusRoutine;

    public virtual void SetVisible(float fadeDuration, AnimationCurve fadeCurve, bool value, bool useTransition = true)
    {
        // Stopping the shared focusRoutine means SetVisible and SetFocused interrupt each other.
        if (focusRoutine != null)
            StopCoroutine(focusRoutine);

        var target = color;
        // Only alpha changes; the current RGB is kept in the target.
        target.a = value ? 1f : 0f;

        if (useTransition)
        {
            // The start colour is captured at call time, so the fade continues from wherever an
            // interrupted fade left off.
            var start = color;
            focusRoutine = StartCoroutine(CoroutineUtility.CurveRoutine(
                fadeDuration,
                fadeCurve,
                (t, v) =>
                {
                    color = Color.Lerp(start, target, v);
                })
            );
        }
        else
        {
            color = target;
        }
    }

    public virtual void SetFocused(Color darkenColor, float disabledScale, float enableDuration, float disableDuration, AnimationCurve darkenCurve, bool value, bool useTransition = true)
    {
        if (focusRoutine != null)
            StopCoroutine(focusRoutine);

        // Focused symbols go to white at defaultRenderScale. Unfocused ones take darkenColor and
        // shrink, e.g. disabledScale 0.9 gives 90% of the default scale.
        var color = value ? Color.white : darkenColor;
        var targetScale = defaultRenderScale * (value ? 1f : disabledScale);

        if (useTransition)
        {
            var startColor = this.color;
            var startScale = scale;

            // Focusing and unfocusing can use different durations, and both follow darkenCurve.
            var duration = value ? enableDuration : disableDuration;
            focusRoutine = StartCoroutine(CoroutineUtility.CurveRoutine(duration, darkenCurve, (t, v) =>
            {
                scale = Vector3.Lerp(startScale, targetScale, v);
                this.color = Color.Lerp(startColor, color, v);
            }));
        }
        else
        {
            this.color = color;
            scale = targetScale;
        }
    }

    #region Motion

    public virtual void MoveTo(
        float duration = .5f,
        float delay = 0f,
        Vector3 targetPosition = new Vector3(),
        bool useLocalPosition = true,
        Interpolator interpolator = null,
        System.Action<float, float> onUpdate = null,
        System.Action onEnd = null)
    {
        // A new move cancels the previous one. The start position is read at call time, before any
        // delay, so the move begins from where a cancelled move stopped.
        if (moveToCoroutine != null)
            StopCoroutine(moveToCoroutine);

        Vector3 fromPos = useLocalPosition ? localPosition : position;
        
        moveToCoroutine = StartCoroutine(CoroutineHandler());
        
        IEnumerator CoroutineHandler()
        {
            if (delay > 0f)
                yield return YieldInstructionUtility.RequestWaitForSeconds(delay);

            yield return CoroutineUtility.InterpolatorRoutine(duration, interpolator, (v, t) =>
            {
                // LerpUnclamped lets an interpolator overshoot the target. onUpdate receives both
                // values the interpolator reports.
                Vector3 targetPos = Vector3.LerpUnclamped(fromPos, targetPosition, t);
                if (useLocalPosition)
                    localPosition = targetPos;
                else
                    position = targetPos;
                
                onUpdate?.Invoke(v, t);
            });

            // onEnd runs only when the coroutine completes; a cancelled move never calls it.
            onEnd?.Invoke();
        }
    }

    public virtual void ScaleTo(
        float duration = .5f,
        float delay = 0f,
        Vector3 targetScale = new Vector3(),
        Interpolator interpolator = null,
        System.Action<float> onUpdate = null,
        System.Action onEnd = null)
    {
        if (scaleToCoroutine != null)
            StopCoroutine(scaleToCoroutine);

        // As in MoveTo, the start scale is taken before the delay.
        Vector3 fromScale = scale;
        
        scaleToCoroutine = StartCoroutine(CoroutineHandler());

        IEnumerator CoroutineHandler()
        {
            if (delay > 0f)
                yield return YieldInstructionUtility.RequestWaitForSeconds(delay);

            yield return CoroutineUtility.InterpolatorRoutine(duration, interpolator, (v, t) =>
            {
                scale = Vector3.LerpUnclamped(fromScale, targetScale, t);
                onUpdate?.Invoke(t);
            });

            onEnd?.Invoke();
        }
    }

    public virtual void ColorTo(
        float duration = .5f,
        float delay = 0f,
        Color targetColor = new Color(),
        Interpolator interpolator = null,
        System.Action<float> onUpdate = null,
        System.Action onEnd = null)
    {
        if (colorCoroutine != null)
            StopCoroutine(colorCoroutine);

        colorCoroutine = StartCoroutine(CoroutineHandler());

        IEnumerator CoroutineHandler()
        {
            if (delay > 0f)
                yield return YieldInstructionUtility.RequestWaitForSeconds(delay);

            // Unlike move and scale, the start colour is read after the delay, so colour changes
            // made during the wait are kept as the starting point.
            Color fromColor = color;
            yield return CoroutineUtility.InterpolatorRoutine(duration, interpolator, (v, t) =>
            {
                color = Color.LerpUnclamped(fromColor, targetColor, t);
                onUpdate?.Invoke(t);
            });

            onEnd?.Invoke();
        }
    }

    #endregion

    #region Animations

    public virtual void SetSymbol(SymbolType type)
    {
        // Only records the type; visuals are left to subclasses.
        Symbol = type;
    }

    public virtual void Appear(bool immediate = false)
    {

    }

    public virtual void Appear()
    {
    }

    public virtual void AppearRaw()
    {
    }

    public virtual void Hide()
    {
    }

    public virtual void TriggerAnimation()
    {
    }

    public virtual void Expect()
    {
    }

    public virtual void ResetAnimation()
    {
    }

    public void OnSymbolLandsOnExpectationEnd()
    {
        // Raises OnSymbolLandsOnExpectationEndAction, which is separate from
        // OnExpectationEndEvent.
        OnSymbolLandsOnExpectationEndAction?.Invoke();
    }

    #endregion

    #region Events

    public event System.Action OnAppearEndEvent;
    public event System.Action OnAppearBeginEvent;

    public event System.Action OnHideEndEvent;
    public event System.Action OnHideBeginEvent;

    public event System.Action OnTriggerEndEvent;
    public event System.Action OnTriggerBeginEvent;

    public event System.Action OnExpectationEndEvent;
    public event System.Action OnExpectationBeginEvent;

    /// <summary>
    /// C# events can only be raised inside the declaring class, so these public wrappers let other
    /// code raise them. With no subscribers they do nothing.
    /// </summary>
    public void InvokeOnAppearEndEvent()
    {
        OnAppearEndEvent?.Invoke();
    }

    public void InvokeOnAppearBeginEvent()
    {
        OnAppearBeginEvent?.Invoke();
    }
    public void InvokeOnHideBeginEvent()
    {
        OnHideBeginEvent?.Invoke();
    }

    public void InvokeOnHideEndEvent()
    {
        OnHideEndEvent?.Invoke();
    }

    public void InvokeOnTriggerBeginEvent()
    {
        OnTriggerBeginEvent?.Invoke();
    }

    public void InvokeOnTriggerEndEvent()
    {
        OnTriggerEndEvent?.Invoke();
    }

    public void InvokeOnExpectationEndEvent()
    {
        OnExpectationEndEvent?.Invoke();
    }
    public void InvokeOnExpectationBeginEvent()
    {
        OnExpectationBeginEvent?.Invoke();
    }

    #endregion
}
