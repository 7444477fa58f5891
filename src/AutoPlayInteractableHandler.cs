/*
 * Holds the interactable elements autoplay may pick from, and Interact triggers one chosen at
 * random and then empties the list. Elements are collected only while GameTerminal's hack flag is
 * on, so otherwise Interact finds nothing and returns.
 */
using com.telbeno.common.log;

using System.Collections.Generic;

using UnityEngine;

public class AutoPlayInteractableHandler
{
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(AutoPlayInteractableHandler));

    private List<IInteractableElement> elements = new List<IInteractableElement>(5);
    
    public void AddElement(IInteractableElement element)
    {
        if (!GameTerminal.Instance.isHacksEnabled)
        {
            return;
        }

        elements.Add(element);
    }

    public void AddElements(IInteractableElement[] newElements)
    {
        if (!GameTerminal.Instance.isHacksEnabled)
        {
            return;
        }

        elements.AddRange(newElements);
    }

    public void Interact()
    {
        logger.PLAYER_DEBUG(GameLogCategory.AUTOPLAY, $"Try to interact with {elements}");

        if (elements.Count == 0)
        {
            return;
        }
        
        elements.GetRandom().Interact();
        // Clearing after each interaction means elements must be added again before the next
        // Interact.
        Clear();

        logger.PLAYER_DEBUG(GameLogCategory.AUTOPLAY, $"Interacting with IInteractableElement");    
    }

    public void Clear()
    {
        elements.Clear();
    }
}
