/*
 * Extends the grid reveal with expectation effects and mask resizing. ExpectationFadeSetup finds
 * the first column, from index 2 on, where the base reports expectation. It then schedules one
 * timeline per column from there to the grid's last column. AddShowEvent reveals the slots in
 * those columns on a separate schedule, and the fade overrides keep expected slots lit.
 * Expectation state is cleared whenever the reveal state returns to None. The mask takes its
 * normal scale on Reveal, on None and when reels start, and its win scale two seconds after
 * WinLine begins.
 */
using System;
using System.Collections.Generic;
using Grid.OldModularGrid;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Games.RTR2._Scripts.Grid
{
    public class RTR_Reveal : BaseModularGridReveal
    {
        public event Action OnShowExpectation;
        public event Action OnHideExpectation;
        
        [SerializeField] protected float expectationTimeDelayToStart = 1f;
        [SerializeField] private PlayableDirector[] expectationTimeline;
        [SerializeField] private RTR_MaskScaleController maskController;
        
        private const int firstPossibleColumnToExpectation = 2;
        /// <summary>
        /// -1 means no expectation this round; otherwise this is the first column that plays it.
        /// </summary>
        private int initialColumnIdToPlayExpectation = -1;
        private bool isExpectating = false;
        private List<AbstractGridSlot> slotsToExpect = new List<AbstractGridSlot>();
        protected override void Start()
        {
            base.Start();

            for (var i = 0; i < expectationTimeline.Length; i++)
            {
                expectationTimeline[i].stopped += OnStop;
            }

            ReelContainer.OnReelsStart += SetNormalScale;
        }
        
        protected override void OnDestroy()
        {
            ReelContainer.OnReelsStart -= SetNormalScale;
        }

        private void SetNormalScale()
        {
            maskController.SetNormalScale();
        }

        /// <summary>
        /// Each timeline hides its own object when it stops, so PlayExpectationColumn must
        /// reactivate the object before playing.
        /// </summary>
        private void OnStop(PlayableDirector director)
        {
            OnHideExpectation?.Invoke();
            director.gameObject.SetActive(false);
        }
        
        protected override void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            base.OnGridStateChanged(currentState, lastState);

            if (currentRevealState == RevealEventKind.None)
            {
                isExpectating = false;
                initialColumnIdToPlayExpectation = -1;
                slotsToExpect.Clear();
            }
            
            if (currentState == GridState.Reveal || currentState == GridState.None)
            {
                maskController.SetNormalScale();
            }
            else if(currentState == GridState.WinLine)
            {
                Invoke(nameof(SetWinScale), 2f);
            }
        }

        private void SetWinScale()
        {
            maskController.SetWinScale();
        }

        protected override void ExpectationFadeSetup()
        {
            base.ExpectationFadeSetup();

            // Column indices below 2 are never checked, so columns 0 and 1 can't start
            // expectation.
            for (var columnId = firstPossibleColumnToExpectation; columnId < modularGrid.Bounds.x; columnId++)
            {
                if (GetExpectationColumnsCountForThisColumn(columnId) > 0)
                {
                    initialColumnIdToPlayExpectation = columnId;
                    break;
                }
            }
            if(initialColumnIdToPlayExpectation < 0)
                return;

            isExpectating = true;
            var lastEvtTime = -1f;
            // Each timed event plays timeline element columnId - 2. With a five-column grid whose
            // expectation starts at column 3, this schedules elements 1 and 2, so the array needs
            // one entry for each column from column 2 on.
            for (var columnId = initialColumnIdToPlayExpectation; columnId < modularGrid.Bounds.x; columnId++)
            {
                lastEvtTime = GetShowEventTime(columnId, columnShowDelay, rowShowDelay, symbolShowDelay, expectationTimeDelayToStart);
                // The for-loop variable is shared by all iterations, so each lambda captures this
                // copy to keep its own column.
                var capturedColumnId = columnId;
                _timedEvents.AddTimedEvent($"ExpectationColumn{columnId}-Start", lastEvtTime,
                    () => PlayExpectationColumn(capturedColumnId-firstPossibleColumnToExpectation));
            }
        }
        protected override void AddShowEvent(AbstractGridSlot slot, int index)
        {
            // Slots in or to the right of the first expectation column get the alternate timing
            // (the general delay and the extra true flag). They appear with AppearRaw instead of
            // the base show event.
            if (initialColumnIdToPlayExpectation != -1 &&
                modularGrid.GetSlotColumnRow(index).Item1 >= initialColumnIdToPlayExpectation)
            {
                var lastEvtTime = GetShowEventTime(index, columnShowDelay, rowShowDelay, symbolShowDelay, generalShowDelay, true);
                _timedEvents.AddTimedEvent(slot.name, lastEvtTime,slot.AppearRaw);
            }
            else
            {
                base.AddShowEvent(slot, index);    
            }
        }
      
        protected override void FadeAllSlots()
        {
            // During expectation, the slots being anticipated stay focused while every other slot
            // is dimmed.
            if (!isExpectating)
            {
                base.FadeAllSlots();
                return;
            }
            
            for (var i = 0; i < modularGrid.Slots.Count; i++)
            {
                if (!slotsToExpect.Contains(modularGrid.Slots[i]))
                {
                    modularGrid.Slots[i].SetFocused(false,true);
                }
            }
        }

        protected override void UnFadeAllSlots()
        {
            for (var i = 0; i < modularGrid.Slots.Count; i++)
            {
                if (!slotsToExpect.Contains(modularGrid.Slots[i]))
                {
                    modularGrid.Slots[i].SetFocused(true,true);
                    
                }
                else
                {
                    // Expected slots are cast to RTR_GridSlot, so they must be of that type.
                    var slot = modularGrid.Slots[i] as RTR_GridSlot;
                    slot.EndExpectation();
                }
            }
        }

        protected override void PlayExpectationForSlot(string id, AbstractGridSlot slotForTimeCalc, AbstractGridSlot slotForExpect, bool unFade = false)
        {
            base.PlayExpectationForSlot(id, slotForTimeCalc, slotForExpect, unFade);
            slotsToExpect.Add(slotForExpect);
        }

        private void PlayExpectationColumn(int column)
        {
            expectationTimeline[column].gameObject.SetActive(true);
            
            expectationTimeline[column].Play();

            OnShowExpectation?.Invoke();
        }

    }
}
