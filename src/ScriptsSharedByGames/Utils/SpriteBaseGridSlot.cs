/*
 * Grid slot carrying its index in a reel strip, a working local position and a rest position. The
 * reel moves it through LocalPosY, which touches only LocalPos.y; the blur, coin and dim hooks do
 * nothing here.
 */
using UnityEngine;

namespace ScriptsSharedByGames.Utils
{
	public class SpriteBaseGridSlot : SpriteAbstractGridSlot
	{
		public int IndexInReelStrip;

		public Vector3 LocalPos;
		public Vector3 DefaultPosition;

		public float LocalPosY
		{
			set => LocalPos.y = value;
			get => LocalPos.y;
		}

		public void DisableBlurSymbols()
        {
        }

		public void SetCoinText(string text)
		{
		}

		public void SetCoinText(int num)
		{
			SetCoinText(num.ToString());
		}

		public virtual void EnableDimSymbol(SymbolType symbol, bool doTween = true)
        {
        }
	}
}
