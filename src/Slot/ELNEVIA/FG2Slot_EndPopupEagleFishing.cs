/*
 * Adds nothing to FG2Slot_PopupValueBase; the pick bonus casts its end popup to it.
 */
namespace Slot.ELNEVIA
{
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;

    public class FG2Slot_EndPopupEagleFishing : FG2Slot_PopupValueBase
    {
    }
}
