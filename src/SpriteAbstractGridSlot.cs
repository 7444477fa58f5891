/*
 * Sprite-based grid slot. SpriteRenderer is null when the renderer isn't a SpriteRenderer, and
 * both methods do nothing unless the symbol is sprite-based.
 */
using UnityEngine;

public abstract class SpriteAbstractGridSlot : AbstractGridSlot
{
    public SpriteRenderer SpriteRenderer => render as SpriteRenderer;

    public virtual void ToggleMaskInteractions(SpriteMaskInteraction newInteraction)
    {
        (slotSymbol as SpriteSlotSymbolBase)?.ToggleMaskInteractions(newInteraction);
    }

    public virtual void SetLayer(string layer)
    {
        GetSlotSymbol<SpriteSlotSymbolBase>()?.SetLayer(layer);
    }
}
