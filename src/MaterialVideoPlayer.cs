/*
 * Sends a video player's texture to a Material property, both when a new target material is set
 * and again once the player finishes preparing.
 */
using UnityEngine;
using UnityEngine.Video;

public sealed class MaterialVideoPlayer : AbstractVideoPlayer<Material>
{
    [SerializeField] private string _targetMaterialProperty = "_MainTex";

    public override void SetTarget(Material newTarget)
    {
        base.SetTarget(newTarget);
        target.SetTexture(_targetMaterialProperty, VideoPlayer.texture);
    }

    protected override void OnVideoPlayerPrepared(VideoPlayer source)
    {
        base.OnVideoPlayerPrepared(source);
        target.SetTexture(_targetMaterialProperty, source.texture);
    }
}
