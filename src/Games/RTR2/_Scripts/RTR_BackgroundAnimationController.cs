/*
 * Plays looping background video: an idle clip first, then at the end of each clip a random pick
 * among idle and two action clips. The second action clip raises OnCameraShakeAnim for listeners,
 * and PlayCameraShakeAnim forces that clip from outside.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

namespace Games.RTR2._Scripts
{
	public class RTR_BackgroundAnimationController : MonoBehaviour
	{
		[SerializeField] private VideoPlayer videoPlayer;
		[SerializeField] private BACKGROUND_ID myID;
		[SerializeField] private VideoClip idle, action1, action2;
		public enum BACKGROUND_ID
		{
			BASE_GAME,
			LUCKY_LEASE,
			DIAMOND_FOREVER,
			BLAST_ZONE
		}

		public Action OnCameraShakeAnim;

		void Start()
		{
			PlayIdleClip();
			// Every clip end goes to OnVideoEnd, which chooses the next clip, so playback never
			// stops by itself.
			videoPlayer.loopPointReached += OnVideoEnd;
		}

		private void OnEnable()
		{
			videoPlayer.Stop();
			PlayIdleClip();
		}

		private void PlayIdleClip()
		{
			videoPlayer.clip = idle;
			videoPlayer.Play();
		}

		private void PlayRandomActionClip()
		{
			VideoClip clipToPlay;
			// Integer Range excludes the upper bound, so val is 1–99: 1–19 picks action1, 21–39
			// picks action2 except on the LUCKY_LEASE and DIAMOND_FOREVER backgrounds, and 20 or
			// 40–99 replays idle.
			int val = UnityEngine.Random.Range(1, 100);
			if (val < 20)
			{
				Singleton<SoundManager>.Instance.PlaySingle("DFR2_BG_cart_moving");
				clipToPlay = action1;
			}
			else if (myID != BACKGROUND_ID.LUCKY_LEASE && myID != BACKGROUND_ID.DIAMOND_FOREVER && val > 20 && val < 40)
			{
				clipToPlay = action2;
			}
			else
			{
				clipToPlay = idle;
			}

			videoPlayer.clip = clipToPlay;
			videoPlayer.Play();
			if (clipToPlay == action2)
			{
				OnCameraShakeAnim?.Invoke();
			}
		}

		public void PlayCameraShakeAnim()
		{
			videoPlayer.Stop();
			videoPlayer.clip = action2;
			videoPlayer.Play();
			Singleton<SoundManager>.Instance.PlaySingle("DFR2_bg_shaking");
			OnCameraShakeAnim?.Invoke();
		}

		private void OnVideoEnd(VideoPlayer vp)
		{
			PlayRandomActionClip();
		}
	}
}
