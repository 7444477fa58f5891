/*
 * Relays ExitAnimation to the assigned eagle character behaviour, so that field must be set before
 * this is called.
 */
using UnityEngine;

namespace Slot.ELNEVIA
{
    public class CleanUpAnimation : MonoBehaviour
    {
        public FG2Slot_MainGameEagleCharacterBehaviour _DE_MainGameEagleCharacterBehaviour;

        public void ExitAnimation()
        {
            _DE_MainGameEagleCharacterBehaviour.ExitAnimation();
        }
    }
}
