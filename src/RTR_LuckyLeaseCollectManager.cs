/*
 * Plays the prize collection at the end of the bonus. Collect visits the grid slots column by
 * column. For each slot holding a firelink symbol, it plays a sound, runs that slot's collect
 * animation toward a fixed screen point and then reports the slot's prize through OnCollectPrize.
 * Two text objects are used in turn, one per collected prize. The target screen point is computed
 * once in Awake from the bonus camera.
 */
using System;
using System.Collections;
using core.models;
using Games.RTR2._Scripts;
using QuavoVia.Pool;
using TMPro;
using UnityEngine;

public class RTR_LuckyLeaseCollectManager : MonoBehaviour
{
    [SerializeField] private Transform collectFinalPosition;
    [SerializeField] private TextMeshProUGUI dynamicTextToAnimate;
    [SerializeField] private TextMeshProUGUI dynamicTextToAnimate2;
    [SerializeField] private Camera luckyLeaseCamera;

    private int cachedSlotIdOrder;
    private bool useFirstDynamic;
    private Vector3 collectFinalPositionValue;
    public Action<int> OnCollectPrize;

    private void Awake()
    {
        collectFinalPositionValue = luckyLeaseCamera.WorldToScreenPoint(collectFinalPosition.position);
    }

    public IEnumerator Collect(Games.RTR2._Scripts.RTR_LuckyLeaseGrid grid, int[] prizeValues)
    {
        useFirstDynamic = true;
        
        for (int slotId = 0; slotId < grid.modularGrid.Slots.Count; slotId++)
        {
            // Turns the loop counter into a slot index of the form column + 5 × row, with Bounds.y
            // as the row count; with four rows, slotIds 0,1,2,3,4 map to slots 0,5,10,15,1, so
            // each column is finished in row order before the next.
            cachedSlotIdOrder = slotId / grid.modularGrid.Bounds.y + slotId % grid.modularGrid.Bounds.y * 5;
            if (grid.modularGrid.Slots[cachedSlotIdOrder].Symbol.IsFirelinkSymbol())
            {
                Singleton<SoundManager>.Instance.PlaySingle("DFR2_win_collection");
                ResetDynamicText();
                yield return (grid.modularGrid.Slots[cachedSlotIdOrder] as RTR_LuckyLeaseGridSlot).CollectPrizeRoutine(collectFinalPositionValue, useFirstDynamic ? dynamicTextToAnimate : dynamicTextToAnimate2, luckyLeaseCamera);
                // The prize is reported only after the slot's animation finishes. It is read from
                // prizeValues at the same slot index, so that array must use the same column + 5 ×
                // row layout.
                OnCollectPrize?.Invoke(prizeValues[cachedSlotIdOrder]);
                useFirstDynamic = !useFirstDynamic;
            }
        }
    }

    private void ResetDynamicText()
    {
        if (useFirstDynamic)
        {
            dynamicTextToAnimate.gameObject.SetActive(true);
            dynamicTextToAnimate.transform.localScale = Vector3.one;
        }
        else
        {
            dynamicTextToAnimate2.gameObject.SetActive(true);
            dynamicTextToAnimate2.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Clears both texts and stops coroutines started on this component; a Collect sequence started
    /// by another component has to be stopped by that component.
    /// </summary>
    public void Skip()
    {
        StopAllCoroutines();
        dynamicTextToAnimate.text = string.Empty;
        dynamicTextToAnimate2.text = string.Empty;
    }
}
