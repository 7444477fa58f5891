/*
 * Sets up a singleton controller for a deck of windows shown on a second display. On Awake it
 * either deactivates itself, when the deck is disabled, or points the base camera and its stacked
 * cameras at a display and collects the child windows by name. On Start it closes every window,
 * subscribes to hardware context changes and opens the default window. After that, one window is
 * active at a time: ChangeWindow swaps it through a coroutine, and each hardware context or state
 * change re-validates it. ShowDeck and HideDeck toggle the base camera and raise their events.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using com.telbeno.cabinet;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;

public abstract class AbstractVideoDeckController<T, WINDOW> : Singleton<T> where T : AbstractVideoDeckController<T, WINDOW>
                                                                           where WINDOW : AbstractVideoDeckWindow
{
    [SerializeField] protected Camera                  baseCamera;
    [SerializeField] protected WINDOW                  defaultWindow;
    protected WINDOW[]                     windowsArray;
    protected Dictionary<string, WINDOW>   windowsDictionary = new Dictionary<string, WINDOW>();
    protected WINDOW                       activeWindow;
    protected Coroutine                    changeWindowCoroutine;

    public UnityEvent<WINDOW> OnWindowChangeStartedEvent;
    public UnityEvent<WINDOW> OnWindowChangeEndedEvent;

    public UnityEvent OnDeckShowEvent;
    public UnityEvent OnDeckHideEvent;

    const bool forceLightSimMode = false;

    public abstract float Opacity { get; protected set; }
    public abstract bool Interactable { get; protected set; }

    protected com.telbeno.cabinet.context.HardwareControl   hardwareControl => GameTerminal.Instance.hardwareControl;

    protected override void Awake()
    {
        // When Setup fails, the object is already deactivated and base.Awake is skipped, so the
        // Singleton base never runs for a disabled deck.
        if (!Setup())
            return;

        base.Awake();

        TouchHandlerSetup();

        //Store all deck windows
        windowsArray = GetComponentsInChildren<WINDOW>().Where(window => !(window is VideoDeckPopupBase)).ToArray();

        foreach (WINDOW window in windowsArray)
        {
            // Keys are GameObject names, because id returns name. Two windows with the same name
            // make Dictionary.Add throw, which ends Awake early.
            windowsDictionary.Add(window.id, window);
        }
    }

    bool Setup()
    {
        if (!Cabinet.model.videoDeckEnabled.Value)
        {
            gameObject.SetActive(false);
            return false;
        }

        var urpCamData = baseCamera.GetUniversalAdditionalCameraData();

        // In the editor the deck renders full-size to display index 2. In a build it goes to index
        // 1, covering only the bottom 35% of the viewport in light-sim mode. In both cases every
        // stacked URP camera copies the base camera's rect and display.
        if (Application.isEditor)
        {
            baseCamera.targetDisplay = 2;
            baseCamera.rect = new Rect(0, 0, 1, 1);

            for (int i = 0; i < urpCamData.cameraStack.Count; i++)
            {
                var stackedCamera = urpCamData.cameraStack[i];
                stackedCamera.rect = baseCamera.rect;
                stackedCamera.targetDisplay = baseCamera.targetDisplay;
            }
        }
        else
        {
            baseCamera.targetDisplay = 1;

            if (GameTerminal.Instance.LightSimMode)
                baseCamera.rect = new Rect(0, 0, 1, 0.35f);
            else
                baseCamera.rect = new Rect(0, 0, 1, 1);

            for (int i = 0; i < urpCamData.cameraStack.Count; i++)
            {
                var stackedCamera = urpCamData.cameraStack[i];
                stackedCamera.rect = baseCamera.rect;
                stackedCamera.targetDisplay = baseCamera.targetDisplay;
            }
        }

        return true;
    }

    void TouchHandlerSetup()
    {
        // Creates the touch handler only when no instance exists yet, so several controllers share
        // one.
        if (VideoDeckTouchHandler.instance == null)
        {
            new GameObject("_VideoDeckTouchHandler_").AddComponent<VideoDeckTouchHandler>();
        }
    }

    protected virtual void Start()
    {
        //Ensure everything is closed at first
        foreach (var window in windowsArray)
        {
            window.CloseImmediate();
        }

        
        hardwareControl.OnContextsOrStateChanged += InvokeOnContextsOrStateChanged;

        //Open default window
        if (defaultWindow != null)
        {
            defaultWindow?.OpenImmediate();
            // The default window is validated against the current hardware context right after it
            // opens, the same final step ChangeWindow performs.
            defaultWindow?.ContextValidation(DeckContextData.GetContextData(hardwareControl));
            activeWindow = defaultWindow;
        }
        
    }

    void InvokeOnContextsOrStateChanged()
    {
        OnContextOwnerOrStateChanged(DeckContextData.GetContextData(hardwareControl));
    }
    
    protected virtual void OnContextOwnerOrStateChanged(DeckContextData contextData)
    {
        activeWindow?.ContextValidation(contextData);
    }


    /// <summary>
    /// Returns the target window at once, or null for an unknown id. A coroutine does the switch:
    /// it closes the old window (animated only if transitionOut), makes the new one active, opens
    /// it (animated if transitionIn), validates it, then fires the callback and the end event. With
    /// both transitions off nothing yields, so all of this finishes before the method returns. A
    /// new call stops a switch still in progress.
    /// </summary>
    public virtual WINDOW ChangeWindow(string id, bool transitionIn = true, bool transitionOut = false, System.Action onWindowChanged = null)
    {
        //Find new window
        if (windowsDictionary.TryGetValue(id, out WINDOW newWindow))
        {
            //Already in desired window
            if (activeWindow != null && activeWindow == newWindow) return activeWindow;

            //Stop previous coroutine
            if (changeWindowCoroutine != null)
            {
                StopCoroutine(changeWindowCoroutine);
            }

            IEnumerator ChangeWindow()
            {
                OnWindowChangeStartedEvent?.Invoke(newWindow);
                if (transitionOut)
                {
                    yield return activeWindow?.Close();
                }
                else
                {
                    activeWindow?.CloseImmediate();
                }

                activeWindow = newWindow;

                if (transitionIn)
                {
                    yield return activeWindow?.Open();
                }
                else
                {
                    activeWindow?.OpenImmediate();
                }
                
                newWindow.ContextValidation(DeckContextData.GetContextData(hardwareControl));
                onWindowChanged?.Invoke();
                OnWindowChangeEndedEvent?.Invoke(newWindow);
            }
            
            changeWindowCoroutine = StartCoroutine(ChangeWindow());

            return newWindow;
        }

        return null;
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (hardwareControl != null)
        {
            hardwareControl.OnContextsOrStateChanged -= InvokeOnContextsOrStateChanged;
        }
    }

    public virtual void ShowDeck()
    {
        baseCamera.enabled = true;
        OnDeckShowEvent?.Invoke();
    }

    public virtual void HideDeck()
    {
        baseCamera.enabled = false;
        OnDeckHideEvent?.Invoke();
    }
}
