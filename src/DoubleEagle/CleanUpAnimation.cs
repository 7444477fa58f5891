/*
 * Forwards ExitAnimation calls to the assigned eagle character behaviour, which must be set.
 */
using UnityEngine;

namespace DoubleEagle
{
    public class CleanUpAnimation : MonoBehaviour
    {
        public DE_MainGameEagleCharacterBehaviour _DE_MainGameEagleCharacterBehaviour;

        public void ExitAnimation()
        {
            _DE_MainGameEagleCharacterBehaviour.ExitAnimation();
        }
    }
}
