using System;
using System.Collections;
using System.Collections.Generic;
using QuavoVia.Pool;
using UnityEngine;
using _Core._Scripts.Utility;

namespace DoubleEagle
{
    /// <summary>
    /// A bonus of this game runs as transition in, main routine, end routine (with transition
    /// out). Subclasses supply the routines; a skip ends the main routine and still reaches the
    /// end routine.
    /// </summary>
    public abstract class DE_BonusBase : BonusBase
    {
        /// <summary>
        /// A finished Coroutine handle does not turn null, so MainRoutine or Skip must clear it, or
        /// EndRoutine is never reached.
        /// </summary>
        protected Coroutine bonusMainCoroutine;

        protected DE_GameController gameController => Singleton<AbstractGameController>.InstanceAs<DE_GameController>();
        protected DE_GridData gridData => gameController.currentData as DE_GridData;

        [Header("Camera/Canvas")]
        [SerializeField] private List<Camera> bonusCameras = new List<Camera>();
        [SerializeField] private Canvas bonusUICanvas;

        [Header("Popups")]
        [SerializeField] protected DE_PopupBase welcomePopup;
        [SerializeField] protected DE_PopupBase endPopup;

        protected bool isSkipped;

        public event Action<DE_BonusBase> OnBonusTransitionInPointReachEvent;
        public event Action<DE_BonusBase> OnBonusTransitionOutPointReachEvent;

        [field: SerializeField] public GenericButton skipButton { get; private set; }

        private WaitWhile waitWhileBonusRunning;
        private AudioPoolObject soundtrackSource;

        protected virtual void Awake()
        {
            OnTransitionInEndEvent += PlaySoundTrack;
            OnTransitionOutStartEvent += StopSoundTrack;

            if (skipButton != null)
            {
                skipButton.onClick.AddListener(Skip);
            }

            // Bonus cameras and canvas start hidden; the bonus turns them on at its transition.
            SetBonusRendering(false);

            waitWhileBonusRunning = new WaitWhile(() => bonusMainCoroutine != null && !isSkipped);
        }

        /// <summary>
        /// Clears a skip left from an earlier run, then starts the bonus sequence.
        /// </summary>
        public override void Setup()
        {
            isSkipped = false;
            StartCoroutine(BonusRoutine());
        }

        private IEnumerator BonusRoutine()
        {
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start In Transition");
            InvokeOnTransitionInStartEvent();
            yield return TransitionInRoutineInternal();
            InvokeOnTransitionInEndEvent();
            InvokeOnBonusStartedEvent();

            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start Main sequence Bonus");
            bonusMainCoroutine = StartCoroutine(MainRoutine());
            yield return waitWhileBonusRunning;
            yield return EndRoutine();
        }

        protected abstract IEnumerator MainRoutine();

        protected virtual IEnumerator EndRoutine()
        {
            yield return WaitForSecondsCustom.Get(3f);
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start OUT Transition");
            InvokeOnTransitionOutStartEvent();
            yield return TransitionOutRoutineInternal();
            InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent(true);
        }

        protected abstract IEnumerator TransitionInRoutineInternal();

        protected abstract IEnumerator TransitionOutRoutineInternal();

        /// <summary>
        /// bonusUICanvas and its world camera must both be assigned.
        /// </summary>
        protected void SetBonusRendering(bool enabled)
        {
            foreach (Camera bonusCamera in bonusCameras)
            {
                bonusCamera.enabled = enabled;
            }
            bonusUICanvas.enabled = enabled;
            bonusUICanvas.worldCamera.enabled = enabled;
        }

        public override void PlaySoundTrack()
        {
            soundtrackSource = Singleton<SoundManager>.Instance.PlayTimeline(soundtrack, EAudioType.MUSIC);
        }

        public void StopSoundTrack()
        {
            Singleton<SoundManager>.Instance.StopSource(soundtrackSource);
        }

        protected void InvokeOnBonusTransitionInPointReach()
        {
            OnBonusTransitionInPointReachEvent?.Invoke(this);
        }

        protected void InvokeOnBonusTransitionOutPointReach()
        {
            OnBonusTransitionOutPointReachEvent?.Invoke(this);
        }

        /// <summary>
        /// Stops the main routine and marks the bonus skipped, which releases the wait for it.
        /// </summary>
        protected virtual void Skip()
        {
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Bonus Skipped");
            if (bonusMainCoroutine != null)
            {
                StopCoroutine(bonusMainCoroutine);
            }
            bonusMainCoroutine = null;
            isSkipped = true;
        }
    }
}
