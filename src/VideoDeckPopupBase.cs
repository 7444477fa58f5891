/*
 * Popup window that belongs to an owner window and asks that owner to open or close it. Initialize
 * must set the owner before CloseMe, OpenMe or ContextValidation runs. The open and close
 * coroutines fade the canvas group over 0.5 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using QuavoVia.Easing;
using UnityEngine;

public class VideoDeckPopupBase : CanvasGroupVideoDeckWindow
{
    protected AbstractVideoDeckWindow ownerWindow;

    public virtual void Initialize(AbstractVideoDeckWindow ownerWindow)
    {
        this.ownerWindow = ownerWindow;
    }

    public override void ContextValidation(DeckContextData contextData)
    {
        base.ContextValidation(contextData);
        if (!validContext)
        {
            ownerWindow.ClosePopup();
        }
    }

    public void CloseMe()
    {
        // Closing is requested only when the popup is fully open and no transition is running;
        // OpenMe does the same for a fully closed popup.
        if (!isClosing && !isOpening && isEnabled)
        {
            ownerWindow.ClosePopup();
        }
    }

    public void OpenMe()
    {
		if (!isClosing && !isOpening && !isEnabled)
		{
            ownerWindow.OpenPopup(id);
		}	
    }

    protected override IEnumerator CloseInternal()
    {
        // Interaction is switched off before fading out, so the popup cannot be used while it
        // disappears.
        interactable = false;

        yield return CoroutineUtility.FloatRoutine(1f, 0f, 0.5f, EaseStyle.CubicEaseOut, delegate (UpdateResult<float> result)
        {
            canvasGroup.alpha = result.value;
        });
    }

    protected override IEnumerator OpenInternal()
    {
        canvasGroup.blocksRaycasts = true;
        yield return CoroutineUtility.FloatRoutine(0f, 1f, 0.5f, EaseStyle.CubicEaseOut, delegate (UpdateResult<float> result)
        {
            canvasGroup.alpha = result.value;
        });
        interactable = true;
        canvasGroup.blocksRaycasts = true;
    }
}
