/*
 * Base class for bonus features that runs one bonus as a timed sequence. Setup resets the per-run
 * flags, shows the bonus scene and starts MainRoutineInternal. That routine waits, runs the
 * subclass transition-in and enters the hardware button context. It then starts the subclass
 * MainRoutine right away when no tap-to-continue button is assigned; otherwise the button or a
 * hardware SELECT/PLAY press starts it. The reveal button skips instead. Handlers hooked up in
 * Awake link the soundtrack, the base-game video and the tap buttons to the transition events.
 * EndRoutine runs the transition-out and hides the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using com.telbeno.cabinet.context;
using com.telbeno.common;
using com.telbeno.common.model;
using QuavoVia.Pool;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

namespace Games.BF._Scripts
{
    public abstract class BFBonusBase : BonusBase
    {
        /// <summary>
        /// Raised with this bonus as the argument by the protected
        /// InvokeOnBonusTransitionInPointReach and InvokeOnBonusTransitionOutPointReach methods,
        /// which subclasses call at points they choose.
        /// </summary>
        public event Action<BFBonusBase> OnBonusTransitionInPointReachEvent;
        public event Action<BFBonusBase> OnBonusTransitionOutPointReachEvent;

        /// <summary>
        /// Handle of the running MainRoutine. While it is non-null and isSkipped is false,
        /// MainRoutineInternal keeps waiting; Skip stops it and clears it.
        /// </summary>
        protected Coroutine bonusMainCoroutine;
        [SerializeField] protected GameObject bonusParentScene;
        /// <summary>
        /// Delay in seconds before the transition-in start event fires.
        /// </summary>
        [SerializeField] protected float transitionInWaitTime;
        /// <summary>
        /// Delay in seconds at the start of EndRoutine, before the transition-out start event.
        /// </summary>
        [SerializeField] protected float transitionOutWaitTime;
        /// <summary>
        /// Delay in seconds between the end of TransitionInRoutineInternal and the transition-in
        /// end and bonus-started events.
        /// </summary>
        [SerializeField] protected float transitionInEndWaitTime;
        [Header("Camera/Canvas")] [SerializeField] private List<Camera> bonusCameras;
        [SerializeField] private Canvas bonusUICanvas;
        /// <summary>
        /// Optional base-game video, stopped when the transition in starts and played again when
        /// the transition out ends.
        /// </summary>
        [SerializeField] protected VideoPlayer baseGameBG;
        [Header("Popups")]
        [SerializeField] protected BFPopupBase welcomePopup;
        [SerializeField] protected BFPopupBase endPopup;
        /// <summary>
        /// If left unassigned, the main sequence starts by itself after the transition in, and
        /// hardware presses are ignored.
        /// </summary>
        [SerializeField] protected GenericButton m_TapToContinueBtn;
        [SerializeField] protected GenericButton m_RevealBtn;
        [SerializeField] protected float videoSpeed;

        [field: SerializeField] public GenericButton SkipButton { get; private set; }
        protected Coroutine spinRoutine;
        protected Coroutine skipRoutine;
        protected Coroutine endRoutine;
        protected bool isSkipped;
        protected bool isRevealed;
        protected bool continueButtonPressed;
        /// <summary>
        /// Built once in Awake and reused on every run; its lambda reads the current field values
        /// each frame.
        /// </summary>
        private WaitWhile waitWhileBonusRunning;

        /// <summary>
        /// Handle of the playing soundtrack, kept so StopSoundTrack can stop that exact source.
        /// </summary>
        private AudioPoolObject soundBGMSfx;

        public Action<string> OnPlaysUpdated;

        public CustomAudioClip m_TransitionInSfx;
        public CustomAudioClip m_TransitionOutSfx;

        /// <summary>
        /// Looked up through the singleton on every access, not cached.
        /// </summary>
        protected BFGameController gameController => Singleton<AbstractGameController>.InstanceAs<BFGameController>();

        /// <summary>
        /// Null when the controller's current data is not a BFGridData, because of the 'as' cast.
        /// </summary>
        protected BFGridData gridData => gameController.currentData as BFGridData;

        protected virtual void Awake()
        {
            OnTransitionInEndEvent += PlaySoundTrack;
            OnTransitionInStartEvent += EnableTapToStart;
            OnTransitionOutStartEvent += StopSoundTrack;
            OnTransitionInStartEvent += PauseBaseGameBG;
            OnTransitionOutEndEvent += PlayBaseGameBG;
            // The skip button is optional.
            if (SkipButton != null)
            {
                SkipButton.onClick.AddListener(Skip);
            }

            // Bonus cameras and the UI canvas stay off until something calls
            // SetBonusRendering(true).
            SetBonusRendering(false);
            waitWhileBonusRunning = new WaitWhile(() => bonusMainCoroutine != null && !isSkipped);

            if (m_TapToContinueBtn != null)
            {
                m_TapToContinueBtn.onClick.AddListener(OnTapToContinueBtnClick);
            }

            if (m_RevealBtn != null)
            {
                // Reveal stops the main routine and marks the bonus skipped. Setting isRevealed
                // makes later StartMainRoutine calls return early, so a tap after reveal cannot
                // restart the sequence.
                m_RevealBtn.onClick.AddListener(() =>
                {
                    Skip();
                    isRevealed = true;
                    welcomePopup.CloseImmediate();
                });
            }
        }

        private void EnableTapToStart()
        {
            if (m_TapToContinueBtn != null)
            {
                m_TapToContinueBtn.gameObject.SetActive(true);
            }
            
            if (m_RevealBtn != null)
            {
                m_RevealBtn.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the bonus scene at startup; Setup turns it back on for each run.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            bonusParentScene.SetActive(false);
        }

        /// <summary>
        /// Must run before each bonus, because the flags and routine handles carry over from the
        /// previous run. The handles are only cleared here, not stopped.
        /// </summary>
        public override void Setup()
        {
            spinRoutine = null;
            skipRoutine = null;
            endRoutine = null;
            bonusMainCoroutine = null;
            continueButtonPressed = false;
            isRevealed = false;

            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("Bonuses");

            isSkipped = false;
            bonusParentScene.SetActive(true);

            // The handle of MainRoutineInternal is not stored, so Skip cannot stop it; Skip only
            // ends its final wait.
            StartCoroutine(MainRoutineInternal());
        }

        protected void StartMainRoutine()
        {
            // The guard lets the main sequence start at most once per Setup, and never after a
            // reveal. This matters because both the button and the hardware handler can call in.
            if (continueButtonPressed || isRevealed)
            {
                return;
            }
            
            continueButtonPressed = true;
            
            if (m_TapToContinueBtn != null)
            {
                m_TapToContinueBtn.gameObject.SetActive(false);
            }

            if (m_RevealBtn != null)
            {
                m_RevealBtn.gameObject.SetActive(false);
            }

            // Stops any earlier main routine so two cannot run at once.
            if (bonusMainCoroutine != null)
            {
                StopCoroutine(bonusMainCoroutine);
            }
            
            bonusMainCoroutine = StartCoroutine(MainRoutine());
        }

        private void PlayBaseGameBG()
        {
            if (baseGameBG != null)
            {
                baseGameBG.Play();
            }
        }

        private void PauseBaseGameBG()
        {
            if (baseGameBG != null)
            {
                baseGameBG.Stop();
            }
        }

        protected virtual IEnumerator MainRoutineInternal()
        {
            yield return BeginRoutine();

            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start Main sequence Bonus");
            // With no tap button there is nothing to wait for, so the main sequence starts as soon
            // as the transition in ends.
            if (m_TapToContinueBtn == null)
            {
                StartMainRoutine();
            }

            // Ends once bonusMainCoroutine is null or isSkipped is true.
            yield return waitWhileBonusRunning;
        }

        /// <summary>
        /// Order: delay, in-start event, subclass transition, hardware context entry, delay, then
        /// the in-end and bonus-started events. The hardware context is entered only after the
        /// transition, so presses during it are not routed to this bonus.
        /// </summary>
        private IEnumerator BeginRoutine()
        {
            yield return WaitForSecondsCustom.Get(transitionInWaitTime);
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start In Transition");
            InvokeOnTransitionInStartEvent();

            yield return TransitionInRoutineInternal();
            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.BONUS_SELECT_PLAY_BUTTONS, OnHardwareControlEvent);
            yield return WaitForSecondsCustom.Get(transitionInEndWaitTime);
            InvokeOnTransitionInEndEvent();
            InvokeOnBonusStartedEvent();
        }

        protected abstract IEnumerator MainRoutine();

        protected virtual IEnumerator EndRoutine()
        {
            yield return WaitForSecondsCustom.Get(transitionOutWaitTime);
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start OUT Transition");
            InvokeOnTransitionOutStartEvent();
            yield return TransitionOutRoutineInternal();
            InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent(true);
            // The scene is hidden only after the ended event has been raised.
            bonusParentScene.gameObject.SetActive(false);
        }

        protected abstract IEnumerator TransitionInRoutineInternal();
        protected abstract IEnumerator TransitionOutRoutineInternal();

        /// <summary>
        /// Toggles every listed camera, the UI canvas and the canvas's world camera. Both
        /// bonusUICanvas and its worldCamera are expected to be assigned.
        /// </summary>
        protected void SetBonusRendering(bool enabled)
        {
            foreach (var bonusCamera in bonusCameras)
            {
                bonusCamera.enabled = enabled;
            }

            bonusUICanvas.enabled = enabled;
            bonusUICanvas.worldCamera.enabled = enabled;
        }

        public override void PlaySoundTrack()
        {
            // Stops whatever track is playing before starting this bonus's soundtrack timeline.
            Singleton<SoundManager>.Instance.StopTrack();
            soundBGMSfx = Singleton<SoundManager>.Instance.PlayTimeline(soundtrack);
        }

        public void StopSoundTrack()
        {
            Singleton<SoundManager>.Instance.StopSource(soundBGMSfx);
        }

        protected void InvokeOnBonusTransitionInPointReach()
        {
            OnBonusTransitionInPointReachEvent?.Invoke(this);
        }

        protected void InvokeOnBonusTransitionOutPointReach()
        {
            OnBonusTransitionOutPointReachEvent?.Invoke(this);
        }

        protected virtual void Skip()
        {
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Bonus Skipped");
            if (bonusMainCoroutine != null)
            {
                StopCoroutine(bonusMainCoroutine);
            }

            bonusMainCoroutine = null;
            // Setting isSkipped releases the wait in MainRoutineInternal even if no main routine
            // was ever started.
            isSkipped = true;
        }

        protected virtual void OnHardwareControlEvent(ControlEvent controlEvent)
        {
            // Ignored when there is no tap button, or once the main sequence has been started.
            if (m_TapToContinueBtn == null || continueButtonPressed)
            {
                return;
            }

            // Only a BUTTON_DOWN of SELECT or PLAY counts. Other buttons and releases are dropped.
            if (controlEvent.type == ControlEventType.BUTTON_DOWN &&
                controlEvent.action is (ButtonAction.SELECT or ButtonAction.PLAY))
            {
                Debug.Log("Tap To Continue Pressed!");
                OnTapToContinueBtnClick();
            }
        }

        private void OnTapToContinueBtnClick()
        {
            StartMainRoutine();
            // The hardware context is exited even when StartMainRoutine returned early because of
            // its guard.
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BONUS_SELECT_PLAY_BUTTONS);
        }
    }
}
