/*
 * Shows each frame sprite on the main SpriteRenderer and on every extra renderer, skipping null
 * entries; the array of extra renderers itself must not be null.
 */
using UnityEngine;

public sealed class SpriteAnimationController : AnimationController<SpriteRenderer, Sprite, string, SpriteAnimationAssetLibrary>
{
    protected override void SetFrame(Sprite frame)
    {
        if (targetRenderer != null)
            targetRenderer.sprite = frame;


        for (int i = 0; i < additionalTargetsRenderers.Length; i++)
        {
            if (additionalTargetsRenderers[i] != null)
                additionalTargetsRenderers[i].sprite = frame;
        }
    }
}
