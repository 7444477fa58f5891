/*
 * Shows sprite frames on a LineRenderer by writing the sprite's texture into a
 * MaterialPropertyBlock under a configurable property name, then giving the same block to each
 * additional renderer.
 */
using UnityEngine;

public class LineRenderSpriteAnimationController : AnimationController<LineRenderer, Sprite, string,SpriteAnimationAssetLibrary>
{
    [SerializeField] private string materialTextureName = "_MainTex";
    private MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

    protected override void SetFrame(Sprite frame)
    {
        if (targetRenderer != null)
        {
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
            }

            // Reads the existing block first so its other property values are kept.
            if (targetRenderer.HasPropertyBlock())
            {
                targetRenderer.GetPropertyBlock(propertyBlock);
            }
            propertyBlock.SetTexture(materialTextureName, frame.texture);
            
            targetRenderer.SetPropertyBlock(propertyBlock);
        }

        // Extra renderers get the shared block as it stands, which holds the previous frame when
        // targetRenderer is null.
        for (int i = 0; i < additionalTargetsRenderers.Length; i++)
        {
            if (additionalTargetsRenderers[i] != null)
            {
                additionalTargetsRenderers[i].SetPropertyBlock(propertyBlock);
            }
        }
    }
}
