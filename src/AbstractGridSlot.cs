/*
 * Represents one cell of a grid and wraps the symbol component it holds. Awake subscribes to that
 * symbol's appear, hide, trigger and expectation events, and each handler updates the slot's state
 * flags, re-raises the event with the slot as argument and then calls a virtual hook. OnDestroy
 * removes the same subscriptions. Control calls such as SetSymbol, Appear and Hide are forwarded
 * to the symbol. Focus and visibility changes are tweened on one shared coroutine, so starting
 * either one cancels the other. Coordinates are only stored here, and other code assigns and reads
 * them.
 */
using com.telbeno.cabinet.events;
using System;
using UnityEngine;

public abstract class AbstractGridSlot : GameEntityBase
{
    #region Exposeds
    [SerializeField] protected SlotSymbolBase slotSymbol;

    [SerializeField] protected AnimationCurve darkenCurve;
    [SerializeField] protected Color darkenColor;

    [Header("Inactive Feedback")]
    [SerializeField] protected float enableDuration = 0.1f;
    [SerializeField] protected float disableDuration = 0.4f;
    /// <summary>
    /// Multiplies the default render scale when the slot is unfocused, so the default of 1 leaves
    /// the size unchanged.
    /// </summary>
    [SerializeField] protected float disabledScale = 1;

    [Header("Main Alpha Lerp")]
    [SerializeField] protected float fadeDuration;
    [SerializeField] protected AnimationCurve fadeCurve;
    #endregion

    #region Interface
    public virtual SymbolType Symbol => SlotSymbol.Symbol;
    public virtual SlotSymbolBase SlotSymbol => slotSymbol;
    public virtual Renderer render => SlotSymbol.render;
    #endregion

    #region IDs
    /// <summary>
    /// Read-only in the inspector and written only through SetCoords.
    /// </summary>
    [ReadOnly, SerializeField] Vector2Int slotID;
    #endregion

    #region Events
    public event Action<AbstractGridSlot> OnSymbolLandsOnExpectationEvent;
    public event Action<AbstractGridSlot> OnSymbolAppearEndsEvent;
    public event Action<AbstractGridSlot> OnSymbolAppearBeginsEvent;
    public event Action<AbstractGridSlot> OnSymbolTriggerBeginsEvent;
    public event Action<AbstractGridSlot> OnSymbolTriggerEndsEvent;
    public event Action<AbstractGridSlot> OnSymbolHideBeginsEvent;
    public event Action<AbstractGridSlot> OnSymbolHideEndsEvent;
    public event Action<AbstractGridSlot> OnSymbolExpectationBeginsEvent;
    public event Action<AbstractGridSlot> OnSymbolExpectationEndsEvent;
    #endregion

    #region Defaults
    protected virtual Vector3 defaultRenderScale
    {
        get
        {
            return SlotSymbol.defaultRenderScale;
        }
        set
        {
            SlotSymbol.defaultRenderScale = value;
        }
    }
    #endregion

    #region Internal Control
    public bool isAppearing { get; protected set; }
    public bool isHiding { get; protected set; }
    public bool isTriggering { get; protected set; }
    public bool isExpecting { get; protected set; }

    protected Coroutine focusRoutine;
    #endregion

    #region Unity
    /// <summary>
    /// Subscriptions are made only when a symbol is assigned, and OnDestroy applies the same check
    /// before removing them.
    /// </summary>
    protected virtual void Awake()
    {
        if (SlotSymbol != null)
        {
            SlotSymbol.OnSymbolLandsOnExpectationEndAction += OnSymbolLandsOnExpectationEndInternal;
            SlotSymbol.OnAppearEndEvent += InvokeOnAppearEnds;
            SlotSymbol.OnAppearBeginEvent += InvokeOnAppearBegins;
            SlotSymbol.OnHideBeginEvent += InvokeOnHideBegins;
            SlotSymbol.OnHideEndEvent += InvokeOnHideEnds;
            SlotSymbol.OnTriggerBeginEvent += InvokeOnTriggerBegins;
            SlotSymbol.OnTriggerEndEvent += InvokeOnTriggerEnds;
            SlotSymbol.OnExpectationBeginEvent += InvokeOnExpecationBegins;
            SlotSymbol.OnExpectationEndEvent += InvokeOnExpecationEnds;

        }
    }
    protected virtual void OnDestroy()
    {
        if (SlotSymbol != null)
        {
            SlotSymbol.OnSymbolLandsOnExpectationEndAction -= OnSymbolLandsOnExpectationEndInternal;
            SlotSymbol.OnAppearEndEvent -= InvokeOnAppearEnds;
            SlotSymbol.OnAppearBeginEvent -= InvokeOnAppearBegins;
            SlotSymbol.OnHideBeginEvent -= InvokeOnHideBegins;
            SlotSymbol.OnHideEndEvent -= InvokeOnHideEnds;
            SlotSymbol.OnTriggerBeginEvent -= InvokeOnTriggerBegins;
            SlotSymbol.OnTriggerEndEvent -= InvokeOnTriggerEnds;
            SlotSymbol.OnExpectationBeginEvent -= InvokeOnExpecationBegins;
            SlotSymbol.OnExpectationEndEvent -= InvokeOnExpecationEnds;

        }
    }
    #endregion

    #region Invokes
    /*
        Invokes are used to capture the events in the child SlotSymbol and
        invoke the AbstractGridSlot version
    */
    protected void InvokeOnAppearBegins()
    {
        isAppearing = true;
        isTriggering = false;
        isHiding = false;
        isExpecting = false;
        OnSymbolAppearBeginsEvent?.Invoke(this);
        OnAppearStarts();

    }
    /// <summary>
    /// End handlers clear only their own flag and leave the others untouched.
    /// </summary>
    protected void InvokeOnAppearEnds()
    {
        isAppearing = false;
        OnSymbolAppearEndsEvent?.Invoke(this);
        OnAppearEndsInternal();
    }
    protected void InvokeOnHideBegins()
    {
        isAppearing = false;
        isTriggering = false;
        isHiding = true;
        isExpecting = false;
        OnSymbolHideBeginsEvent?.Invoke(this);
        OnHideBegins();
    }
    protected void InvokeOnHideEnds()
    {
        isHiding = false;
        OnSymbolHideEndsEvent?.Invoke(this);
        OnHideEnds();
    }
    protected void InvokeOnTriggerBegins()
    {
        isAppearing = false;
        isTriggering = true;
        isHiding = false;
        isExpecting = false;
        OnSymbolTriggerBeginsEvent?.Invoke(this);
        OnTriggerBegins();
    }
    protected void InvokeOnTriggerEnds()
    {
        isTriggering = false;
        OnSymbolTriggerEndsEvent?.Invoke(this);
        OnTriggerEnds();
    }

    protected void InvokeOnExpecationBegins()
    {
        isAppearing = false;
        isTriggering = false;
        isHiding = false;
        isExpecting = true;

        OnSymbolExpectationBeginsEvent?.Invoke(this);
        OnExpectationBegins();
    }
    protected void InvokeOnExpecationEnds()
    {
        isExpecting = false;
        OnSymbolExpectationEndsEvent?.Invoke(this);
        OnExpectationEnds();
    }
    #endregion

    #region OnCallback
    protected virtual void OnAppearEndsInternal() { }
    protected virtual void OnAppearStarts() { }
    protected virtual void OnHideEnds() { }
    protected virtual void OnHideBegins() { }
    protected virtual void OnTriggerBegins() { }
    protected virtual void OnTriggerEnds() { }
    protected virtual void OnExpectationBegins() { }
    protected virtual void OnExpectationEnds() { }
    #endregion

    protected virtual void OnSymbolLandsOnExpectationEndInternal()
    {
        OnSymbolLandsOnExpectationEvent?.Invoke(this);
    }

    #region Control

    public virtual void SetSymbol(SymbolType type)
    {
        SlotSymbol?.SetSymbol(type);
    }
    public virtual void TriggerAnimation()
    {
        SlotSymbol?.TriggerAnimation();
    }
    public virtual void Expect()
    {
        SlotSymbol?.Expect();
    }
    /// <summary>
    /// Resets all state flags and the symbol before it appears. A call with no arguments binds to
    /// the parameterless overload below, which skips this reset.
    /// </summary>
    public virtual void Appear(bool immediate = false)
    {
        ResetAnimation();
        SlotSymbol?.Appear(immediate);
    }
    public virtual void Appear()
    {
        SlotSymbol?.Appear();
    }
    /// <summary>
    /// Resets like Appear, then forces the immediate path.
    /// </summary>
    public virtual void AppearDuringSlamStop()
    {
        ResetAnimation();
        SlotSymbol?.Appear(true);
    }
    public virtual void AppearRaw()
    {
        ResetAnimation();
        SlotSymbol?.AppearRaw();
    }
    public virtual void Hide()
    {
        SlotSymbol?.Hide();
    }
    public virtual void ResetAnimation()
    {
        isAppearing = false;
        isTriggering = false;
        isHiding = false;
        isExpecting = false;
        SlotSymbol?.ResetAnimation();
    }
    /// <summary>
    /// Returns early while the object is inactive, because Unity cannot start a coroutine on an
    /// inactive GameObject. Unfocused targets darkenColor at default scale times disabledScale, so
    /// (1,1,1) with 0.9 gives (0.9,0.9,0.9). Focused targets white at the default scale. A
    /// transition starts from the current color and transform scale and is shaped by darkenCurve.
    /// </summary>
    public virtual void SetFocused(bool value, bool useTransition = true)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (focusRoutine != null)
        {
            StopCoroutine(focusRoutine);
        }
        Color targetColor = value ? Color.white : darkenColor;
        Vector3 targetScale = defaultRenderScale * (value ? 1 : disabledScale);

        if (useTransition)
        {
            var startColor = slotSymbol.color;
            var startScale = render.transform.localScale;
            float duration = value ? enableDuration : disableDuration;
            focusRoutine = StartCoroutine(CoroutineUtility.CurveRoutine(duration, darkenCurve, (t, v) =>
            {
                SetScale(Vector3.Lerp(startScale, targetScale, v));
                SetColor(Color.Lerp(startColor, targetColor, v));
            }));
        }
        else
        {
            SetColor(targetColor);
            SetScale(targetScale);
        }
    }

    /// <summary>
    /// Changes only the alpha of the current color: 1 when visible and 0 when hidden. It uses the
    /// same focusRoutine handle, so it stops any focus tween that is still running.
    /// </summary>
    public virtual void SetVisible(bool value, bool useTransition = true)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (focusRoutine != null)
        {
            StopCoroutine(focusRoutine);
        }
        Color target = slotSymbol.color;
        target.a = value ? 1 : 0;
        if (useTransition)
        {
            var start = slotSymbol.color;
            focusRoutine = StartCoroutine(CoroutineUtility.CurveRoutine(fadeDuration, fadeCurve, (t, v) =>
            {
                SetColor(Color.Lerp(start, target, v));
            }));
        }
        else
        {
            SetColor(target);
        }
    }

    public virtual void SetAlpha(float alpha, bool affectFrame = true)
    {
        SlotSymbol.alpha = alpha;
    }
    public virtual void SetColor(Color c)
    {
        SlotSymbol.color = c;
    }
    public virtual void SetScale(Vector3 scale)
    {
        SlotSymbol.scale = scale;
    }
    public virtual void SetCoords(Vector2Int id)
    {
        this.slotID = id;
    }

    public virtual Vector2Int GetCoords()
    {
        return slotID;
    }

    public virtual void SetSortingOrder(int sortingOrder)
    {
        SlotSymbol?.SetSortingOrder(sortingOrder);
    }
    #endregion

    #region Utils
    public virtual void Trigger()
    {
        TriggerAnimation();
    }
    /// <summary>
    /// Casts with "as", so it returns null when the symbol is missing or is of another type.
    /// </summary>
    public SLOTSYMBOL GetSlotSymbol<SLOTSYMBOL>() where SLOTSYMBOL : SlotSymbolBase
    {
        return SlotSymbol as SLOTSYMBOL;
    }
    #endregion
}
