/*
 * Slot symbol drawn by a UI Image. Position, scale, color and alpha all read and write the image
 * and its transform. Draw order comes from sibling index rather than a renderer sorting order.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageSlotSymbols : SlotSymbolBase
{
    [SerializeField] protected Image image;

    /// <summary>
    /// Has no setter or initializer, so it always returns null; this symbol has no Renderer.
    /// </summary>
    public override Renderer render { get; }
    public override Vector3 localPosition { get => image.transform.localPosition; set => image.transform.localPosition = value; }
    public override Vector3 position { get => image.transform.position; set => image.transform.position = value; }
    public override Color color { get => image.color; set => image.color = value; }
    public override Vector3 scale { get => image.transform.localScale; set => image.transform.localScale = value; }
    public override float alpha { get => image.color.a; set {
            // Color is a struct, so it is copied, changed and assigned back.
            Color color = image.color;
            color.a = value;
            image.color = color;
        } }

    public override void SetSortingOrder(int sortingOrder)
    {
        transform.SetSiblingIndex(sortingOrder);
    }

    public override void SetSprite(SlotSymbolBase from)
    {
        // Throws an invalid cast exception when given a symbol of another type.
        ImageSlotSymbols symbol = (ImageSlotSymbols)from;
        image.sprite = symbol.image.sprite;
    }

    public virtual void SetSprite(Sprite sprite)
    {
        image.sprite = sprite;
    }
}
