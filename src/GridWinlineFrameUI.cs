/*
 * Implements the win-line frame for UI canvases. One CanvasGroup drives the master fade, a second
 * drives the frame fade, and the frame's own Canvas controls draw order.
 */
using UnityEngine;

public class GridWinlineFrameUI : GridWinlineFrame
{
    [SerializeField] protected Canvas frameCanvas;
    [SerializeField] protected CanvasGroup masterGroup;
    [SerializeField] protected CanvasGroup frameGroup;

    public override bool frameActive
    {
        get => frameGroup.gameObject.activeSelf;
        set => frameGroup.gameObject.SetActive(value);
    }

    public override bool masterGroupActive
    {
        get => masterGroup.gameObject.activeSelf;
        set => masterGroup.gameObject.SetActive(value);
    }

    protected override void Reset()
    {
        // Editor Reset fills the references from the first two child CanvasGroups in hierarchy
        // order, the second also supplying the frame Canvas. With fewer than two groups, the
        // fields stay as they were.
        var canvasGroups = GetComponentsInChildren<CanvasGroup>();
        if (canvasGroups.Length < 2)
            return;

        masterGroup = canvasGroups[0];
        frameGroup = canvasGroups[1];
        frameCanvas = canvasGroups[1].GetComponent<Canvas>();
    }

    protected override void Start()
    {
        frameCanvas.sortingLayerName = sortingLayer;
        // As in the sprite version, the frame starts one order above sortingOrder, invisible,
        // under an opaque master group.
        frameCanvas.sortingOrder = sortingOrder + 1;
        ResetFrame();
        SetElementsAlpha(0);
        SetMasterAlpha(1);
    }

    public override void SetElementsAlpha(float value)
    {
        frameGroup.alpha = value;
    }

    public override void SetMasterAlpha(float value)
    {
        masterGroup.alpha = value;
    }

    public override void SetSortingOrder(int slotSortingOrder)
    {
        // Puts the frame canvas one order behind the slot, e.g. slot order 5 gives 4.
        frameCanvas.sortingOrder = slotSortingOrder - 1;
    }
}
