/*
 * Plays a character as video clips. On Awake it starts a random idle clip, and whenever a clip
 * reaches its end it picks another idle clip, one that differs from the current clip when more
 * than one exists. PlayEnterOrExit is a coroutine that swaps in the entry or exit clip and
 * finishes when that clip ends. After the entry clip the idle cycle resumes; after the exit clip
 * it stays stopped.
 */
using com.telbeno.cabinet;
using com.telbeno.common.model;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Random = UnityEngine.Random;

namespace Slot.ELNEVIA
{
    public class FG2Slot_LeprechaunCharacterBehaviour : MonoBehaviour
    {
        [field: SerializeField]
        public Button Button { get; private set; }

        [SerializeField]
        VideoPlayer m_VideoPlayer;

        [SerializeField]
        VideoClip[] m_IdleVideos;

        [SerializeField]
        VideoClip m_EntryAnimation;

        [SerializeField]
        VideoClip m_ExitAnimation;

        void Awake()
        {
            RandomIdleAnimations(m_VideoPlayer);
        }

        private void RandomIdleAnimations(VideoPlayer source)
        {
            VideoClip videoClip = m_IdleVideos.GetRandom();

            // Rerolls until the pick differs from the clip now loaded; with a single idle clip the
            // loop is skipped and that clip repeats.
            while(m_IdleVideos.Length > 1 && videoClip == m_VideoPlayer.clip)
            {
                videoClip = m_IdleVideos.GetRandom();
            }

            // Removing before adding keeps exactly one subscription of this handler, even when it
            // runs from that same event.
            m_VideoPlayer.loopPointReached -= RandomIdleAnimations;
            m_VideoPlayer.clip = videoClip;
            m_VideoPlayer.Play();
            m_VideoPlayer.loopPointReached += RandomIdleAnimations;
        }

        public IEnumerator PlayEnterOrExit(CharacterEnterState characterEnterState)
        {
            m_VideoPlayer.Stop();
            // The idle cycle is detached so the end of an exit clip starts nothing.
            m_VideoPlayer.loopPointReached -= RandomIdleAnimations;

            m_VideoPlayer.clip = characterEnterState == CharacterEnterState.ENTER ? m_EntryAnimation : m_ExitAnimation;
            m_VideoPlayer.Play();

            if(characterEnterState == CharacterEnterState.ENTER)
            {
                // After the entry clip ends, this handler starts the idle cycle again.
                m_VideoPlayer.loopPointReached += RandomIdleAnimations;
            }

            bool finished = false;
            // The local handler removes itself on the first clip end, so each call waits for only
            // one end.
            void OnFinished(VideoPlayer player)
            {
                m_VideoPlayer.loopPointReached -= OnFinished;
                finished = true;
            }
            m_VideoPlayer.loopPointReached += OnFinished;

            yield return new WaitWhile(() => !finished);
        }

        public enum CharacterEnterState
        {
            EXIT,
            ENTER
        }
    }
}
