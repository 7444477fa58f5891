/*
 * Defines the contract for a win-line frame that fades its elements and a master group separately
 * and sorts itself relative to a slot. Subclasses supply the rendering backend.
 */
using UnityEngine;

public abstract class GridWinlineFrame : MonoBehaviour
{
    [SerializeField] protected string sortingLayer;
    [SerializeField] protected int sortingOrder;

    public virtual bool masterGroupActive { get; set; }
    public virtual bool frameActive { get; set; }

    protected abstract void Reset();
    protected abstract void Start();
    public abstract void SetElementsAlpha(float value);
    public abstract void SetMasterAlpha(float value);
    public abstract void SetSortingOrder(int slotSortingOrder);

    public virtual void ResetFrame()
    {
    }
}
