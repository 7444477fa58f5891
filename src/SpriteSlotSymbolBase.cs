/*
 * Implements the slot symbol's renderer, position, scale, color, alpha and sorting members on one
 * SpriteRenderer. Every transform member reads and writes that renderer's own transform, not this
 * component's. Awake stores the renderer's starting local scale as the default scale. Sprites can
 * be copied from another symbol or set directly.
 */
using DG.Tweening;
using UnityEngine;

public class SpriteSlotSymbolBase : SlotSymbolBase
{
    [SerializeField] protected SpriteRenderer m_SpriteRenderer;

    public override Renderer render => m_SpriteRenderer;

    public override Vector3 localPosition 
    {
        get => m_SpriteRenderer.transform.localPosition;
        set => m_SpriteRenderer.transform.localPosition = value;
    }
    public override Vector3 position 
    {
        get => m_SpriteRenderer.transform.position;
        set => m_SpriteRenderer.transform.position = value;
    }

    public override Vector3 scale
    {
        get => m_SpriteRenderer.transform.localScale;
        set => m_SpriteRenderer.transform.localScale = value;
    }

    public override Color color
    {
        get => m_SpriteRenderer.color;
        set => m_SpriteRenderer.color = value;
    }

    public override float alpha
    {
        get => m_SpriteRenderer.color.a;
        // Only the alpha channel changes, through the SetAlpha helper; reading returns color.a.
        set => m_SpriteRenderer.SetAlpha(value);
    }

    protected virtual void Awake() 
    {
        defaultRenderScale = m_SpriteRenderer.transform.localScale;
    }

    public override void SetSortingOrder(int sortingOrder)
    {
        m_SpriteRenderer.sortingOrder = sortingOrder;
    }

    public virtual void SetLayer(string layerName)
    {
        m_SpriteRenderer.sortingLayerName = layerName;
    }

    public override void SetSprite(SlotSymbolBase from)
    {
        // The cast throws InvalidCastException when from is another kind of SlotSymbolBase, so
        // both symbols must be sprite-based.
        var fromSpriteSymbol = (SpriteSlotSymbolBase)from;
        m_SpriteRenderer.sprite = fromSpriteSymbol.m_SpriteRenderer.sprite;
    }

    public virtual void SetSprite(Sprite sprite)
    {
        m_SpriteRenderer.sprite = sprite;
    }

    public void ToggleMaskInteractions(SpriteMaskInteraction newInteraction)
    {
        m_SpriteRenderer.maskInteraction = newInteraction;
    }
}
