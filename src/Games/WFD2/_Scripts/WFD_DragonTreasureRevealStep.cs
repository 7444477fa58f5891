/*
 * A reveal variant that leaves sticky slots untouched. Hide and show events are queued only for
 * slots not in the grid's StickySlots, so sticky symbols stay on screen throughout the reveal.
 * Slot values are never written. CancelReveal clears every pending timed event and puts a slot
 * straight back into its fully visible resting state.
 */
using _Core._Scripts;
using System.Linq;

namespace Games.WFD2._Scripts
{
    public class WFD_DragonTreasureRevealStep : WFD_RevealStep
    {
        /// <summary>
        /// Left empty so this grid never sets prize text on a slot during reveal.
        /// </summary>
        protected override void SetSlotValue(AbstractGridSlot slot, int slotIndex) { }
        
        protected override void AddHideEvents(AbstractGridSlot slot, int index)
        {
            WFD_GridSlot wfdSlot = (WFD_GridSlot)slot;
            WFD_DragonTreasureGrid wfdGrid = (WFD_DragonTreasureGrid)modularGrid;

            if (wfdSlot && !wfdGrid.StickySlots.Contains(wfdSlot))
            {
                base.AddHideEvents(slot, index);
            }
        }
        
        protected override void AddShowEvent(AbstractGridSlot slot, int index)
        {
            WFD_TreasureGridSlot wfdSlot = (WFD_TreasureGridSlot)slot;
            WFD_DragonTreasureGrid wfdGrid = (WFD_DragonTreasureGrid)modularGrid;

            if (wfdSlot && !wfdGrid.StickySlots.Contains(wfdSlot))
            {
                base.AddShowEvent(slot, index);
            }
        }
        
        public void CancelReveal(AbstractGridSlot slot, int index)
        {
            // Clears all queued reveal events, not only those for this slot.
            _timedEvents.Cleanup();
            
            slot.SetAlpha(1);
            (slot.SlotSymbol as WFD_GridSlotSymbol).ResetToOriginalPosition();
            slot.SlotSymbol.AppearRaw();
            (slot as WFD_GridSlot).StopSuperSymbol();
            fadeController.UnFadeTargetObject(slot.transform, false);
            
            // Reset so the next reveal starts from a clean state.
            currentRevealState = RevealEventKind.None;
        }
    }
}
