/*
 * Plays a character's videos on one VideoPlayer: each clip method swaps the clip and, by
 * subscribing PlayIdleAnimation to loopPointReached, goes back to the looping idle clip when that
 * clip ends. The win clip starts on the controller's OnWin event, while spell and enter/exit are
 * coroutines that wait for their clip's end through a local handler.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Video;

namespace ELNEVIA
{
    public class ELNEVIA_LeprechaunCharacterBehaviour : MonoBehaviour
    {
        public enum CharacterEnterState
        {
            EXIT,
            ENTER,
        }

        [SerializeField] private VideoPlayer m_VideoPlayer;
        [SerializeField] private UIRawImageVideoPlayer m_zapVideoPlayer;

        [SerializeField] private VideoClip m_IdleVideo;
        [SerializeField] private VideoClip m_WinVideo;
        [SerializeField] private VideoClip m_EntryAnimation;
        [SerializeField] private VideoClip m_touchAnimation;
        [SerializeField] private VideoClip m_instantWinAnimation;
        [SerializeField] private VideoClip m_spellAnimation;
        [SerializeField] private VideoClip m_ExitAnimation;

        [SerializeField] private CustomAudioClip CharacterTouched;
        [SerializeField] private CustomAudioClip CharacterWin;

        bool isPlayingTouch = false;


        protected FG2GameController gameController => Singleton<AbstractGameController>.InstanceAs<FG2GameController>();

        private void Awake()
        {
            PlayIdleAnimation(m_VideoPlayer);

            gameController.OnWin += PlayWinAnimation;
        }

        

        private void PlayIdleAnimation(VideoPlayer source)
        {
            // Removing before adding keeps at most one PlayIdleAnimation subscription, so idle
            // restarts itself each time it loops instead of stacking handlers.
            m_VideoPlayer.loopPointReached -= PlayIdleAnimation;
            m_VideoPlayer.clip = m_IdleVideo;
            m_VideoPlayer.Play();

            isPlayingTouch = false;
            m_VideoPlayer.loopPointReached += PlayIdleAnimation;
        }

        private void PlayWinAnimation()
        {
            m_VideoPlayer.loopPointReached -= PlayIdleAnimation;
            m_VideoPlayer.clip = m_WinVideo;
            m_VideoPlayer.Play();
            m_VideoPlayer.loopPointReached += PlayIdleAnimation;
        }

        public void PlayInstantWinAnimation()
        {
            m_VideoPlayer.loopPointReached -= PlayIdleAnimation;
            m_VideoPlayer.clip = m_instantWinAnimation;
            m_VideoPlayer.Play();
            // The zap overlay and win sound play alongside the instant-win clip; idle follows when
            // the main clip ends.
            m_zapVideoPlayer.Play();

            CharacterWin.Play();

            m_VideoPlayer.loopPointReached += PlayIdleAnimation;
        }

        public IEnumerator PlaySpellAnimation()
        {
            // The idle handler is removed so the coroutine, not the event, decides when idle
            // resumes: it waits for the spell clip's end and then calls PlayIdleAnimation itself.
            m_VideoPlayer.loopPointReached -= PlayIdleAnimation;
            m_VideoPlayer.clip = m_spellAnimation;
            m_VideoPlayer.Play();

            bool finished = false;

            // Removes itself on its first call, so it handles only the end of this one clip.
            void OnVideoFinished(VideoPlayer player)
            {
                m_VideoPlayer.loopPointReached -= OnVideoFinished;
                finished = true;
            }

            m_VideoPlayer.loopPointReached += OnVideoFinished;

            yield return new WaitWhile(() => finished == false);

            PlayIdleAnimation(m_VideoPlayer);
        }

        public IEnumerator PlayEnterOrExit(CharacterEnterState characterEnterState)
        {
            m_VideoPlayer.Stop();
            m_VideoPlayer.loopPointReached -= PlayIdleAnimation;
            m_VideoPlayer.clip = characterEnterState == CharacterEnterState.ENTER ? m_EntryAnimation : m_ExitAnimation;
            m_VideoPlayer.Play();

            // Only the entry clip is followed by idle; after the exit clip no idle handler is
            // attached. At the end of the entry clip both handlers fire, PlayIdleAnimation first
            // since it was subscribed first.
            if (characterEnterState == CharacterEnterState.ENTER)
            {
                m_VideoPlayer.loopPointReached += PlayIdleAnimation;
            }
            
            bool finished = false;

            void OnVideoFinished(VideoPlayer player)
            {
                m_VideoPlayer.loopPointReached -= OnVideoFinished;
                finished = true;
            }

            m_VideoPlayer.loopPointReached += OnVideoFinished;

            yield return new WaitWhile(() => finished == false);
        }
    }
}
