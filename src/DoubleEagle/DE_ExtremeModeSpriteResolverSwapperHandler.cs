/*
 * Points a SpriteLibrary at the extreme-mode or default library asset, changing which sprites it
 * supplies.
 */
using System;

using UnityEngine;
using UnityEngine.U2D.Animation;


namespace DoubleEagle
{
	[Serializable]
	public class DE_ExtremeModeSpriteResolverSwapperHandler : DE_ExtremeModeSwapperHandler<SpriteLibraryAsset, SpriteLibrary>
	{
		public override void SetExtremeMode(bool extreme)
		{
			target.spriteLibraryAsset = extreme ? extremeMode : defaultMode;
		}
	}
}
