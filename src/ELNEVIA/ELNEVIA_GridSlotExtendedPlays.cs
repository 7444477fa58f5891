/*
 * Grid slot that turns its symbol's rendering back on after each base appear, both the animated
 * one and the raw one.
 */
using UnityEngine;

namespace ELNEVIA
{
    public class ELNEVIA_GridSlotExtendedPlays : ELNEVIA_GridSlotBase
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
