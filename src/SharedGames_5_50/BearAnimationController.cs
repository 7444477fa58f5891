/*
 * Drives a bear video on this object's VideoPlayer. StartPlayIdle starts a coroutine that checks
 * each frame. A touch flag set by the button swaps in the touch clip, and whenever nothing is
 * playing a random idle clip starts. Win and anticipation clear the idle flag, replace the current
 * sound and loop their own clip. Reset stops the video, the sound and the highlight video.
 */
namespace SharedGames_5_50
{
    using QuavoVia.Pool;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Video;

    public class BearAnimationController : MonoBehaviour
    {
        [Header("Video Clips")]
        [SerializeField] private List<VideoClip> bearIdles;
        [SerializeField] private VideoClip bearAnticipationClip;
        [SerializeField] private VideoClip bearTouchClip;
        [SerializeField] private VideoClip bearWinClips;
        [SerializeField] private VideoClip highLightAnimation;

        [SerializeField] private SpriteButton touchButton;

        [Header("SFX")]
        [SerializeField] private CustomAudioClip bearWinSFX;
        [SerializeField] private CustomAudioClip bearAnticipationSFX;

        [Header("Base Animation Controllers")]
        [SerializeField] private BaseAnimation bearHighlightController;

        private VideoPlayer videoPlayer;
        private List<VideoClip> currentBearAnimations;
        private AudioPoolObject currentPlayingSFX;

        private bool playingIdle;
        private bool playTouchAnim;

        private void Awake()
        {
            this.videoPlayer = GetComponent<VideoPlayer>();
            touchButton.onClick.AddListener(() =>
            {
                PlayTouchAnimation();
            });
        }

        public void StartPlayIdle()
        {
            // Idle clips must not loop, or isPlaying would never turn false and no new idle clip
            // would be picked.
            this.videoPlayer.isLooping = false;
            this.playingIdle = true;
            StartCoroutine(PlayIdle());
        }

        private IEnumerator PlayIdle()
        {
            while (this.playingIdle)
            {
                // The touch clip cuts into the current idle clip, and the random pick below waits
                // until it ends.
                if (this.playTouchAnim)
                {
                    this.videoPlayer.clip = this.bearTouchClip;
                    this.playTouchAnim = false;
                    this.videoPlayer.Play();
                }
                if (!this.videoPlayer.isPlaying)
                {
                    // Needs at least one idle clip; with three clips the index is 0 to 2.
                    this.videoPlayer.clip = this.bearIdles[Random.Range(0, this.bearIdles.Count)];
                    this.videoPlayer.Play();

                }
                yield return null;
            }
        }

        public void PlayWinAnimation()
        {
            // Clearing the flag ends the idle loop at its next check, one frame later, so it
            // cannot overwrite the clip set below.
            this.playingIdle = false;
            StopCoroutine(PlayIdle());
            // The previous sound is stopped before its handle is replaced, so only one of these
            // timeline sounds plays at a time.
            Singleton<SoundManager>.Instance.StopSource(currentPlayingSFX);
            currentPlayingSFX = Singleton<SoundManager>.Instance.PlayTimeline(bearWinSFX);
            this.videoPlayer.clip = this.bearWinClips;
            this.videoPlayer.isLooping = true;
            this.videoPlayer.Play();
        }

        /// <summary>
        /// Only sets a flag; it has an effect only while the idle loop is running.
        /// </summary>
        public void PlayTouchAnimation()
        {
            this.playTouchAnim = true;
        }

        public void PlayAnticipationAnimation()
        {
            this.playingIdle = false;
            StopCoroutine(PlayIdle());
            Singleton<SoundManager>.Instance.StopSource(currentPlayingSFX);
            currentPlayingSFX = Singleton<SoundManager>.Instance.PlayTimeline(bearAnticipationSFX);
            this.videoPlayer.clip = this.bearAnticipationClip;
            this.videoPlayer.isLooping = true;
            this.videoPlayer.Play();
        }

        public void Reset()
        {
            this.playingIdle = false;
            Singleton<SoundManager>.Instance.StopSource(currentPlayingSFX);
            this.videoPlayer.isLooping = false;
            this.videoPlayer.Stop();
            // The reserved name makes the highlight controller stop and unloop its own video
            // player.
            bearHighlightController.StopAll("VIDEOPLAYER");
        }
    }

}
