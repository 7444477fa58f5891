/*
 * Runs the reveal sequence of the fire-dragon grid for the current free play. When the grid enters
 * Reveal, it stores that play's symbols and hides every non-wild slot and super symbol on a
 * staggered timer. As each slot finishes hiding, its new symbol is swapped in. The visible rows
 * are then faded in and show events are scheduled for them. Start wires each slot's hide-end event
 * to SymbolHidden, so the symbol array must be stored by RevealStarted before any hide completes.
 * MoveToNextState then picks Prize once the play index has passed the last play, and WinLine
 * otherwise.
 */
using System.Collections.Generic;
using _Core._Scripts;
using UnityEngine;
using SlotsGame.SharedResources;

namespace Games.WFD2._Scripts
{
    public class WFD_FireDragonRevealStep : WFD_RevealStep
    {
        private SymbolType[] symbolTypes;

        protected override void Start()
        {
            base.Start();

            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                var slot = modularGrid.Slots[i];
                // Copying i into a local gives each handler its own index; the for-loop variable
                // is shared across iterations, so capturing it directly would hand every handler
                // the final loop value.
                int index = i;
                slot.SlotSymbol.OnHideEndEvent += () => SymbolHidden(index); 
            }

        }

        public void CacheSymbols()
        {
            fadeController.CacheComponents(modularGrid.Slots);
        }


        protected override void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            if (currentState != GridState.Reveal) return;

            WFD_GridData gridData = modularGrid.currentData as WFD_GridData;

            WFD_FireDragonGrid fireDragonGrid = modularGrid as WFD_FireDragonGrid;
            // No symbol values are passed, only the current play's symbol array and the grid's
            // expectation data.
            RevealStarted(gridData.WFDfreeplaysData.plays[fireDragonGrid.CurrentPlayIndex].symbols, null, modularGrid.currentData?.expectationsData);
        }

        protected void RevealStarted(SymbolType[] symbolTypesParam, int[] symbolValuesParam,
            ExpectationData[] expectationDataParam)
        {
            currentRevealState = RevealEventKind.None;

            // Kept for SymbolHidden and CancelReveal, which index it by slot position within the
            // play.
            this.symbolTypes = symbolTypesParam;
            currentExpectationData = expectationDataParam;

            (modularGrid as WFD_FireDragonGrid).SetupShowGridStatus(this.symbolTypes);

            StartHideState();
        }

        protected override void StartHideState()
        {
           

            // Wild slots are left untouched so they stay visible across the hide phase.
            WFD_FireDragonGrid fireDragonGrid = (WFD_FireDragonGrid)modularGrid;
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                var slot = modularGrid.Slots[i];
                var slotCast = (WFD_GridSlot)slot;
                if (!fireDragonGrid.WildSymbols.Contains(slotCast.Symbol))
                {
                    
                    // Unsplit super-symbol reference slots are made transparent and hidden at
                    // once, on top of the timed hide scheduled below.
                    if (slotCast.superSymbolReference && !slotCast.Splited)
                    {
                        slotCast.SetAlpha(0, true);
                        slotCast.Hide();
                    }
                   AddHideEvents(slot, i);
                }
            }

            // Super symbols are scheduled with indexes restarting at 0, so their delays follow
            // their position in this list, not their grid position.
            for (int i = 0; i < (modularGrid as WFD_FireDragonGrid).CurrentSuperSymbols.Count; i++)
            {
                var slot = (modularGrid as WFD_FireDragonGrid).CurrentSuperSymbols[i];
                if (!fireDragonGrid.WildSymbols.Contains(slot.Symbol))
                {
                    AddHideEvents(slot, i);
                }
            }
         
            currentRevealState = RevealEventKind.Hide;

            canShowOutcomeSymbols = true;

            modularGrid.InvokeRevealSymbolsOutStartedEvent();
        }

        /// <summary>
        /// Records a game recall, unfades every slot, then picks the next state. For example, with
        /// 5 plays, a CurrentPlayIndex of 5 gives Prize and 3 gives WinLine.
        /// </summary>
        protected override void MoveToNextState()
        {
               Singleton<AbstractGameController>.Instance.TakeGameRecall("Reveal Ended");
              WFD_GridData gridData = modularGrid.currentData as WFD_GridData;
              var fireDragonGrid = modularGrid as WFD_FireDragonGrid;
             


                int currentPlayIndex = fireDragonGrid.CurrentPlayIndex;
                UnFadeAllSlots();
                if (currentPlayIndex >= gridData.WFDfreeplaysData.plays.Length)
            {
                modularGrid.CurrentState = GridState.Prize;
            }
            else
            {
                modularGrid.CurrentState = GridState.WinLine;
            }
        }
        public void CallUnFadeAllSlots()
        {
            UnFadeAllSlots();
        }
        protected override void EndRevealShowState()
        {
           
            modularGrid.InvokeRevealSymbolsInEndedEvent();
            modularGrid.InvokeRevealFinishedEvent();
            currentRevealState = RevealEventKind.None;
            
            var fireDragonGrid = (WFD_FireDragonGrid)modularGrid;
            // Only when a scatter expansion exists are non-scatter slots faded, which leaves
            // scatters highlighted; TriggerScatter runs in both cases.
            if (fireDragonGrid.HasScatterExpansion())
            {
                for (int i = 0; i < fireDragonGrid.Slots.Count; i++)
                {
                    var slot = fireDragonGrid.Slots[i];
                    if (slot.SlotSymbol.Symbol != SymbolType.Scatter)
                    {
                        FadeTargetSlot(slot);
                    }
                   
                }
            }
            
            fireDragonGrid.TriggerScatter();
            

        }

        /// <summary>
        /// Left empty, so the stored expectation data drives nothing during the show phase.
        /// </summary>
        protected override void ProcessExpectations()
        {
          
        }

        public void AdvanceState()
        {
            MoveToNextState();
        }

        protected override void AddHideEvents(AbstractGridSlot slot, int index)
        {

            var slotCast = (WFD_GridSlot)slot;
            // Slots flagged ShouldStayOnGrid, which AddShowEvent sets for wilds, get no hide
            // event, so those wilds persist into the next play.
            if (slotCast && !slotCast.ShouldStayOnGrid)
            {
                float time = GetHideEventTime(index, columnHideDelay, rowHideDelay, symbolHideDelay, generalHideDelay);
                // The event is keyed by the slot's name and calls its Hide after the delay
                // computed from the index and the configured delays.
                _timedEvents.AddTimedEvent(slot.name, time, slot.Hide);
            }

    }

        void SymbolHidden(int index)
        {
            var slotCast = (WFD_GridSlot)modularGrid.Slots[index];
            // Converts the global slot index to a play-local one. For example, with StartIndex 15,
            // slot 17 maps to symbolTypes[2]; indexes past the array's end are ignored.
            int localIndex = index - (modularGrid as WFD_FireDragonGrid).StartIndex;
            if (localIndex < symbolTypes.Length)
            {
                if (slotCast.ShouldAppear)
                {
                    // The new symbol goes in at alpha 0 so it stays invisible until the show phase
                    // fades it in.
                    slotCast.SetAlpha(0, true);
                    slotCast.Splited = false;
                    slotCast.SetSymbol(symbolTypes[localIndex]);
                }
             
            }
           
        }

        protected override void AddShowEvent(AbstractGridSlot slot, int index)
        {
            WFD_GridSlot slotCast = (WFD_GridSlot)slot;
            WFD_FireDragonGrid fireDragonGrid = (WFD_FireDragonGrid)modularGrid; 
            // Slots already staying on the grid are skipped entirely.
            if (slotCast.ShouldStayOnGrid)
            {
                return;
            }
            base.AddShowEvent(slot, index);

            // After its show is scheduled, a slot holding a wild is marked to stay, so later hide
            // and show passes leave it alone.
            if (!fireDragonGrid.WildSymbols.Contains(slot.Symbol))
            {
                return;
            }

            slotCast.ShouldStayOnGrid = true;
        }

        protected override void StartShowState()
        {
            // Counts the leading slots that sit in rows not shown this play. For example, 5
            // columns, 6 rows and 4 rows appearing give 10 slots that are kept transparent.
            int initialAlphaZero = (modularGrid as WFD_FireDragonGrid).Columns * ((modularGrid as WFD_FireDragonGrid).Rows - (modularGrid as WFD_FireDragonGrid).CurrentGridRownsAppearing);

            modularGrid.InvokeRevealSymbolsOutEndedEvent();

            currentRevealState = RevealEventKind.Show;

            ProcessExpectations();

            HashSet<AbstractGridSlot> slotToIgnoreFade = new ();
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                var slot = modularGrid.Slots[i];
                var wfdSlot = (WFD_GridSlot)slot;
              
                // Super-symbol slots are collected here so the fade-in below skips them.
                if (wfdSlot.SuperSymbol)
                {
                    var superSymbolRef = wfdSlot.superSymbolReference;
                    for (int j = 0; j < superSymbolRef.linkedSlots.Count; j++)
                    {
                        slotToIgnoreFade.Add(slot);
                    }
                }
            }
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                var slot = modularGrid.Slots[i];
                if (i < initialAlphaZero)
                {
                    slot.SetAlpha(0, true);
                    ((WFD_GridSlot)slot).ResetBorder();
                }
                else
                {
                    // Visible slots outside super symbols that are not staying on the grid get
                    // full alpha and a border.
                    if (!slotToIgnoreFade.Contains(slot) && !((WFD_GridSlot)slot).ShouldStayOnGrid)
                    {
                        slot.SetAlpha(1, true);
                        ((WFD_GridSlot)slot).ShowBorder();
                    }
                }

                // Only slots flagged ShouldAppear get a scheduled show event.
                if (((WFD_GridSlot)slot).ShouldAppear)
                {
                    AddShowEvent(slot, i);
                }
               
            }

            modularGrid.InvokeRevealSymbolsInStartedEvent();
           
            SetupColumnRevealInSfx();
        }

        /// <summary>
        /// Clears every pending timed event, not only this slot's, then restores the slot to full
        /// alpha, its original position, no super-symbol effect and no fade.
        /// </summary>
        public void CancelReveal(AbstractGridSlot slot, int index)
        {
            _timedEvents.Cleanup();
            slot.SetAlpha(1f, true);
            ((WFD_GridSlotSymbol)slot.SlotSymbol).ResetToOriginalPosition();
            slot.SlotSymbol.AppearRaw();
            ((WFD_GridSlot)slot).StopSuperSymbol();
            fadeController.UnFadeTargetObject(slot.transform, false);
            currentRevealState = RevealEventKind.None;
            // Here the index is used as given, with no StartIndex offset.
            if (index < symbolTypes.Length)
            {
                slot.SetSymbol(symbolTypes[index]);
            }
           
        }

        /// <summary>
        /// Empty, so no values are written onto slots during the reveal.
        /// </summary>
        protected override void SetSlotValue(AbstractGridSlot slot, int slotIndex)
        {
        }
    }

   
}
