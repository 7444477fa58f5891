/*
 * Plays video into a RawImage. The image is transparent from Awake and after Stop, and once
 * preparation completes during a play request it receives the VideoPlayer texture and the
 * imageAlpha value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

[RequireComponent(typeof(VideoPlayer))]
public sealed class UIRawImageVideoPlayer : AbstractVideoPlayer<RawImage>
{
	public float imageAlpha = 1.0f;

	protected override void Awake()
	{
		base.Awake();
		target.SetAlpha(0.0f);
	}

	public override void Stop()
	{
		base.Stop();
		target.SetAlpha(0.0f);
	}

	protected override void OnVideoPlayerPrepared(VideoPlayer source)
	{
		base.OnVideoPlayerPrepared(source);
		if(target == null) return;
		if(!IsPlaying) return;
		target.texture = VideoPlayer.texture;
		target.SetAlpha(imageAlpha);
	}
}
