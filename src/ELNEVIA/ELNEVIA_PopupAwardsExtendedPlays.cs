/*
 * Popup that shows the awarded play count on its own line, so a value of 8 shows "8 PLAYS" below
 * an empty first line.
 */
using TMPro;
using UnityEngine;

namespace ELNEVIA
{
    public class ELNEVIA_PopupAwardsExtendedPlays : FG2PopupValueBase
    {
        private string introPopupText = "\r\n{0} PLAYS";

        public override void SetValue(int value)
        {
            valueText.text = string.Format(introPopupText, value);
        }
    }

}
