/*
 * Window that renders through a CanvasGroup. Its alpha maps to the group's alpha, and the
 * effective interaction state drives both interactable and blocksRaycasts. Animated open and close
 * fade the alpha between 0 and 1 with a cubic ease-out while scaling between 0.95 and full size,
 * and context validation is also forwarded to the active popup.
 */
using System.Collections;
using System.Collections.Generic;
using QuavoVia.Easing;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupVideoDeckWindow : AbstractVideoDeckWindow
{
    protected CanvasGroup canvasGroup;

    public override float alpha { get => canvasGroup.alpha; set => canvasGroup.alpha = value; }

    
    protected override void Awake()
    {
        base.Awake();
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public override void ContextValidation(DeckContextData contextData)
    {
        base.ContextValidation(contextData);

        activePopup?.ContextValidation(contextData);
    }

    protected override void OnInteractableValidationStateChange(bool interactionState)
    {
        canvasGroup.interactable = canvasGroup.blocksRaycasts = interactionState;
    }
    
    protected override void CloseImmediateInternal()
    {
        alpha = 0.0f;
        interactable = false;
    }

    protected override void OpenImmediateInternal()
    {
        alpha = 1.0f;
        interactable = true;
    }
    
    protected override IEnumerator CloseInternal()
    {
        // Interaction is cut before the fade out, and OpenInternal sets it back only after its own
        // fade finishes.
        interactable = false;

        yield return CoroutineUtility.FloatRoutine(1f, 0, 0.5f, EaseStyle.CubicEaseOut, onUpdate =>
        {
            alpha = onUpdate.value;        
            // Scale lerps by onUpdate.time rather than by the alpha value, so close and open
            // follow the same 0.95-to-1 scale path.
            transform.localScale = Vector3.Lerp(new Vector3(0.95f, 0.95f, 1), Vector3.one, onUpdate.time);
        });
    }

    protected override IEnumerator OpenInternal()
    {
        yield return CoroutineUtility.FloatRoutine(0, 1f, 0.5f, EaseStyle.CubicEaseOut, onUpdate =>
        {
            alpha = onUpdate.value;        
            transform.localScale = Vector3.Lerp(new Vector3(0.95f, 0.95f, 1), Vector3.one, onUpdate.time);
        });

        interactable = true;
    }
}
