/*
 * Drives the collect phase of the grid: it prepares collectables when symbols tumble or reveal,
 * then hands the collect animation to collectManager and, once that finishes, either ends the
 * ticket or moves on to win lines. Collector slots are rewritten to the symbol of whichever
 * collector controller matches the ticket's CollectableType. Progress and the max count are always
 * read from coinController, even when the collectable is the dragon eye type. Timed events queued
 * by the base class only advance while this component is enabled and updated.
 */
using _Core._Scripts;
using com.telbeno.common.log;
using DG.Tweening;
using UnityEngine;

namespace Games.WFD2._Scripts
{
    public class WFD_CollectorStep : WFD_BaseModularGridCollector
    {
        private static readonly ILog log = LoggerFactory.getLogger(typeof(WFD_CollectorStep));

        TimedEvents _timedEvents = new TimedEvents();

        #region OVERRIDES

        private void Update()
        {
            // Queued timed events only fire from here, so disabling the object pauses them.
            _timedEvents.ProcessEvents();
        }

        private void OnDisable()
        {
            // Drops every pending event so none fires after the step is re-enabled.
            _timedEvents.Cleanup();
        }

        protected override void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            switch (currentState)
            {
                case GridState.Tumble:
                case GridState.Reveal:
                    // collectablesData may be null when currentData is null, and it is passed
                    // through as is.
                    Setup(modularGrid, (modularGrid.currentData?.collectablesData));
                    break;
                case GridState.Collect:
                    // MoveToNextState runs as the callback, after the collect sequence completes.
                    collectManager.ProcessCollect(MoveToNextState);
                    break;
            }
        }

        protected override void ReplaceForCollectorSymbol(int index)
        {
            base.ReplaceForCollectorSymbol(index);

            // If CollectableType matches neither controller, the symbol set by the base method is
            // left unchanged.
            WFD_CollectablesData collectablesData = modularGrid.currentData.collectablesData as WFD_CollectablesData;
            if (collectablesData.CollectableType == coinController.CollectorSymbolType)
            {
                modularGrid.currentData.symbols[index] = coinController.CollectorSymbolType;
            }
            else if (collectablesData.CollectableType == dragonEyecontroller.CollectorSymbolType)
            {
                modularGrid.currentData.symbols[index] = dragonEyecontroller.CollectorSymbolType;
            }
        }

        protected override void MoveToNextState()
        {
            AbstractGameController.Instance.TakeGameRecall("Coin Collected");

            // A null winlinesData means there is nothing to show, so the ticket ends here instead
            // of entering WinLine.
            if (modularGrid.currentData.winlinesData == null)
            {
                modularGrid.CurrentState = GridState.None;
                modularGrid.EndCurrentTicket();
            }
            else
            {
                modularGrid.CurrentState = GridState.WinLine;
            }
        }

        protected override void SetProgress(Vector2Int position, int value)
        {
            coinController.SetProgress(position, value);
        }

        protected override int GetMaxCollectCount()
        {
            return coinController.MaxCollectCount;
        }

        protected override int GetProgress(Vector2Int collectableCoord)
        {
            return coinController.GetProgress(collectableCoord);
        }
        #endregion
    }

}
