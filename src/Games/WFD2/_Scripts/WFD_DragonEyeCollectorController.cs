/*
 * A dragon-eye collector that scans the grid for a symbol the caller passes in instead of its own
 * configured one. Visual collects are staggered 1.5 s apart as in the base collector, and the
 * chest level is saved once the scan ends. It raises no completion callback, so callers wait by
 * yielding the coroutine itself.
 */
using System.Collections;
using _Core._Scripts;
using _Core._Scripts.Utility;
using UnityEngine;

namespace Games.WFD2._Scripts
{
    public class WFD_DragonEyeCollectorController : WFD_CollectorController
    {
        #region SerializeFields
        [SerializeField] private WFD_ModularGrid grid;
        
        #endregion

        public IEnumerator StartCollect(SymbolType symbolToCheck)
        {
            int collectingCount = 0;
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                var slot = (WFD_GridSlot)modularGrid.Slots[i];

                if (slot.Symbol == symbolToCheck)
                {
                    var coordinates = GetCoord(i);
                    visualCollectorController.CollectSlot(slot, coordinates, ++collectingCount-1);
                    collectSfx.Play();
                    yield return YieldInstructionUtility.RequestWaitForSeconds(1.5f);
                }
            }
            // The save runs after the last match's 1.5 s wait and stores whatever level the chest
            // has reached by then.
            persistenceManager.SaveCollector(CollectorSymbolType,visualCollectorController.ChestData.ChestFillIndex);
            yield return null;
        }



    }
}
