/*
 * Sets an Image's sprite to the extreme-mode or default sprite.
 */
using System;

using UnityEngine;
using UnityEngine.UI;


namespace DoubleEagle
{
	[Serializable]
	public class DE_ExtremeModeImageSwapperHandler : DE_ExtremeModeSwapperHandler<Sprite, Image>
	{
		public override void SetExtremeMode(bool extreme)
		{
			target.sprite = extreme ? extremeMode : defaultMode;
		}
	}
}
