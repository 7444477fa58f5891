/*
 * Base for components that handle the grid's collection step; subclasses decide how to react to
 * each grid state and how progress is stored per coordinate. Setup sorts the collectable
 * coordinates, turns each into a flat grid index for symbol replacement, and raises that
 * coordinate's progress by one when the collectable type matches the coin collector's symbol.
 * MoveToNextState ends the ticket when the result is a bonus or has no win lines, and otherwise
 * hands the grid to WinLine.
 */
using System;
using Games.WFD2._Scripts;
using UnityEngine;
using UnityEngine.Playables;
using PassKit;

namespace _Core._Scripts
{
    public abstract class WFD_BaseModularGridCollector : MonoBehaviour
    {
        [SerializeField] protected WFD_ModularGrid modularGrid;
        [SerializeField] protected WFD_CollectablesManager collectManager;
        [SerializeField] protected WFD_CollectorController coinController;
        [SerializeField] protected WFD_DragonEyeCollectorController dragonEyecontroller;

        protected abstract void OnGridStateChanged(GridState currentState, GridState lastState);
        protected abstract int GetProgress(Vector2Int collectableCoord);
        protected abstract int GetMaxCollectCount();
        protected abstract void SetProgress(Vector2Int position, int value);
        
        protected virtual void Start()
        {
            if (modularGrid)
                modularGrid.EvtStateChanged += OnGridStateChanged;
        }
        
        /// <summary>
        /// Private, so subclasses cannot extend this unsubscribe step.
        /// </summary>
        private void OnDestroy()
        {
            if (modularGrid)
                modularGrid.EvtStateChanged -= OnGridStateChanged;
        }
        
        protected virtual void Setup(AbstractGrid grid, CollectablesData collectData)
        {
            // Any other CollectablesData type is ignored, leaving the grid and progress untouched.
            if (!(collectData is WFD_CollectablesData wfdCollectablesData)) return;

            // Ascending by x, then by y; for example (1,3), (0,5), (1,2) sorts to (0,5), (1,2),
            // (1,3).
            int Comparison(Vector2Int first, Vector2Int second)
                => first.x == second.x ? first.y > second.y ? 1: -1 : first.x > second.x ? 1 : -1;

            // We need to handle the symbol transformation in the same order everytime,
            // That's why we are ordering the position list before handling it.
            wfdCollectablesData.coordsList.Sort(Comparison);

            for (int i = 0; i < wfdCollectablesData.coordsList.Count; i++)
            {
                var currentCoord = new Vector2Int(wfdCollectablesData.coordsList[i].x, wfdCollectablesData.coordsList[i].y);

                // Progress is read before the symbol swap and written back only for coin
                // collectables.
                var current = GetProgress(currentCoord);
                var indexInGrid = PulltabsUtility.GetIndexInGrid(currentCoord, grid.Bounds);
                ReplaceForCollectorSymbol(indexInGrid);
                
                // Only coin-type collectables advance progress; every listed coordinate still has
                // its symbol replaced.
                if(wfdCollectablesData.CollectableType == coinController.CollectorSymbolType)
                    SetProgress(currentCoord, current + 1);
            }
        }

        /// <summary>
        /// Empty by default; subclasses supply the swap for a flat slot index.
        /// </summary>
        protected virtual void ReplaceForCollectorSymbol(int index)
        {
            
        }
        
        protected virtual void MoveToNextState()
        {
            // The recall is taken before the state changes.
            Singleton<AbstractGameController>.Instance.TakeGameRecall("Coin Collected", 0);
            
            if (modularGrid.currentData.IsBonus || modularGrid.currentData.winlinesData == null)
            {
                modularGrid.CurrentState = GridState.None;
                modularGrid.EndCurrentTicket();
            }
            else
                modularGrid.CurrentState = GridState.WinLine;
        }
    }
}
