/*
 * Passes ExitAnimation calls from this GameObject on to the assigned eagle character behaviour.
 */
using UnityEngine;

namespace ELNEVIA
{
	public class CleanUpAnimation : MonoBehaviour
	{
		public ELNEVIA_MainGameEagleCharacterBehaviour _DE_MainGameEagleCharacterBehaviour;
		
		public void ExitAnimation()
		{
			_DE_MainGameEagleCharacterBehaviour.ExitAnimation();
		}
	}
}
