/*
 * Drives a character's video animations through one VideoPlayer that renders into a RenderTexture.
 * There are two sequences, near miss and jump, and each has an intro, a loop and an outro clip.
 * Each Play method stops the player, swaps the clip, sets looping and plays. Intros hand over to
 * their loop when they end, but outros must be called from outside. The jump outro also starts a
 * Spine axe rotation on a separate skeleton, and when it completes the video switches to the
 * near-miss outro.
 */
using UnityEngine;
using UnityEngine.Video;
using Spine;
using Spine.Unity;

namespace Games.RTR2._Scripts
{
    public class RTR_DiamondForeverCharacterAnimController : MonoBehaviour
    {
        [SerializeField] VideoPlayer videoPlayer;
        [SerializeField] RenderTexture m_RT;
        [SerializeField] VideoClip m_NearMissIntro;
        [SerializeField] VideoClip m_JumpIntro;
        [SerializeField] VideoClip m_NearMissLoop;
        [SerializeField] VideoClip m_JumpLoop;
        [SerializeField] VideoClip m_NearMissOutro;
        [SerializeField] VideoClip m_JumpOutro;
        [SerializeField] protected AnimationReferenceAsset m_AxeRotation;
        [SerializeField] protected SkeletonAnimation throwAxe;

        public void PlayNearMissIntroAnim()
        {
            videoPlayer.Stop();
            videoPlayer.clip = m_NearMissIntro;
            videoPlayer.isLooping = false;
            videoPlayer.Play();
            Singleton<SoundManager>.Instance.PlaySingle("DFR2_character_cart1");
            // The handler removes itself on the first clip end and hands over only if that clip is
            // the intro. This keeps the looping
            // clip that follows, which reaches its loop point on every pass, from restarting the
            // loop.
            videoPlayer.loopPointReached += VideoPlayer_loopPointReached;

            void VideoPlayer_loopPointReached(VideoPlayer source)
            {
                videoPlayer.loopPointReached -= VideoPlayer_loopPointReached;
                if (source.clip == m_NearMissIntro)
                    PlayNearMissLoopAnim();
            }
        }

        /// <summary>
        /// Loops are plain clip swaps with looping on, so they run until another Play method or
        /// StopAllAnims replaces them.
        /// </summary>
        public void PlayNearMissLoopAnim()
        {
            videoPlayer.Stop();
            videoPlayer.clip = m_NearMissLoop;
            videoPlayer.isLooping = true;
            videoPlayer.Play();
        }

        public void PlayNearMissOutroAnim()
        {
            videoPlayer.Stop();
            videoPlayer.clip = m_NearMissOutro;
            videoPlayer.isLooping = false;
            videoPlayer.Play();
        }

        public void PlayJumpIntroAnim()
        {
            Singleton<SoundManager>.Instance.PlaySingle("DFR2_character_cart_intro");
            videoPlayer.Stop();
            videoPlayer.clip = m_JumpIntro;
            videoPlayer.isLooping = false;
            // Invoke finds PlayJumpSound by name 2.5 seconds later, so renaming that method
            // silences the sound without a compile error. The sound also fires if the clip is
            // changed in the meantime.
            Invoke("PlayJumpSound", 2.5f);
            videoPlayer.Play();
            // Same one-shot hand-over as the near-miss intro, here leading to the jump loop.
            videoPlayer.loopPointReached += VideoPlayer_loopPointReached;

            void VideoPlayer_loopPointReached(VideoPlayer source)
            {
                videoPlayer.loopPointReached -= VideoPlayer_loopPointReached;
                if (source.clip == m_JumpIntro)
                    PlayJumpLoopAnim();
            }
        }

        private void PlayJumpSound() => Singleton<SoundManager>.Instance.PlaySingle("DFR2_character_cart3");

        public void PlayJumpLoopAnim()
        {
            videoPlayer.Stop();
            videoPlayer.clip = m_JumpLoop;
            videoPlayer.isLooping = true;
            videoPlayer.Play();
        }

        public void PlayJumpOutroAnim()
        {
            videoPlayer.Stop();
            videoPlayer.clip = m_JumpOutro;
            videoPlayer.isLooping = false;
            videoPlayer.Play();
            videoPlayer.loopPointReached += VideoPlayer_Axe;
            // The axe skeleton plays its rotation once on track 0. When that Spine entry
            // completes, the video switches to the near-miss outro, whatever point the jump outro
            // clip has reached, so the ending is timed by the axe animation.
            throwAxe.state.SetAnimation(0, m_AxeRotation, false).Complete += (TrackEntry entry) =>
            {
                videoPlayer.clip = m_NearMissOutro;
                videoPlayer.isLooping = false;
                videoPlayer.Play();
            };

            void VideoPlayer_Axe(VideoPlayer source)
            {
            }
        }

        public void StopAllAnims()
        {
            // Stops playback first, then releases the render texture's hardware resources, so the
            // frame it held is discarded.
            videoPlayer.Stop();
            ClearRT();
        }

        public void ClearRT()
        {
            m_RT.Release();
        }
    }
}
