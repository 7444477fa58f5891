/*
 * Sprite colour modifier asset. The default and each matching override both set the renderer's
 * colour outright, so when several entries match, the last matching entry in the list decides the
 * colour.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SpriteAnimationControllerColorModifier", menuName = "Data/Animation/Modifiers/SpriteAnimationController Color Modifier")]
public sealed class ColorSpriteAnimationControllerModifier : AnimationControllerModifierBase<ColorSpriteAnimationControllerModifier.Modifier, string, SpriteRenderer>
{
  [System.Serializable]
  public struct Modifier
  {
    public Color color;
  }

  protected override void ApplyDefaultModifier(SpriteRenderer renderer, ColorSpriteAnimationControllerModifier.Modifier modifier)
  {
    renderer.color = modifier.color;
  }
  protected override void ApplyModifier(SpriteRenderer renderer, ColorSpriteAnimationControllerModifier.Modifier modifier)
  {
    renderer.color = modifier.color;
  }
}
