/*
 * Handles the Collect grid state for an RTR grid. It listens for grid state changes, and on
 * Collect with collectables present it sets the mask to its win scale and starts a coroutine. The
 * coroutine turns each coordinate into a slot index, triggers that symbol's animation and queues
 * the slot with the feeder collector, one slot per frame. It then waits 2 s, runs the collector's
 * CollectSlot to completion and calls MoveToNextState. That method resets the cabinet lights and
 * picks None (ending the ticket), Substitution or WinLine.
 */
using Grid.OldModularGrid;
using com.telbeno.common.log;
using UnityEngine;
using PassKit;

namespace Games.RTR2._Scripts.Grid
{
    using System.Collections;
    using _Core._Scripts.Utility;

    // Modular Grid collect logic
    public class RTR_ModularCollect : MonoBehaviour
    {
        [SerializeField] 
        protected RTR_Grid modularGrid;
        
        [SerializeField] 
        private RTR_FeederCollector feederCollector;
        
        [SerializeField]
        private RTR_MaskScaleController maskController;

        /// <summary>
        /// Subscribing in Start is paired with unsubscribing in OnDestroy, so a destroyed component
        /// stops reacting to the grid.
        /// </summary>
        protected virtual void Start()
        {
            if (modularGrid)
            {
                modularGrid.EvtStateChanged += OnGridStateChanged;
            }
        }
        
        private void OnDestroy()
        {
            if (modularGrid)
            {
                modularGrid.EvtStateChanged -= OnGridStateChanged;
            }
        }

        private void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            var data = modularGrid.currentData;
            // When there are no collectables, this component ignores every state change, including
            // Collect.
            if (data == null || data.collectablesData == null)
            {
                return;
            }
            
            Debug.Log($"...GRID STATE COLLECT...{currentState.ToString()}");
            switch (currentState)
            {
                case GridState.Reveal:
                case GridState.Hide:
                {
                    break;
                }
                case GridState.Collect:
                {
                    ProcessCollect();
                    break;
                }
            }
        }

        protected virtual void MoveToNextState()
        {
            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");
            
            // This follows the same rule as the anticipation step: null or zero win lines and no
            // bonus end the ticket. Otherwise a super symbol leads to Substitution before WinLine.
            if (modularGrid.currentData?.winlinesData?.Length > 0 == false &&
                modularGrid.currentData.IsBonus == false)
            {
                modularGrid.CurrentState = GridState.None;
                modularGrid.EndCurrentTicket();
                return;
            }

            if (modularGrid.HasSuperSymbol)
            {
                modularGrid.CurrentState = GridState.Substitution;
                return;
            }
            modularGrid.CurrentState = GridState.WinLine;
        }
        
        protected virtual void ProcessCollect()
        {
            CollectablesData collectData = modularGrid.currentData.collectablesData;
            if (collectData == null)
            {
                MoveToNextState();
                return;
            }
            
            maskController.SetWinScale();
            
            
            StartCoroutine(CollectRoutine(collectData));
        }
        
        private IEnumerator CollectRoutine(CollectablesData collectData)
        {
            RTR_GridSlot slot;
            // Slots are queued one per frame. An empty coordsList skips the loop but still waits
            // and runs CollectSlot.
            for (int i = 0; i < collectData.coordsList.Count; i++)
            {
                int index = PulltabsUtility.GetIndexInGrid(collectData.coordsList[i], modularGrid.Bounds);
                slot = modularGrid.Slots[index] as RTR_GridSlot;
                slot.SlotSymbol.TriggerAnimation();
                feederCollector.AddSlotToCollect(index, slot);
                yield return YieldInstructionUtility.WaitForEndOfFrame;
            }
            // The triggered symbol animations get 2 s before the feeder collector starts. Yielding
            // on StartCoroutine makes MoveToNextState wait until CollectSlot finishes.
            yield return new WaitForSeconds(2);
            yield return StartCoroutine(feederCollector.CollectSlot());
            MoveToNextState();
        }
        

        protected static readonly ILog log = LoggerFactory.getLogger(typeof(RTR_ModularCollect));

        protected virtual void Setup(AbstractGrid grid, CollectablesData collectData)
        {
            if (collectData == null)
            {
                return;
            }

            var controller = Singleton<AbstractGameController>.InstanceAs<RTR_GameController>();
             
            // Coordinates are sorted by x, then by y, both ascending. For example, (1,2), (0,5),
            // (1,0) become (0,5), (1,0), (1,2).
            collectData.coordsList.Sort((first, second) => {
                if (first.x == second.x)
                {
                    return first.y <= second.y ? -1 : 1; 
                }
                return first.x <= second.x ? -1 : 1;
            });

            
            for (int i = 0; i < collectData.coordsList.Count; i++)
            {
                var coords = new Vector2Int(collectData.coordsList[i].x, collectData.coordsList[i].y);
                int index = PulltabsUtility.GetIndexInGrid(coords, grid.Bounds);
            }
        }
        
    }
}
