/*
 * Plays a VideoClip through a Unity VideoPlayer and hands the frames to a target of type T chosen
 * by a subclass. Play stores the callbacks, starts preparation, sets IsPlaying and starts a
 * coroutine that waits until IsPlaying turns false, then calls onPlayFinished. Playback itself
 * starts in OnVideoPlayerPrepared, either from the prepareCompleted event or directly when the
 * clip is already prepared. Stop clears IsPlaying and isPrepared, and reaching the end of a
 * non-looping clip calls Stop. Awake caches the VideoPlayer and the yield instructions, so other
 * members depend on it having run.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

[RequireComponent(typeof(VideoPlayer))]
public abstract class AbstractVideoPlayer<T> : MonoBehaviour
{
	[SerializeField]
	protected T target;

	[SerializeField]
	protected UnityEvent OnPlayStartedEvent;
	protected Action onPlayStarted, onPlayFinished;

	/// <summary>
	/// Set only in OnVideoPlayerPrepared while a play is requested; subclasses read it to know the
	/// texture is ready.
	/// </summary>
	protected bool isPrepared;

	public bool IsPlaying { get; protected set; }

	public T Target => target;

	public VideoPlayer VideoPlayer { get; private set; }

	public WaitUntil waitUntilPrepared { get; private set; }

	public WaitWhile waitWhilePlaying { get; private set; }

	public virtual void SetTarget(T newTarget)
	{
		target = newTarget;
	}

	protected virtual void Awake()
	{
		VideoPlayer = GetComponent<VideoPlayer>();
		VideoPlayer.playOnAwake = false;
		// In APIOnly mode the player draws nowhere by itself, so subclasses must copy
		// VideoPlayer.texture to the target.
		VideoPlayer.renderMode = VideoRenderMode.APIOnly;
		VideoPlayer.prepareCompleted += OnVideoPlayerPrepared;
		VideoPlayer.loopPointReached += OnVideoPlayerLoopPointReached;
		VideoPlayer.skipOnDrop = false;
		VideoPlayer.waitForFirstFrame = true;
		waitUntilPrepared = new WaitUntil(() => VideoPlayer.isPrepared);
		waitWhilePlaying = new WaitWhile(() => IsPlaying);
	}

	public void Prepare()
	{
		VideoPlayer.Prepare();
	}

	protected virtual void OnVideoPlayerPrepared(VideoPlayer source)
	{
		// A preparation that completes with no play request, such as a direct call to Prepare,
		// does not start playback.
		if(IsPlaying)
		{
			isPrepared = true;
			VideoPlayer.Play();
			onPlayStarted?.Invoke();
			OnPlayStartedEvent?.Invoke();
		}
	}

	protected virtual void OnVideoPlayerLoopPointReached(VideoPlayer source)
	{
		// With looping on, this fires at each pass and playback carries on.
		if(!source.isLooping)
		{
			Stop();
		}
	}

	public virtual void Stop()
	{
		VideoPlayer.Stop();
		IsPlaying = false;
		isPrepared = false;
	}

	public WaitWhile Play(VideoClip clip = null, bool loop = false, float speed = 1.0f, Action onPlayStarted = null, Action onPlayFinished = null)
	{
		if(target == null)
		{
			// A coroutine that yields this null result just resumes on the next frame.
			return null;
		}

		if(clip == null && VideoPlayer.clip == null)
		{
			return null;
		}

		if(clip != null)
		{
			VideoPlayer.clip = clip;
		}

		this.onPlayStarted = onPlayStarted;
		this.onPlayFinished = onPlayFinished;

		Prepare();

		VideoPlayer.isLooping = loop;
		VideoPlayer.playbackSpeed = speed;
		IsPlaying = true;

		// The callbacks were already overwritten above, so the previous play's onPlayFinished is
		// dropped, and only the new coroutine invokes the new one.
		if(playCoroutine != null)
		{
			StopCoroutine(playCoroutine);
		}
		playCoroutine = StartCoroutine(playRoutine());

		// When the clip is already prepared, the handler is called here so that playback starts
		// without waiting for the event.
		if(VideoPlayer.isPrepared)
		{
			OnVideoPlayerPrepared(VideoPlayer);
		}
		return waitWhilePlaying;
	}

	public Coroutine playCoroutine { get; private set; }

	private IEnumerator playRoutine()
	{
		while(IsPlaying)
		{
			yield return null;
		}

		onPlayFinished?.Invoke();
	}
}
