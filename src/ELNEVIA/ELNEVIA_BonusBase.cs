/*
 * Runs one bonus feature from entry to exit as a chain of coroutines. Setup turns on the bonus
 * lights and scene, then MainRoutineInternal plays the transition in and enters the hardware
 * CONTINUE context. It then starts the subclass MainRoutine right away, or leaves that to a
 * tap-to-continue press from the screen button or the cabinet PLAY button. Skip stops the main
 * coroutine and sets waitingPick, and both end waitWhileBonusRunning. Subclasses call EndRoutine
 * for the transition out. Awake ties soundtrack, base-game video and light handlers to the
 * inherited transition events.
 */
using _Core._Scripts.Utility;
using QuavoVia.Pool;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ELNEVIA
{
    public abstract class ELNEVIA_BonusBase : BonusBase
    {
        /// <summary>
        /// Handle of the running subclass MainRoutine, set by StartMainRoutine. Skip stops it and
        /// sets it to null, which ends waitWhileBonusRunning.
        /// </summary>
        protected Coroutine bonusMainCoroutine;

        [SerializeField]
        protected string bonusLightsName;

        [SerializeField]
        protected GameObject bonusParentScene;

        /// <summary>
        /// Seconds EndRoutine waits before it raises the transition-out start event.
        /// </summary>
        [SerializeField]
        protected float transitionOutWaitTime;

        /// <summary>
        /// Seconds between the end of the transition-in animation and the TransitionInEnd and
        /// BonusStarted events.
        /// </summary>
        [SerializeField]
        protected float transitionInEndWaitTime;

        [Header("Camera/Canvas")]
        [SerializeField]
        private List<Camera> bonusCameras;

        [SerializeField]
        private Canvas bonusUICanvas;

        /// <summary>
        /// When true, characterVideo is stopped at transition-in start and played again at
        /// transition-out end. When false, the video is left alone.
        /// </summary>
        [SerializeField]
        protected bool pauseVideo;

        [SerializeField]
        protected UnityEngine.Video.VideoPlayer characterVideo;

        [Header("Popups")]
        [SerializeField]
        protected ELNEVIA_PopupBase m_WelcomePopup;

        [SerializeField]
        protected ELNEVIA_PopupBase m_EndPopup;

        [SerializeField] protected SpriteButton m_TapToContinueBtn;

        [SerializeField] protected SpriteButton m_RevealBtn;

        [field: SerializeField]
        public GenericButton m_SkipButton { get; private set; }

        [SerializeField] protected GameObject m_ORBtn;

        [SerializeField]
        protected float videoSpeed;

        /// <summary>
        /// Setup sets this to false and Skip sets it to true. While it is true,
        /// waitWhileBonusRunning no longer holds.
        /// </summary>
        protected bool waitingPick;

        public event Action<ELNEVIA_BonusBase> OnBonusTransitionInPointReachEvent;
        public event Action<ELNEVIA_BonusBase> OnBonusTransitionOutPointReachEvent;

        protected bool skipByRevealBtn = false;

        /// <summary>
        /// Looked up through the singleton on every access. m_GridData uses an "as" cast, so it is
        /// null when the current data is not ELNEVIA_GridData.
        /// </summary>
        protected FG2GameController gameController { get => Singleton<AbstractGameController>.InstanceAs<FG2GameController>(); }
        protected ELNEVIA_GridData m_GridData { get => gameController.currentData as ELNEVIA_GridData; }

        private WaitWhile waitWhileBonusRunning;

        private AudioPoolObject soundBGMSfx;

        /// <summary>
        /// Set to true by StartMainRoutine and cleared by EnableTouch. While it is true, PLAY
        /// presses from the hardware are ignored, so the main routine cannot be started twice.
        /// </summary>
        protected bool featureStarted;

        public Action<string> OnPlaysUpdated;

        [Header("SFX")]
        [SerializeField] public CustomAudioClip m_CongratulationsIntroSfx;
        [SerializeField] public CustomAudioClip m_CongratulationsLoop;
        [SerializeField] public CustomAudioClip m_CongratulationsOutroSfx;

        protected CabinetLightController cabinetLightController;

        /// <summary>
        /// Subclasses that override Awake must call this base version, or the transition handlers
        /// and button listeners are never attached.
        /// </summary>
        protected virtual void Awake()
        {
            OnTransitionInEndEvent += PlaySoundTrack;
            OnTransitionOutStartEvent += StopSoundTrack;

            OnTransitionInStartEvent += PauseBaseGameBG;
            OnTransitionOutEndEvent += PlayBaseGameBG;

            OnBonusEndedEvent += PlayIdleLights;

            if (m_SkipButton != null)
            {
                m_SkipButton.onClick.AddListener(Skip);
            }

            // The bonus cameras and canvas start disabled, and only SetBonusRendering(true) turns
            // them back on.
            SetBonusRendering(false);

            // Built once and reused on every run. It holds only while a main coroutine handle is
            // stored and no skip has set waitingPick.
            waitWhileBonusRunning = new WaitWhile(() => bonusMainCoroutine != null && !waitingPick);
            if (m_TapToContinueBtn != null)
            {
                m_TapToContinueBtn.onClick.AddListener(OnTapToContinueBtnClick);
            }

            if (m_RevealBtn != null)
            {
                m_RevealBtn.onClick.AddListener(Skip);
            }
        }

        /// <summary>
        /// Shows the tap, reveal and OR prompts again and clears featureStarted, so a tap or PLAY
        /// press can start the main routine again. It is the reverse of the hiding in
        /// StartMainRoutine.
        /// </summary>
        protected void EnableTouch()
        {
            if (m_TapToContinueBtn != null)
            {
                m_TapToContinueBtn.gameObject.SetActive(true);
            }

            if (m_RevealBtn != null)
            {
                m_RevealBtn.gameObject.SetActive(true);
            }

            if (m_ORBtn != null)
            {
                m_ORBtn.gameObject.SetActive(true);
            }

            featureStarted = false;
        }

        private void PlayIdleLights(bool value)
        {
        }

        protected override void Start()
        {
            base.Start();

            // Setup uses this controller, so Setup depends on Start having run first.
            cabinetLightController = Singleton<AbstractGameLayout>.InstanceAs<GameLayout>().cabinetLightController;

            bonusParentScene.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets waitingPick so that a skip in an earlier run does not end this run's wait at
        /// once.
        /// </summary>
        public override void Setup()
        {
            waitingPick = false;
            cabinetLightController.Play(bonusLightsName);
            bonusParentScene.gameObject.SetActive(true);

            StartCoroutine(MainRoutineInternal());
        }

        /// <summary>
        /// Reached from the autoplay or no-button path, from TapToContinue, and from the tap or
        /// PLAY handler. It hides the prompts before MainRoutine begins.
        /// </summary>
        protected void StartMainRoutine()
        {
            featureStarted = true;
            if (m_TapToContinueBtn != null)
            {
                m_TapToContinueBtn.gameObject.SetActive(false);
            }

            if (m_RevealBtn != null)
            {
                m_RevealBtn.gameObject.SetActive(false);
            }

            if (m_ORBtn != null)
            {
                m_ORBtn.gameObject.SetActive(false);
            }

            bonusMainCoroutine = StartCoroutine(MainRoutine());
        }

        public void TapToContinue()
        {
            StartMainRoutine();
        }

        public void TapToSkip()
        {
            Skip();
        }

        private void PlayBaseGameBG()
        {
            if (pauseVideo)
            {
                characterVideo.Play();
            }
        }

        private void PauseBaseGameBG()
        {
            if (pauseVideo)
            {
                characterVideo.Stop();
            }
        }

        protected virtual IEnumerator MainRoutineInternal()
        {
            yield return BeginRoutine();
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FLOW, "Start Main sequence Bonus");
            // With no tap button, or with autoplay active, no prompt is awaited and the main
            // sequence starts straight after the transition in.
            if (m_TapToContinueBtn == null || ((Singleton<AutoplayTerminal>.Instance != null) && Singleton<AutoplayTerminal>.Instance.Active))
            {
                StartMainRoutine();
            }

            // When the tap prompt is still pending, no main coroutine handle has been stored yet,
            // so the wait condition is false.
            yield return waitWhileBonusRunning;
        }

        /// <summary>
        /// Order: TransitionInStart event, subclass transition animation, CONTINUE context entry,
        /// then the configured delay, then the TransitionInEnd and BonusStarted events.
        /// </summary>
        private IEnumerator BeginRoutine()
        {
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FLOW, "Start In Transition");
            InvokeOnTransitionInStartEvent();
            yield return TransitionInRoutineInternal();
            // From here on, hardware button events go to OnHardwareControlEvent. Only
            // OnTapToContinueBtnClick exits this context.
            GameTerminal.Instance.hardwareControl.contextEnter(com.telbeno.cabinet.context.ControlContext.CONTINUE, OnHardwareControlEvent);
            yield return WaitForSecondsCustom.Get(transitionInEndWaitTime);
            InvokeOnTransitionInEndEvent();
            InvokeOnBonusStartedEvent();
        }

        /// <summary>
        /// The bonus scene is hidden only after BonusEnded has been raised with true, so its
        /// listeners still see the scene active.
        /// </summary>
        protected virtual IEnumerator EndRoutine()
        {
            yield return WaitForSecondsCustom.Get(transitionOutWaitTime);
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FLOW, "Start OUT Transition");
            InvokeOnTransitionOutStartEvent();
            yield return TransitionOutRoutineInternal();
            InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent(true);
            bonusParentScene.gameObject.SetActive(false);
        }

        /// <summary>
        /// Also toggles the canvas's worldCamera, so the canvas and its camera switch together with
        /// the listed cameras.
        /// </summary>
        protected void SetBonusRendering(bool enabled)
        {
            foreach (var camera in bonusCameras)
            {
                camera.enabled = enabled;
            }

            bonusUICanvas.enabled = enabled;
            bonusUICanvas.worldCamera.enabled = enabled;
        }

        /// <summary>
        /// Stops whatever track is playing before starting the feature timeline. The returned pool
        /// object is kept so StopSoundTrack can stop this exact source.
        /// </summary>
        public override void PlaySoundTrack()
        {
            Singleton<SoundManager>.Instance.StopTrack();
            soundBGMSfx = Singleton<SoundManager>.Instance.PlayTimeline(soundtrack, EAudioType.FEATURE);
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

        protected abstract IEnumerator MainRoutine();

        protected abstract IEnumerator TransitionInRoutineInternal();

        protected abstract IEnumerator TransitionOutRoutineInternal();

        /// <summary>
        /// Wired to the skip and reveal buttons. It hides every prompt, stops the main coroutine if
        /// one is running, and sets both wait conditions so MainRoutineInternal can finish.
        /// </summary>
        protected virtual void Skip()
        {
            if (m_TapToContinueBtn != null)
            {
                m_TapToContinueBtn.gameObject.SetActive(false);
            }
            if (m_RevealBtn != null)
            {
                m_RevealBtn.gameObject.SetActive(false);
            }
            if (m_ORBtn != null)
            {
                m_ORBtn.gameObject.SetActive(false);
            }
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FLOW, "Bonus Skipped");
            if (bonusMainCoroutine != null)
            {
                StopCoroutine(bonusMainCoroutine);
            }

            bonusMainCoroutine = null;
            waitingPick = true;
        }

        /// <summary>
        /// Only a PLAY button release counts. Presses are ignored when there is no tap button or
        /// once the feature has started.
        /// </summary>
        private void OnHardwareControlEvent(com.telbeno.cabinet.context.ControlEvent controlEvent)
        {
            if (m_TapToContinueBtn == null || featureStarted) return; // skips if there is no continue button

            if (controlEvent.type == com.telbeno.cabinet.context.ControlEventType.BUTTON_UP &&
                controlEvent.action == com.telbeno.common.model.ButtonAction.PLAY)
            {
                OnTapToContinueBtnClick();
            }
        }

        #region TapToContinue Instructions
        /// <summary>
        /// Starts the main routine, then leaves the CONTINUE context so later PLAY presses are no
        /// longer routed here.
        /// </summary>
        private void OnTapToContinueBtnClick()
        {
            StartMainRoutine();
            GameTerminal.Instance.hardwareControl.contextExit(com.telbeno.cabinet.context.ControlContext.CONTINUE);
        }
        #endregion
    }
}
