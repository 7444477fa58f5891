/*
 * Sprite scale modifier asset that rebuilds per-vertex offsets from the sprite's mesh. Each call
 * reads the position stream, moves vertices relative to the bounds centre, scales them and writes
 * the result to the normal stream. Because each call starts from the positions, calls do not build
 * on one another, and the last matching modifier's result stands.
 */
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.U2D;

[CreateAssetMenu(fileName = "SpriteAnimationControllerScaleModifier", menuName = "Data/Animation/Modifiers/SpriteAnimationController Scale Modifier")]
public sealed class ScaleSpriteAnimationControllerModifier : AnimationControllerModifierBase<ScaleSpriteAnimationControllerModifier.Modifier, string, SpriteRenderer>
{
  private const float scaleAdjuster = 1.6666666f;

  [System.Serializable]
  public struct Modifier
  {
    [field: HeaderAttribute("Scale")]
    [field: SerializeField]
    public float masterScale { get; private set; }
    [field: SerializeField]
    public Vector2 scaleMultiplier { get; private set; }

    public Vector2 masterScaleV2 { get { return new Vector2(masterScale, masterScale); } }
  }

  protected override void ApplyDefaultModifier(SpriteRenderer renderer, ScaleSpriteAnimationControllerModifier.Modifier modifier)
  {
    NativeArray<Vector3> vertices = new NativeArray<Vector3>(renderer.sprite.GetVertexAttribute<Vector3>(VertexAttribute.Position).ToArray(), Allocator.Temp);
    // The bounds are in the vertices' local units, so their centre is subtracted as it is.
    Vector3 center = renderer.sprite.bounds.center;
    for (var i = 0; i < vertices.Length; i++)
    {
      // The factor per axis is (1 + masterScale / scaleAdjuster) * (1 + scaleMultiplier /
      // scaleAdjuster) - 1. A masterScale of 0 with a multiplier of 0 gives 0, collapsing every
      // offset, while a masterScale equal to scaleAdjuster with a multiplier of 0 gives 1, leaving
      // offsets as they are.
      vertices[i] = Vector2.Scale(vertices[i] - center, ((Vector2.one + modifier.masterScaleV2 / scaleAdjuster) * (Vector2.one + modifier.scaleMultiplier / scaleAdjuster)) - Vector2.one);
    }
    renderer.sprite.SetVertexAttribute<Vector3>(VertexAttribute.Normal, vertices);
    // The temporary buffer is disposed in the same call, as Allocator.Temp allocations must not
    // outlive the frame.
    vertices.Dispose();
  }
  protected override void ApplyModifier(SpriteRenderer renderer, ScaleSpriteAnimationControllerModifier.Modifier modifier)
  {
    NativeArray<Vector3> vertices = new NativeArray<Vector3>(renderer.sprite.GetVertexAttribute<Vector3>(VertexAttribute.Position).ToArray(), Allocator.Temp);
    Vector3 center = renderer.sprite.bounds.center;
    for (var i = 0; i < vertices.Length; i++)
    {
      // Vector2.Scale drops the z component, so every written vector has a z of 0.
      vertices[i] = Vector2.Scale(vertices[i] - center, ((Vector2.one + modifier.masterScaleV2 / scaleAdjuster) * (Vector2.one + modifier.scaleMultiplier / scaleAdjuster)) - Vector2.one);
    }
    renderer.sprite.SetVertexAttribute<Vector3>(VertexAttribute.Normal, vertices);
    vertices.Dispose();
  }
}
