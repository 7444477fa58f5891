/*
 * Plays a donkey character's idle video and a looping big-win video with sound on one VideoPlayer,
 * switching between them at the loopPointReached callback. Start begins the idle clip and
 * subscribes OnVideoEnd, and OnDestroy removes it. A big win loops until StopBigWinAnim clears its
 * flag, and the next end of the big-win clip returns to idle.
 */
using UnityEngine;
using UnityEngine.Video;

namespace Games.RTR2._Scripts
{
    public class RTR_LuckyLeaseDonkeyAnimController : MonoBehaviour
    {
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private VideoClip idleClip;
        [SerializeField] private VideoClip bigWinClip;
        [SerializeField] private AudioSource audioSrc;
        [SerializeField] private AudioClip bigWin;
        private bool isPlayingBigWinAnim;

        private void Start()
        {
            videoPlayer.clip = idleClip;
            videoPlayer.Play();
            videoPlayer.loopPointReached += OnVideoEnd;
        }


        /// <summary>
        /// Runs at each end of the current clip. While the big-win flag is set, the looping big-win
        /// clip only replays its sound on each pass. After StopBigWinAnim, the next pass switches
        /// to idle. Any other clip is restarted as idle here, which keeps idle repeating after
        /// PlayIdleAnim has turned looping off.
        /// </summary>
        private void OnVideoEnd(VideoPlayer vp)
        {
            if (videoPlayer.clip == bigWinClip)
            {
                if (isPlayingBigWinAnim)
                {
                    PlayAudio(bigWin);

                }
                else
                {
                    PlayIdleAnim();
                }
            }
            else
            {
                videoPlayer.clip = idleClip;
                videoPlayer.Play();
            }
        }

        public void PlayBigWinAnimation()
        {
            isPlayingBigWinAnim = true;
            videoPlayer.clip = bigWinClip;
            // Looping makes loopPointReached fire on every pass, which is what repeats the big-win
            // sound.
            videoPlayer.isLooping = true;
            videoPlayer.Play();
            PlayAudio(bigWin);
        }

        public void PlayIdleAnim()
        {
            videoPlayer.Stop();
            videoPlayer.isLooping = false;
            videoPlayer.clip = idleClip;
            videoPlayer.Play();
        }


        public void StopBigWinAnim()
        {
            isPlayingBigWinAnim = false;
        }

        private void PlayAudio(AudioClip clip)
        {
            audioSrc.Stop();
            audioSrc.clip = clip;
            audioSrc.Play();
        }

        private void OnDestroy()
        {
            videoPlayer.loopPointReached -= OnVideoEnd;
        }
    }
}
