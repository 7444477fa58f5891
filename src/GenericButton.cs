/*
 * Turns pointer input into press, release, cancel and click events for a button, taking input
 * either from collider mouse messages or from UI pointer events as useUIEventHandler selects. A
 * press sets pressed and inputValid, leaving while pressed clears inputValid, and a release clicks
 * only if the press is still valid. Otherwise Update cancels on the next left-button release. A
 * button with masterButton set forwards all its input to the master, and the master passes its
 * state changes, visual hooks and click events on to that one slave.
 */
using System;
using System.Collections;
using _Core._Scripts.Utility;
using com.telbeno.cabinet.context;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Base class for all buttons
/// </summary>
public abstract class GenericButton : MonoBehaviour,
        IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    [Header("GENERIC BUTTON")]
    [Space]

    /// <summary>
    /// Call this to interact with the button, you can subscribe to receive a callback when player click this button
    /// </summary>
    public UnityEvent onClick;

    [Header("Generic Settings")]
    [Tooltip("Use this to process UI mouse/pointer events")]
    [SerializeField]
    protected bool useUIEventHandler = false;

    /// <summary>
    /// When set, the click fires from OnInputDownInternal on press; otherwise it fires from
    /// OnInputUpInternal on release.
    /// </summary>
    [Tooltip("Use this to trigger on click event when button is down")]
    [SerializeField]
    protected bool eventOnButtonDown = false;

    [Tooltip("Use this to lock button direct click while autoplay is on")]
    [SerializeField]
    protected bool disabledInAutoPlayMode = false;

    [Header("Master Button")]
    [Tooltip("If you assign this, this button will replicate the master button behaviour")]
    [SerializeField]
    protected GenericButton masterButton = null;

    /// <summary>
    /// Set by the slave's SetSlaveMode; a master holds only one slave, so linking a second slave
    /// replaces the first.
    /// </summary>
    protected GenericButton slaveButton;

    [field: SerializeField][field: ReadOnlyAttribute][field: Header("Button state debug propreties")]
    protected bool disabled { get; set; }
    [field: SerializeField][field: ReadOnlyAttribute]
    protected bool interactable { get; set; } = true;
    [field: SerializeField][field: ReadOnlyAttribute]
    protected bool pressed { get; set; } = false;
    [field: SerializeField][field: ReadOnlyAttribute]
    protected bool inputValid { get; set; } = false;

    /// <summary>
    /// True once a master is assigned; every input handler then forwards to the master, and Update
    /// does nothing.
    /// </summary>
    protected bool slaveButtonMode => masterButton != null;


    /// <summary>
    /// Subcribe here to receive a sender callback when this button is clicked
    /// </summary>
    public event Action<GenericButton> onClickEvent;

    public virtual bool Interactable
    {
        get
        {
            // Starts from the stored flag. The callback passed to IfInstanceNotNull can only turn
            // it to false, while the autoplay terminal reports Active, and if the callback does
            // not run the stored flag is returned as is.
            bool isInteractable = interactable;

            if (disabledInAutoPlayMode)
            {
                Singleton<AutoplayTerminal>.IfInstanceNotNull
                (
                    autoplayTerminal =>
                    {
                        isInteractable = interactable && !autoplayTerminal.Active;
                    }
                );
            }

            return isInteractable;
        }
        set
        {
            // Stores the value and pushes it to the slave even when it equals the current value.
            this.interactable = value;
            if (slaveButton != null)
            {
                this.slaveButton.Interactable = value;
            }
        }
    }

    protected bool CursorUp => Input.GetMouseButtonUp(0);

    public virtual bool Disabled
    {
        get { return disabled; }
        set
        {
            // Only a real change stores the value, runs OnDisableChange and reaches the slave, so
            // setting the same value again does nothing.
            if (value != disabled)
            {
                disabled = value;
                OnDisableChange();
                if (slaveButton != null)
                {
                    slaveButton.Disabled = value;
                }
            }
        }
    }

    protected virtual void Awake()
    {
        if (this.masterButton != null)
        {
            SetSlaveMode(this.masterButton);
        }
    }

    /// <summary>
    /// Links this button as the master's slave and copies the master's current Disabled and
    /// computed Interactable through the setters. If the master reads as not interactable because
    /// of autoplay at this moment, false is stored here.
    /// </summary>
    public void SetSlaveMode(GenericButton masterButton)
    {
        this.masterButton = masterButton;
        masterButton.slaveButton = this;
        Disabled = masterButton.Disabled;
        Interactable = masterButton.Interactable;
    }

    /// <summary>
    /// Clears pressed without calling OnRelease or OnCancel, so no release visuals run, and the
    /// pending release or cancel no longer happens.
    /// </summary>
    public void ForcePressedRelease()
    {
        this.pressed = false;
    }

    protected virtual void OnDisableChange() { }
    protected virtual void OnPressed() { }
    protected virtual void OnRelease() { }
    protected virtual void OnCancel() { }

    /// <summary>
    /// Entry point shared by both input paths; DoSimulateClick skips this Interactable check by
    /// calling the internal method directly.
    /// </summary>
    private void OnInputDown()
    {
        if (!Interactable)
        {
            return;
        }
        OnInputDownInternal();
    }
    protected virtual void OnInputDownInternal()
    {
        // A second down while already pressed is ignored. inputValid is reset so that a new press
        // starts valid even after an earlier exit.
        if (!disabled && !pressed)
        {
            pressed = true;
            inputValid = true;
            OnPressed();
            // Only the slave's visual hook runs; the slave's own pressed state is left untouched.
            slaveButton?.OnPressed();
            if (eventOnButtonDown)
            {
                InvokeOnClickEvent();
            }
        }

    }

    private void OnInputUp()
    {
        if (!Interactable)
        {
            return;
        }
        OnInputUpInternal();
    }
    protected virtual void OnInputUpInternal()
    {
        // A release counts only if the pointer never exited during the press. Otherwise pressed
        // stays true so that Update can cancel it.
        if (pressed && inputValid)
        {
            pressed = false;

            OnRelease();
            slaveButton?.OnRelease();
            if (!eventOnButtonDown)
            {
                InvokeOnClickEvent();
            }
        }
    }

    private void OnInputExit()
    {
        if (!Interactable)
        {
            return;
        }
        OnInputExitInternal();
    }
    protected virtual void OnInputExitInternal()
    {
        if (!Interactable)
        {
            return;
        }

        // Exiting keeps the press alive but marks it invalid, so the later release does not click.
        if (pressed)
        {
            inputValid = false;
        }
    }
    protected virtual void OnMouseDown()
    {
        // On a slave, collider messages go to the master through whichever path the master listens
        // on; null is passed as event data because none exists here.
        if (slaveButtonMode)
        {
            if (masterButton.useUIEventHandler)
            {
                masterButton.OnPointerDown(null);
            }
            else
            {
                masterButton.OnMouseDown();
            }

            return;
        }

        if (!Interactable)
        {
            return;
        }

        // With UI events selected, collider messages are ignored so that one click is not handled
        // twice.
        if (useUIEventHandler)
        {
            return;
        }

        // Mouse input is also dropped while GameTerminal's hardwareControl reports the UI context.
        if (GameTerminal.Instance.hardwareControl.containsAny(new ControlContext[] { ControlContext.UI }))
            return;

        OnInputDown();
    }

    protected virtual void OnMouseUp()
    {
        if (slaveButtonMode)
        {
            if (masterButton.useUIEventHandler)
            {
                masterButton.OnPointerUp(null);
            }
            else
            {
                masterButton.OnMouseUp();
            }

            return;
        }

        if (!Interactable)
        {
            return;
        }

        if (useUIEventHandler)
        {
            return;
        }

        if (GameTerminal.Instance.hardwareControl.containsAny(new ControlContext[] { ControlContext.UI }))
            return;

        OnInputUp();
    }

    protected virtual void OnMouseExit()
    {
        if (slaveButtonMode)
        {
            if (masterButton.useUIEventHandler)
            {
                masterButton.OnPointerExit(null);
            }
            else
            {
                masterButton.OnMouseExit();
            }

            return;
        }

        if (!Interactable)
        {
            return;
        }

        if (useUIEventHandler)
        {
            return;
        }

        if (GameTerminal.Instance.hardwareControl.containsAny(new ControlContext[] { ControlContext.UI }))
            return;

        OnInputExit();
    }

    protected virtual void SetMaterialColor(Color color) { }

    protected virtual void SetTextColor(Color color) { }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (slaveButtonMode)
        {
            if (masterButton.useUIEventHandler)
            {
                masterButton.OnPointerDown(eventData);
            }
            else
            {
                masterButton.OnMouseDown();
            }

            return;
        }

        // Pointer events are ignored unless this button uses the UI path.
        if (!useUIEventHandler)
        {
            return;
        }

        OnInputDown();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (slaveButtonMode)
        {
            if (masterButton.useUIEventHandler)
            {
                masterButton.OnPointerUp(eventData);
            }
            else
            {
                masterButton.OnMouseUp();
            }

            return;
        }

        if (!useUIEventHandler)
        {
            return;
        }
        OnInputUp();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (slaveButtonMode)
        {
            if (masterButton.useUIEventHandler)
            {
                masterButton.OnPointerExit(eventData);
            }
            else
            {
                masterButton.OnMouseExit();
            }

            return;
        }

        if (!useUIEventHandler)
        {
            return;
        }
        OnInputExit();
    }

    protected virtual void Update()
    {
        if (slaveButtonMode)
        {
            return;
        }

        // Cancels a press that an exit invalidated once the left mouse button is released
        // anywhere; CursorUp is true only in the frame of that release.
        if (pressed && !inputValid && CursorUp)
        {
            pressed = false;
            OnCancel();
        }
    }

    /// <summary>
    /// Simulate a click on this button
    /// </summary>
    public void DoSimulateClick()
    {
        // A slave simulates the click on its master, and the master's click then reaches the slave
        // through InvokeOnClickEvent.
        if (slaveButtonMode)
        {
            masterButton.DoSimulateClick();
            return;
        }

        StartCoroutine(SimulateClickCoroutine());
    }

    /// <summary>
    /// Calls the internal handlers directly. This skips Interactable and the mouse context checks
    /// but still obeys disabled, pressed and inputValid, with down and up separated by ClickDelay
    /// seconds.
    /// </summary>
    private IEnumerator SimulateClickCoroutine()
    {
        OnInputDownInternal();
        yield return WaitForSecondsCustom.Get(ClickDelay());
        OnInputUpInternal();
    }

    protected void InvokeOnClickEvent()
    {
        // A disabled button suppresses every listener, the slave's included, even when the press
        // itself went through.
        if (disabled)
        {
            return;
        }
        onClickEvent?.Invoke(this);
        onClick?.Invoke();
        // The slave's listeners fire after this button's, passing through the slave's own disabled
        // check.
        this.slaveButton?.InvokeOnClickEvent();
    }

    private float ClickDelay()
    {
        // Returns 0.12 seconds normally and 0.5 while MainButtonBar reports autoplay on.
        if (!MainButtonBar.instance.IsAutoPlayOn)
            return 0.12f;
        else
            return 0.5f;
    }
}
