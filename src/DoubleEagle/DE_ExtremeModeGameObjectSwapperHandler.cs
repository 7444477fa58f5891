/*
 * Switches between two scene objects for extreme mode by activating one and deactivating the
 * other.
 */
using System;

using UnityEngine;


namespace DoubleEagle
{

	[Serializable]
	public class DE_ExtremeModeGameObjectSwapperHandler : DE_ExtremeModeSwapperHandler<GameObject, GameObject>
	{
		public override void SetExtremeMode(bool extreme)
		{
			if (extreme)
			{
				extremeMode.SetActive(true);
				defaultMode.SetActive(false);
			}
			else
			{
				extremeMode.SetActive(false);
				defaultMode.SetActive(true);
			}
		}
	}
}
