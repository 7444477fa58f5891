/*
 * Plays video onto a Renderer by writing VideoPlayer.texture into a material property, "_MainTex"
 * by default, through a MaterialPropertyBlock, which leaves the material asset unchanged.
 * LateUpdate pushes the texture every frame once both isPrepared and IsPlaying are true.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

[RequireComponent(typeof(VideoPlayer))]
public sealed class RendererVideoPlayer : AbstractVideoPlayer<Renderer>
{
	[SerializeField]
	private string _targetMaterialProperty = "_MainTex";
	private MaterialPropertyBlock propertyBlock;

	protected override void OnVideoPlayerPrepared(VideoPlayer source)
	{
		UpdateTargetRenderer();
		base.OnVideoPlayerPrepared(source);
	}

	private void LateUpdate()
	{
		UpdateTargetRenderer();
	}

	/// <summary>
	/// Unity delays updating the texture until after LateUpdate() as of 5.6.0f3
	/// </summary>
	private void UpdateTargetRenderer()
	{
		if(target == null || !isPrepared || !IsPlaying)
		{
			return;
		}

		// The block is created once and then reused on every update.
		if(propertyBlock == null)
		{
			propertyBlock = new MaterialPropertyBlock();
		}

		target.GetPropertyBlock(propertyBlock);
		propertyBlock.SetTexture(_targetMaterialProperty, VideoPlayer.texture);
		target.SetPropertyBlock(propertyBlock);
	}
}
