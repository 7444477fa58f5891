/*
 * Sets the "_Blend" float on the SpriteRenderer's material; Reset finds that renderer among the
 * children.
 */
using UnityEngine;

public class TextureLerpSprite : MonoBehaviour
{
	[SerializeField]
	private SpriteRenderer render;

	private void Reset() => render = GetComponentInChildren<SpriteRenderer>();

	public void LerpTexture(float value) => render.material.SetFloat("_Blend", value);
}
