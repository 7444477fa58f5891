/*
 * Animates Material assets by setting each frame's texture under one property name on the main
 * material and every non-null additional material.
 */
using UnityEngine;

public sealed class MaterialAnimationController : AnimationController<Material, Texture, string, TextureAnimationAssetLibrary>
{
    [SerializeField] private string texturePropertyName = "_MainTex";

    protected override void SetFrame(Texture frame)
    {
        if (targetRenderer != null)
        {
            targetRenderer.SetTexture(texturePropertyName, frame);
        }
        
        for (int i = 0; i < additionalTargetsRenderers.Length; i++)
        {
            if (additionalTargetsRenderers[i] != null)
            {
                additionalTargetsRenderers[i].SetTexture(texturePropertyName, frame);
            }
        }
    }
}
