/*
 * Passes ExitAnimation on to the linked eagle behaviour, so calling it on this object shows the
 * eagle character and hides its win objects.
 */
using UnityEngine;

namespace Games.BF._Scripts
{
    public class CleanUpAnimation : MonoBehaviour
    {
        public BFMainGameEagleCharacterBehaviour _DE_MainGameEagleCharacterBehaviour;
        public void ExitAnimation()
        {
            _DE_MainGameEagleCharacterBehaviour.ExitAnimation();
        }
    }
}
