/*
 * Defines the window side of the deck. Each window opens and closes either instantly or through an
 * animated coroutine, keeps flags for its current phase, and owns a set of popups of which at most
 * one is active. A window's effective interactivity combines its interactable flag with whether
 * the hardware's current owner context is one it accepts. Subclasses supply the visuals through
 * the abstract Internal methods and the interaction callback, and DeckContextData carries the
 * hardware snapshot used for the context check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public struct DeckContextData
{
    public com.telbeno.cabinet.context.ControlContext ownerContext;
    public com.telbeno.cabinet.context.ControlContext[] activeContexts;
    public com.telbeno.cabinet.context.ControlState state;

    /// <summary>
    /// activeContexts is copied into a new array, so the snapshot stays fixed when the hardware
    /// control's collection later changes.
    /// </summary>
    public static DeckContextData GetContextData(com.telbeno.cabinet.context.HardwareControl hardwareControl)
    {
        return new DeckContextData
        {
            state = hardwareControl.state,
            activeContexts = System.Linq.Enumerable.ToArray(hardwareControl.activeContexts),
            ownerContext = hardwareControl.ContextOwner
        };
    }
}

public abstract class AbstractVideoDeckWindow : MonoBehaviour
{
    /// <summary>
    /// The id is the GameObject name, and both controllers and windows key their dictionaries by
    /// it.
    /// </summary>
    public string        id => name;
    public bool          isEnabled { get; private set; }
    public bool          isOpening { get; private set; }
    public bool          isClosing { get; private set; }
    public abstract float alpha { get; set; }

    bool isInteractable;

    [System.Serializable]
    protected class ContextContainer
    {
        [SerializeField] public com.telbeno.cabinet.context.ControlContext ownerContext = com.telbeno.cabinet.context.ControlContext.DEFAULT;
    }

    /// <summary>
    /// Lists the owner contexts this window accepts. With an empty list the window is never valid
    /// unless ignoreContext is set.
    /// </summary>
    [SerializeField] protected List<ContextContainer>  validContextsContainer = new List<ContextContainer>();
    [Header("Valid context combination checks")]
    [SerializeField] protected bool                    ignoreContext;

    [SerializeField] protected VideoDeckPopupBase[]          popups = new VideoDeckPopupBase[] { };

    protected Dictionary<string, VideoDeckPopupBase> popupsDictionary = new Dictionary<string, VideoDeckPopupBase>();

    protected VideoDeckPopupBase activePopup;
    protected Coroutine      changePopupCoroutine;

    public bool interactable
    {
        get => isInteractable;
        set
        {
            isInteractable = value;
            UpdateInteractableStateInternal();
        }
    }

    public bool validContext { get; protected set; }


    protected virtual void Awake()
    {
        // Each popup receives this window through Initialize before it is keyed by id. A duplicate
        // id makes Dictionary.Add throw.
        foreach (var popup in popups)
        {
            popup.Initialize(this);
            popupsDictionary.Add(popup.id, popup);
        }
    }

    /// <summary>
    /// The window is valid when ignoreContext is set or when any container lists the snapshot's
    /// owner context. Only the owner is compared, not the active contexts or the state, and the
    /// result goes straight to the subclass.
    /// </summary>
    public virtual void ContextValidation(DeckContextData contextData)
    {
        if (ignoreContext)
        {
            validContext = true;
            UpdateInteractableStateInternal();
            return;
        }

        validContext = false;

        if (validContextsContainer.Find(x => x.ownerContext == contextData.ownerContext) != null)
        {
            validContext = true;
        }
        
        UpdateInteractableStateInternal();
    }

    protected void UpdateInteractableStateInternal()
    {
        // The subclass gets true only when both checks pass. For example, interactable true with
        // an owner missing from the list gives false.
        OnInteractableValidationStateChange(isInteractable && validContext);
    }

    protected abstract void OnInteractableValidationStateChange(bool interactionState);
    protected abstract IEnumerator OpenInternal();
    protected abstract IEnumerator CloseInternal();
    protected abstract void OpenImmediateInternal();
    protected abstract void CloseImmediateInternal();

    /// <summary>
    /// isEnabled turns true only after OpenInternal and the end hook finish. By default the start
    /// hook closes any open popup instantly.
    /// </summary>
    public IEnumerator Open()
    {
        isOpening = true;
        isClosing = false;
        
        OnWindowOpenStart();

        yield return OpenInternal();
        
        OnWindowOpenEnd();

        isOpening = false;
        isEnabled = true;
    }

    public IEnumerator Close()
    {
        isClosing = true;
        isOpening = false;

        OnWindowCloseStart();

        yield return CloseInternal();
        
        OnWindowCloseEnd();

        isClosing = false;
        isEnabled = false;
    }

    /// <summary>
    /// The flags are set before the hooks run, so the window already reports itself enabled inside
    /// them.
    /// </summary>
    public void OpenImmediate()
    {
        isClosing = false;
        isOpening = false;
        isEnabled = true;

        OnWindowOpenStart();
        OpenImmediateInternal();
        OnWindowOpenEnd();
    }

    public void CloseImmediate()
    {
        isClosing = false;
        isOpening = false;
        isEnabled = false;

        OnWindowCloseStart();
        CloseImmediateInternal();
        OnWindowCloseEnd();
    }
    
    protected virtual void OnWindowOpenStart()
    {
        ClosePopup(false);
    }
    
    protected virtual void OnWindowOpenEnd()
    {
        
    }
    
    protected virtual void OnWindowCloseStart()
    {
        
    }

    protected virtual void OnWindowCloseEnd()
    {
        ClosePopup(false);
    }
    
    public virtual VideoDeckPopupBase OpenPopup(string id, bool transitionIn = true, bool transitionOut = false, System.Action onPopupChanged = null)
    {
        //Find new popup
        if (popupsDictionary.TryGetValue(id, out VideoDeckPopupBase newPopup))
        {
            //Already in desired popup
            if (activePopup != null && activePopup == newPopup) return activePopup;

            //Stop previous coroutine
            if (changePopupCoroutine != null)
            {
                StopCoroutine(changePopupCoroutine);
            }

            // The old popup's own popups are closed instantly before the old popup closes. Then
            // the new popup opens and is validated against a fresh hardware snapshot.
            IEnumerator ChangePopup()
            {
                if (activePopup != null)
                {
                    activePopup.ClosePopup(false);

                    if (transitionOut)
                    {
                        yield return activePopup?.Close();
                    }
                    else
                    {
                        activePopup?.CloseImmediate();
                    }
                }

                activePopup = newPopup;

                if (transitionIn)
                {
                    yield return activePopup?.Open();
                }
                else
                {
                    activePopup?.OpenImmediate();
                }
                
                newPopup.ContextValidation(DeckContextData.GetContextData(GameTerminal.Instance.hardwareControl));

                onPopupChanged?.Invoke();
            }
            
            changePopupCoroutine = StartCoroutine(ChangePopup());

            return newPopup;
        }

        return null;
    }

    /// <summary>
    /// Returns null when no popup is open. Otherwise it returns whatever activePopup holds when the
    /// coroutine first yields or ends: null after an instant close, or the closing popup while an
    /// animated close is still running.
    /// </summary>
    public virtual VideoDeckPopupBase ClosePopup(bool transitionOut = true, System.Action onPopupChanged = null)
    {
        if (activePopup == null) return null;
        
        if (changePopupCoroutine != null)
        {
            StopCoroutine(changePopupCoroutine);
        }

        IEnumerator ChangePopup()
        {
            activePopup.ClosePopup(false);

            if (transitionOut)
            {
                yield return activePopup?.Close();
            }
            else
            {
                activePopup?.CloseImmediate();
            }

            activePopup = null;

            onPopupChanged?.Invoke();
        }
        
        changePopupCoroutine = StartCoroutine(ChangePopup());

        return activePopup;
    }
}
