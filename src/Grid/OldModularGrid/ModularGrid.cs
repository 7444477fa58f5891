/*
 * A grid whose slots are placed in the inspector and whose reveal is split into states. PlayReveal
 * only sets CurrentState, and the listening reveal, win-line and prize steps do the work. Each
 * change of CurrentState raises EvtStateChanged with the new and old state, and handlers may
 * change the state again from inside that call.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using Games.RTR2._Scripts;
using UnityEngine;

namespace Grid.OldModularGrid
{
    public class ModularGrid : AbstractGrid
    {
        [SerializeField] protected bool canSpin;
        [SerializeField] protected bool skipAnticipation;
        
        [SerializeField] protected List<AbstractGridSlot> gridSlots = new List<AbstractGridSlot>();
        [SerializeField] protected List<SymbolType> expectationSymbols = new List<SymbolType>();
        
        public override bool RevealPerColumn => true;
        public Action ShowWinlines;
        public bool CanSpin => canSpin;
        public override List<SymbolType> ExpectationSymbols => expectationSymbols;
        [SerializeField] protected List<SymbolType> startingSymbols = new List<SymbolType>();
        [field: SerializeField] protected BaseModularGridWinLine WinLineStep { get; private set; }

        /// <summary>
        /// Returns a new array copy on each read.
        /// </summary>
        public SymbolType[] StartingSymbols => startingSymbols.ToArray();
        
        protected GridState currentState;
        public GridState CurrentState
        {
            get => currentState;
            set
            {
                // Setting the same state raises nothing, so repeated assignments do not re-run
                // handlers.
                if (currentState == value)
                    return;

                var oldState = currentState;
                currentState = value;

                EvtStateChanged?.Invoke(currentState, oldState);
            }
        }

        public event Action<GridState, GridState> EvtStateChanged;

        /// <summary>
        /// True only when the raw gameplay data has an "anticipation" entry whose value is true.
        /// </summary>
        public bool HasAnticipation
        {
            get
            {
                return (currentData?.gameplayRawData?.ContainsKey("anticipation") == true)
                       && (bool)currentData?.gameplayRawData["anticipation"];
            }
        }

        protected override void Setup()
        {
            base.Setup();
            CurrentState = GridState.None;
        }

        /// <summary>
        /// Coordinates come from each slot's position in gridSlots through bounds; a starting
        /// symbol is applied only to slots that have one.
        /// </summary>
        protected override void AssembleSlots()
        {
            slots.Clear();

            for (var i = 0; i < gridSlots.Count; i++)
            {
                var slot = gridSlots[i];
                slot.SetCoords(GridExtensions.OneToBiDimensionalIterator(bounds, i));
                slots.Add(slot);
                
                if (startingSymbols.Count > 0 && i < startingSymbols.Count)
                {
                    slot.SetSymbol(startingSymbols[i]);
                }
            }
        }

        public override void CancelWinlines()
        {
            WinLineStep.Cleanup();
        }

        /// <summary>
        /// Anticipation runs first when the round asks for it and skipAnticipation is off;
        /// otherwise the reveal starts directly.
        /// </summary>
        protected override void PlayReveal()
        {
            if(HasAnticipation && !skipAnticipation)
            {
                CurrentState = GridState.Anticipation;
            }
            else
            {
                CurrentState = GridState.Reveal;
            }
        }

        /// <summary>
        /// Yields once and does nothing else; the reveal is driven by the state change in
        /// PlayReveal.
        /// </summary>
        protected override IEnumerator Reveal_Routine()
        {
            yield return default(int);
        }

        public virtual void EndCurrentTicket()
        {
            Singleton<AbstractGameController>.Instance.RevealInEnded();
        }
    }
}
