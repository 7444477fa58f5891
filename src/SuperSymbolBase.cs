/*
 * Manages super symbols: overlay objects that each cover a group of grid slots listed by index.
 * Setting one shows its overlay, writes the given symbol type into every covered slot and hides
 * each covered slot's own symbol object. Resetting one sets the covered slots' alpha to 1 and
 * hides the overlay. FindSuperSymbol maps a single slot index back to the overlay that covers it.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class SuperSymbolBase : MonoBehaviour
{
    [Header("Grid")]
    [SerializeField] private AbstractGrid grid;

    [SerializeField] protected List<SuperSymbolGridSlot> superSymbolSlotList;

    public List<SuperSymbolGridSlot> SuperSymbolGridSlots => superSymbolSlotList;

    protected virtual void Awake()
    {
        // Replaces a missing serialized list with an empty one.
        if (superSymbolSlotList == null)
        {
            superSymbolSlotList = new List<SuperSymbolGridSlot>();
        }
    }
    public void SetSuperSymbol(SuperSymbolGridSlot superSymbolSlot, SymbolType symbolType)
    {
        // A null slot is ignored, so nothing is shown or changed.
        if (superSymbolSlot != null)
        {
            superSymbolSlot.gameObject.SetActive(true);
            UpdateGridInformation(symbolType, superSymbolSlot.GetGridIndexGroup());
        }

    }

    protected virtual void ResetSuperSymbol(SuperSymbolGridSlot superSymbolGridSlot)
    {
        var indexGroup = superSymbolGridSlot.GetGridIndexGroup();
        for (var i = 0; i < indexGroup.Length; i++)
        {
            grid.Slots[indexGroup[i]].SetAlpha(1f, true);
        }
        superSymbolGridSlot.gameObject.SetActive(false);
    }

    /// <summary>
    /// Does nothing when no overlay covers gridSlotIndex.
    /// </summary>
    protected virtual void ResetSuperSymbol(int gridSlotIndex)
    {
        var superSymbol = FindSuperSymbol(gridSlotIndex);
        if (superSymbol != null)
        {
            ResetSuperSymbol(superSymbol);
        }
    }

    public virtual void ResetAllSuperSymbols()
    {
        if(superSymbolSlotList != null)
        {
            if(superSymbolSlotList.Count == 0)
            {
                return;
            }

            // Only hides the overlays; unlike ResetSuperSymbol, it leaves the covered grid slots'
            // alpha as it is.
            for (var i = 0; i < superSymbolSlotList.Count; i++)
            {
                superSymbolSlotList[i].gameObject.SetActive(false);
            }
        }
    }

    protected virtual void UpdateGridInformation(SymbolType symbolType, int[] superSymbolGroup)
    {
        foreach (var gridIndex in superSymbolGroup)
        {
            grid.Slots[gridIndex].SetSymbol(symbolType);
            grid.Slots[gridIndex].SlotSymbol.gameObject.SetActive(false);
        }
    }

    public virtual SuperSymbolGridSlot FindSuperSymbol(int slotIndex)
    {
        if (superSymbolSlotList != null)
        {
            if (superSymbolSlotList.Count > 0)
            {
                for (var i = 0; i < superSymbolSlotList.Count; i++)
                {
                    var superSymbol = superSymbolSlotList[i];
                    // Returns the first overlay in list order whose group contains the index, so
                    // with overlapping groups the earlier entry wins. For example, groups {0,1}
                    // and {1,2} both cover slot 1, and the first is returned.
                    if (superSymbol.GetGridIndexGroup().Contains(slotIndex))
                    {
                        return superSymbol;
                    }
                }
            }
        }

        return null;
    }    
}
