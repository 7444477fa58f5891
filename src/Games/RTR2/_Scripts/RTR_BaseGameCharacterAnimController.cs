/*
 * Plays a character as video clips on one VideoPlayer. A random idle clip starts at Start, on
 * enable and whenever a clip reaches its end through OnVideoEnd. Touch, win and feature-win calls
 * stop the current clip and play their own clip with a sound. The touch reaction also adds a
 * one-shot end handler that removes itself and returns to idle.
 */
using UnityEngine;
using UnityEngine.Video;

namespace Games.RTR2._Scripts
{
    public class RTR_BaseGameCharacterAnimController : MonoBehaviour
    {
        [SerializeField]
        VideoPlayer videoPlayer;
        [SerializeField]
        VideoClip   idleClip_01;
        [SerializeField]
        VideoClip   idleClip_02;
        [SerializeField]
        VideoClip   touchReactionClip;
        [SerializeField]
        VideoClip   winClip;
        [SerializeField]
        VideoClip   featureWinClip;
        [SerializeField]
        VideoClip   anticipationClip;
        
        private void Start()
        {
            videoPlayer.loopPointReached += OnVideoEnd;
            PlayIdleClip();
        }

        private void OnEnable()
        {
            PlayIdleClip();
        }

        private void OnVideoEnd(VideoPlayer source)
        {
            PlayIdleClip();
        }
        
        void PlayIdleClip()
        {
            // Random.Range with ints excludes the maximum, so it gives 1 to 9: values 1 to 4 (four
            // in nine) pick idle clip 01, and values 5 to 9 pick idle clip 02.
            videoPlayer.clip  = Random.Range(1, 10) < 5 ? idleClip_01 : idleClip_02;
            videoPlayer.Play();
        }

        public void PlayTouchAnim()
        {
            // A touch while the touch clip is still playing is ignored, so the reaction is not
            // restarted and no second end handler is added.
            if (videoPlayer.clip == touchReactionClip && videoPlayer.isPlaying)
            {
                return;
            }
            
            videoPlayer.Stop();
            videoPlayer.clip = touchReactionClip;
            videoPlayer.Play();
            Singleton<SoundManager>.Instance.PlaySingle("DFR2_character_touched");
            // The local handler unsubscribes itself on its first call, so it fires for only one
            // clip end; OnVideoEnd also fires at that end and likewise calls PlayIdleClip.
            videoPlayer.loopPointReached += LoopReached;

            void LoopReached(VideoPlayer source)
            {
                videoPlayer.loopPointReached -= LoopReached;
                PlayIdleClip();
            }
        }
        
        public void PlayWinClip()
        {
            // The win clip has no handler of its own; OnVideoEnd returns to idle when it ends.
            videoPlayer.Stop();
            videoPlayer.clip = winClip;
            videoPlayer.Play();
            Singleton<SoundManager>.Instance.PlaySingle("DFR2_character_win");
        }
        
        public void PlayFeatureWinClip()
        {
            videoPlayer.Stop();
            videoPlayer.clip = featureWinClip;
            videoPlayer.Play();
            Singleton<SoundManager>.Instance.PlaySingle("DFR2_character_win2");
        }

        private void OnDestroy()
        {
            videoPlayer.loopPointReached -= OnVideoEnd;
        }
    }
}
