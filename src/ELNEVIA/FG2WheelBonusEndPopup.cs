/*
 * Wheel bonus end popup with no behaviour beyond FG2PopupValueBase.
 */
using UnityEngine;

namespace ELNEVIA
{
    public class FG2WheelBonusEndPopup : FG2PopupValueBase
    {
        
    }
}
