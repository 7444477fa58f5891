/*
 * Editor context-menu helper that gives each listed sprite renderer a random entry from the
 * sprites array; the integer Random.Range excludes its upper bound, so every index it picks is
 * valid.
 */
using System;
using UnityEngine;

namespace Games.RTR2._Scripts
{
	public class RTR_SetSymbols : MonoBehaviour
	{

		[SerializeField]
		private Sprite[] sprites;

		public Sprite[] SymbolSprites => sprites;

		[SerializeField]
		private SpriteRenderer[] spriteRenderers;

		[ContextMenu("SetSymbols")]
		private void SetSymbols()
		{
			for (int i = 0; i < spriteRenderers.Length; i++)
			{
				int rand = UnityEngine.Random.Range(0, sprites.Length);
				spriteRenderers[i].sprite = sprites[rand];
			}
		}
	}
}
