/*
 * Implements the win-line frame with sprite renderers: the frame's alpha, sort order and active
 * state map to one SpriteRendererGroupMember, and the master fade maps to an AlphaRendererGroup.
 */
using UnityEngine;

public class GridWinlineFrameSpriteRenderer : GridWinlineFrame
{

    [SerializeField] protected AlphaRendererGroup masterGroup;

    [SerializeField] protected SpriteRendererGroupMember frame;

    public override bool frameActive
    {
        get => frame.gameObject.activeSelf;
        set => frame.gameObject.SetActive(value);
    }

    public override bool masterGroupActive
    {
        get => masterGroup.gameObject.activeSelf;
        set => masterGroup.gameObject.SetActive(value);
    }

    protected override void Reset()
    {
    }

    protected override void Start()
    {
        frame.spriteRenderer.sortingLayerName = sortingLayer;
        // On start the frame draws one order above the configured sortingOrder, begins fully
        // transparent, and its master group begins opaque.
        frame.spriteRenderer.sortingOrder = sortingOrder + 1;
        ResetFrame();
        SetElementsAlpha(0);
        SetMasterAlpha(1);
    }

    public override void SetElementsAlpha(float value)
    {
        frame.Alpha = value;
    }

    public override void SetMasterAlpha(float value)
    {
        masterGroup.Alpha = value;
    }

    public override void SetSortingOrder(int slotSortingOrder)
    {
        // Places the frame one order below the slot's, so slot order 10 puts the frame at 9,
        // behind the symbol.
        frame.spriteRenderer.sortingOrder = slotSortingOrder - 1;
    }
}
