/*
 * Plays the wheel bonus character as video shown through a RawImage, with separate calls for the
 * intro, spell, win and outro clips. When any clip reaches its end, OnVideoEnd picks an idle clip
 * at random and plays it, so every clip except outro falls back to idling. Reset clears the clip,
 * makes the image transparent and releases the render texture. PlayIntroAnim makes the image
 * visible again.
 */
namespace ELNEVIA {
    using UnityEngine;
    using DG.Tweening;
    using System;
    using UnityEngine.SceneManagement;
    using UnityEngine.Video;
    using UnityEngine.UI;

    public class ELNEVIA_WheelBonusMaleCharacterAnimController : MonoBehaviour {
        [SerializeField]
        private RawImage videoRawImg;
        [SerializeField]
        private VideoPlayer videoPlayer;

        [SerializeField]
        private VideoClip idle1;
        [SerializeField]
        private VideoClip idle2;
        [SerializeField]
        private VideoClip intro2;
        [SerializeField]
        private VideoClip outro;
        [SerializeField]
        private VideoClip spell;
        [SerializeField]
        private VideoClip win;

        [SerializeField]
        private RenderTexture rt;
        /// <summary>
        /// Chance of choosing idle2, compared against a random integer from 1 to 99.
        /// </summary>
        [SerializeField]
        private int randomThreshold;


        private void Start()
        {
            // loopPointReached fires when a clip reaches its end, so this handler runs after every
            // clip.
            videoPlayer.loopPointReached += OnVideoEnd;
        }

        private void OnVideoEnd(VideoPlayer vp)
        {
            // Returning here keeps the character on the end of the outro instead of starting to
            // idle again.
            if (videoPlayer.clip == outro)
            {
                return;
            }

            // Integer Range excludes its upper bound, so it gives 1 to 99. With a randomThreshold
            // of 30, rolls 1 to 29 choose idle2, which is 29 out of 99 outcomes.
            if (UnityEngine.Random.Range(1, 100) < randomThreshold)
            {
                videoPlayer.clip = idle2;
            }
            else
            {
                videoPlayer.clip = idle1;
            }

            videoPlayer.Play();
        }

        public void PlayIdle()
        {
            // Reuses the end-of-video logic; if the current clip is outro, nothing plays.
            OnVideoEnd(videoPlayer);
        }

        public void PlayIntroAnim() {
            videoRawImg.color = Color.white;
            videoPlayer.clip = intro2;
            videoPlayer.Play();
        }

        public void PlaySpellAnim() {
            videoPlayer.clip = spell;
            videoPlayer.Play();
        }

        public void PlayWinAnim() {
            videoPlayer.clip = win;
            videoPlayer.Play();
        }

        public void PlayOutroAnim()
        {
            videoPlayer.clip = outro;
            videoPlayer.Play();
        }

        public void Reset() {
            videoPlayer.clip = null;
            videoRawImg.color = Color.clear;
            // Release frees the texture's GPU memory; Unity creates it again the next time it is
            // used.
            rt.Release();
        }
    }
}
