/*
 * Shows each frame sprite on the main UI Image and on every extra Image, skipping null entries;
 * the array of extra renderers itself must not be null.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIImageAnimationController : AnimationController<Image, Sprite, string, SpriteAnimationAssetLibrary>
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
