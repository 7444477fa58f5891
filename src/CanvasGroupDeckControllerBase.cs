/*
 * Canvas-group variant of the deck controller. Opacity and Interactable read and write the
 * CanvasGroup on the same object, and showing or hiding the deck sets its alpha, raycast blocking
 * and interactivity fully on or fully off.
 */
using UnityEngine;
using QuavoVia.Easing;
using UnityEngine.Rendering.Universal;
using com.telbeno.common.log;

[RequireComponent(typeof(CanvasGroup))]
public abstract class CanvasGroupDeckControllerBase<T, WINDOW> : AbstractVideoDeckController<T, WINDOW> where T : AbstractVideoDeckController<T, WINDOW>
                                                                               where WINDOW : AbstractVideoDeckWindow
{    
    protected CanvasGroup       deckCanvasGroup;
    
    public override bool Interactable { get => deckCanvasGroup.interactable; protected set => deckCanvasGroup.interactable = value; }
    public override float Opacity { get => deckCanvasGroup.alpha; protected set => deckCanvasGroup.alpha = value; }

    protected override void Awake()
    {
        base.Awake();
        
        // Fetched after base.Awake, which returns early for a disabled deck without preventing
        // this line from running.
        deckCanvasGroup = GetComponent<CanvasGroup>();
    }

    public override void ShowDeck()
    {
        base.ShowDeck();
        
        deckCanvasGroup.alpha = 1f;
        deckCanvasGroup.blocksRaycasts = true;
        deckCanvasGroup.interactable = true;
    }

    public override void HideDeck()
    {
        base.HideDeck();
        
        deckCanvasGroup.alpha = 0f;
        deckCanvasGroup.blocksRaycasts = false;
        deckCanvasGroup.interactable = false;
    }
}
