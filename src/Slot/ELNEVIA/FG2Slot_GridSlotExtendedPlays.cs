/*
 * A grid slot that switches its symbol's rendering back on after either base appear method runs.
 */
using UnityEngine;

namespace Slot.ELNEVIA
{
    public class FG2Slot_GridSlotExtendedPlays : FG2Slot_GridSlotBase
    {
        public override void Appear(bool immediate = false)
        {
            base.Appear(immediate);
            SlotSymbol.renderEnabled = true;
        }

        public override void AppearRaw()
        {
            base.AppearRaw();
            SlotSymbol.renderEnabled = true;
        }
    }
}
