/*
 * A popup that shows the number of awarded plays. For example, 3 becomes a line break followed by
 * "3 PLAYS".
 */
using TMPro;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public class FG2Slot_PopupAwardsExtendedPlays : FG2Slot_PopupValueBase
    {
        private string introPopupText = "\r\n{0} PLAYS";

        public override void SetValue(int value)
        {
            valueText.text = string.Format(introPopupText, value);
        }
    }
}
