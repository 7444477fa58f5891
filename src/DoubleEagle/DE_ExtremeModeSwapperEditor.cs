using NaughtyAttributes;

using UnityEngine;


namespace DoubleEagle
{
	
	/// <summary>
	/// Only for editing purposes, to simplify the swap process of the Extreme Mode or Free Spins mode visuals, execute this script once the Extreme Mode visuals have been setup on the scene and ready to execute.
	/// </summary>
	sealed class DE_ExtremeModeSwapperEditor : MonoBehaviour
	{
		private DE_ExtremeModeSwapperHandlerBase[] swappersList;

		[ReadOnly][SerializeField] private bool isGoldMode;
		
		[Button("Swap Mode", EButtonEnableMode.Editor)]
		private void Swap(  )
		{
			// Handlers are looked up on every press, so handlers added since the last press are
			// included.
			swappersList = FindObjectsOfType<DE_ExtremeModeSwapperHandlerBase>( );

			// The flag starts false, so the first press applies extreme mode to every handler.
			isGoldMode = !isGoldMode;
						
			for (int i = 0; i < swappersList.Length; i++)
			{
				swappersList[i].SetExtremeMode( isGoldMode );
			}
		}
	}
}
