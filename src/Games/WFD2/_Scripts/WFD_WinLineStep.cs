/*
 * Shows win lines and moves between the win line, loop and prize states. Win lines come from the
 * first free play when the bonus name contains the collector symbol name, and from the grid data
 * otherwise. Fading treats Scatter and IdolRed symbols through the fade controller's flag.
 */
using System.Linq;
using _Core._Scripts;
using com.telbeno.common.log;
using UnityEngine;

namespace Games.WFD2._Scripts
{
    public class WFD_WinLineStep : WFD_BaseModularGridWinLine
    {
        [SerializeField] protected WFD_CollectorController controller;
        
        protected override WinlineData[] GetWinlineData()
        {
            WFD_GridData wfdGridData = (WFD_GridData)modularGrid.currentData;

            // All three checks must pass; otherwise the grid's own win lines are used, even when
            // null.
            if (!string.IsNullOrEmpty(wfdGridData.bonusName) &&
                wfdGridData.bonusName.Contains(controller.CollectorSymbolType.ToString()) &&
                wfdGridData.WFDfreeplaysData.plays != null && wfdGridData.WFDfreeplaysData.plays.Length > 0)
            {
                return wfdGridData.WFDfreeplaysData.plays[0].winlinesData;
            }

            return wfdGridData.winlinesData;
        }

        protected override void MoveToNextState()
        {
            switch (modularGrid.CurrentState)
            {
                case GridState.WinLine:
                {
                    // bonus1 tickets end after win lines and skip Prize; the state is not changed
                    // here.
                    if (!string.IsNullOrEmpty(modularGrid.currentData.bonusName) && modularGrid.currentData.bonusName.Contains("bonus1"))
                    {
                        modularGrid.EndCurrentTicket();
                    }
                    else modularGrid.CurrentState = GridState.Prize;
                }
                    break;
                case GridState.WinLineLoop:
                    // The loop waits WinLineLoopStartDelaySeconds before WinLineLoopCheck runs.
                    modularGrid.CurrentState = GridState.WaitingWinLineLoopFinish;
                    _timedEvents.AddTimedEvent("MoveToWinLineLoop", WinLineLoopStartDelaySeconds, WinLineLoopCheck);
                    break;
                case GridState.WaitingWinLineLoopFinish:
                    // Returns to WinLineLoop, so the two loop states alternate on each call.
                    modularGrid.CurrentState = GridState.WinLineLoop;
                    break;
            }
        }

        protected override void FadeTargetSlot(AbstractGridSlot slot)
        {
            // The fade flag is true only for Scatter and IdolRed symbols.
            fadeController.FadeTargetObject(slot.transform, slot.Symbol == SymbolType.Scatter || slot.Symbol == SymbolType.IdolRed);
        }
        
        protected override void UnFadeTargetSlot(AbstractGridSlot slot)
        {
            fadeController.UnFadeTargetObject(slot.transform, slot.Symbol == SymbolType.Scatter || slot.Symbol == SymbolType.IdolRed);
        }
    }
}
