/*
 * Runs the super-symbol step of the grid's state flow. On the Substitution state, when the current
 * data reports a super symbol, it sizes the effect from how many cells the symbol covers. It then
 * hands the effect to the controller routine, whose completion callback advances the grid.
 * Entering WinLine or WinSignal, or the start of the reveal-out, hides any super symbols on show.
 */
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.BaseScripts;
using com.telbeno.common.log;
using Grid.OldModularGrid;
using UnityEngine;

namespace Games.RTR2._Scripts.Grid
{
    public class RTR_SuperSymbol : MonoBehaviour
    {
        protected static readonly ILog log = LoggerFactory.getLogger(typeof(RTR_SuperSymbol));
        
        [SerializeField] protected RTR_Grid modularGrid;
        [SerializeField] protected List<SymbolType> superSymbolAllowedTypes = new List<SymbolType>();
        [SerializeField] protected RTR_SuperSymbolController superSymbolController;
        
        private Coroutine coroutine = null;

        protected virtual void Start()
        {
            if (modularGrid)
            {
                modularGrid.EvtStateChanged += OnGridStateChanged;
                modularGrid.OnRevealSymbolsOutStartedEvent += OnRevealOutStarted;
            }
        }
        

        void OnDestroy()
        {
            if (modularGrid)
            {
                modularGrid.EvtStateChanged -= OnGridStateChanged;
            }
        }

        private void OnRevealOutStarted()
        {
            superSymbolController.HideSuperSymbols();
        }

        private void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            // Returns without changing the grid state when there is no data or no super symbol.
            if (modularGrid.currentData == null || !modularGrid.HasSuperSymbol)
            {
                return;
            }

            switch (currentState)
            {
                case GridState.WinLine: 
                case GridState.WinSignal:
                    superSymbolController.HideSuperSymbols();
                    return;
                case GridState.Substitution:
                    break;
                default:
                    return;
            }
            
            ExecuteSuperSymbol();
        }

        /// <summary>
        /// Win lines or a bonus lead to the WinLine state; otherwise the grid goes to None and the
        /// ticket is ended. A null winlinesData does not compare as greater than zero, so the bonus
        /// flag then decides.
        /// </summary>
        protected virtual void MoveToNextState()
        {
            if (modularGrid.currentData?.winlinesData?.Length > 0 || modularGrid.currentData.IsBonus)
            {
                modularGrid.CurrentState = GridState.WinLine;
            }
            else
            {
                modularGrid.CurrentState = GridState.None;
                modularGrid.EndCurrentTicket();
            }
            
        }

        protected virtual void ExecuteSuperSymbol()
        {
            if (!modularGrid.HasSuperSymbol)
            {
                MoveToNextState();
                return;
            }
            
            var superSymbolData = modularGrid.GetSuperSymbolData();
            if (superSymbolData == null)
            {
                MoveToNextState();
                return;
            }
            
            StartCoroutine(SuperSymbolRoutine(superSymbolData));
        }

        /// <summary>
        /// Symbols not in the allowed list skip the effect and advance the grid directly.
        /// </summary>
        private IEnumerator SuperSymbolRoutine(RTR_SuperSymbolData superSymbolData)
        {
            if (!superSymbolAllowedTypes.Contains(superSymbolData.symbol))
            {
                MoveToNextState();
                yield break;
            }

            // Size follows the covered cell count: 15 or more gives 5, 12 to 14 gives 4, 9 to 11
            // gives 3, and fewer than 9 gives 0. For example, 10 coordinates give size 3.
            var superSize = 0;
            if (superSymbolData.coordsList.Count >= 15)
                superSize = 5;
            else if (superSymbolData.coordsList.Count >= 12)
                superSize = 4;
            else if (superSymbolData.coordsList.Count >= 9)
                superSize = 3;

            var column = superSymbolData.GetFirstCollumn();
            
            if (coroutine != null)
                StopCoroutine(coroutine);
            
            // The grid only advances once the controller routine invokes this callback.
            StartCoroutine(superSymbolController.SuperSymbolRoutine(superSize, column, superSymbolData.symbol, () =>
            {
                coroutine = null;
                MoveToNextState();
            }));
        }
    }
}
