/*
 * Runs a bonus round as a fixed sequence of coroutines. Setup clears the skip flag and starts
 * MainRoutineInternal. That routine plays the in-transition and raises its events, then runs the
 * subclass's MainRoutine as bonusMainCoroutine. It waits until that handle is cleared or the bonus
 * is skipped, then plays the out-transition and reports the bonus as ended. Awake ties the
 * soundtrack to the transition events, hides the bonus cameras and canvas, and builds the reusable
 * wait condition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using _Core._Scripts.Utility;
using Random = UnityEngine.Random;

namespace Slot.ELNEVIA {
    public abstract class FG2Slot_BonusBase : BonusBase {
        /// <summary>
        /// Handle of the running MainRoutine. Unity does not null a Coroutine handle when the
        /// routine finishes, so the wait in MainRoutineInternal lasts until this field is set to
        /// null, as Skip does, or until isSkipped becomes true.
        /// </summary>
        protected Coroutine bonusMainCoroutine;

        protected FG2Slot_GameController gameController => Singleton<AbstractGameController>.InstanceAs<FG2Slot_GameController>();
        protected FG2Slot_GridData gridData => gameController.currentData as FG2Slot_GridData;

        [Header("Camera/Canvas")]
        [SerializeField] private List<Camera> bonusCameras;
        [SerializeField] private Canvas bonusUICanvas;

        [Header("Popups")]
        [SerializeField] protected FG2Slot_PopupBase welcomePopup;
        [SerializeField] protected FG2Slot_PopupBase endPopup;
        /// <summary>
        /// Reset by Setup on every run. Without the reset, a bonus skipped once would end its next
        /// run straight away.
        /// </summary>
        protected bool isSkipped = false;

        public event Action<FG2Slot_BonusBase> OnBonusTransitionInPointReachEvent;
        public event Action<FG2Slot_BonusBase> OnBonusTransitionOutPointReachEvent;

        [field: SerializeField] public GenericButton skipButton { get; private set; }
        private WaitWhile waitWhileBonusRunning;
        private QuavoVia.Pool.AudioPoolObject soundBGMSfx;


        /// <summary>
        /// Subscribes the music to the inherited transition events, so it starts after the
        /// in-transition and stops when the out-transition begins. Subclasses overriding Awake must
        /// call this base.
        /// </summary>
        protected virtual void Awake()
        {
            OnTransitionInEndEvent += PlaySoundTrack;
            OnTransitionOutStartEvent += StopSoundTrack;

            if (skipButton != null) {
                skipButton.onClick.AddListener(Skip);
            }
            // Rendering starts off; subclasses turn it on with SetBonusRendering during their
            // transition.
            SetBonusRendering(false);

            // Built once and reused on every run. The lambda reads both fields on each frame, so
            // it sees later changes.
            waitWhileBonusRunning = new WaitWhile(() => bonusMainCoroutine != null && !isSkipped);
        }

        public override void Setup() {
            isSkipped = false;
            StartCoroutine(MainRoutineInternal());
        }

        private IEnumerator MainRoutineInternal() {
            // Order matters: transition in, then main, then end. EndRoutine only runs once the
            // wait below is released.
            yield return BeginRoutine();
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start Main sequence Bonus");
            bonusMainCoroutine = StartCoroutine(MainRoutine());
            yield return waitWhileBonusRunning;
            yield return EndRoutine();
        }

        private IEnumerator BeginRoutine() {
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start In Transition");
            InvokeOnTransitionInStartEvent();
            yield return TransitionInRoutineInternal();
            InvokeOnTransitionInEndEvent();
            InvokeOnBonusStartedEvent();
        }

        protected abstract IEnumerator MainRoutine();

        protected virtual IEnumerator EndRoutine() {
            // A fixed 3 second pause before the out-transition, even after a skip.
            yield return WaitForSecondsCustom.Get(3f);
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start OUT Transition");
            InvokeOnTransitionOutStartEvent();
            yield return TransitionOutRoutineInternal();
            InvokeOnTransitionOutEndEvent();
            // Passes true to the inherited ended event on both normal and skipped runs.
            InvokeOnBonusEndedEvent(true);
        }

        protected abstract IEnumerator TransitionInRoutineInternal();

        protected abstract IEnumerator TransitionOutRoutineInternal();

        /// <summary>
        /// Toggles every bonus camera, the UI canvas and the canvas's world camera together.
        /// bonusCameras, bonusUICanvas and its worldCamera must all be assigned, because Awake
        /// calls this on every instance.
        /// </summary>
        protected void SetBonusRendering(bool enabled) {
            foreach (var cam in bonusCameras) {
                cam.enabled = enabled;
            }
            bonusUICanvas.enabled = enabled;
            bonusUICanvas.worldCamera.enabled = enabled;
        }

        public override void PlaySoundTrack() {
            // Keeps the pooled audio object so that StopSoundTrack can stop this exact source.
            soundBGMSfx = Singleton<SoundManager>.Instance.PlayTimeline(soundtrack, EAudioType.MUSIC);
        }

        public void StopSoundTrack() {
            Singleton<SoundManager>.Instance.StopSource(soundBGMSfx);
        }

        /// <summary>
        /// Subclasses call this at the point in their transition where listeners should react. The
        /// event passes this bonus as its argument.
        /// </summary>
        protected void InvokeOnBonusTransitionInPointReach() {
            OnBonusTransitionInPointReachEvent?.Invoke(this);
        }
        protected void InvokeOnBonusTransitionOutPointReach() {
            OnBonusTransitionOutPointReachEvent?.Invoke(this);
        }

        /// <summary>
        /// Stops the main routine and sets the flag that releases the wait in MainRoutineInternal,
        /// so EndRoutine still plays the out-transition.
        /// </summary>
        protected virtual void Skip() {
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Bonus Skipped");
            if (bonusMainCoroutine != null) {
                StopCoroutine(bonusMainCoroutine);
            }
            bonusMainCoroutine = null;
            isSkipped = true;
        }
    }
}
