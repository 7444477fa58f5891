/*
 * Shows a modal popup with an optional header, closing either on a timer (Display) or on a tap
 * (DisplayTap). Both fill in text and position, choose a fade or scale animation, animate in, and
 * return a coroutine that finishes once Hide's outro completes and isActive goes false, so callers
 * can yield on it. The tap button fades in only when EnableTapButton runs, then pulses and also
 * listens to cabinet SELECT and PLAY releases through a hardware control context that Hide exits
 * again.
 */
using System;
using System.Collections;
using DG.Tweening;
using Ease = DG.Tweening.Ease;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using QuavoVia.Easing;

namespace Games.RTR2._Scripts
{
    public class RTR_PopUpManager : MonoBehaviour
    {
        [SerializeField] private CanvasGroup popupGroup;
        [SerializeField] private Transform popupHolder;
        [SerializeField] private GameObject darkBackground;

        [SerializeField] private ImageButton tapButton;
        [SerializeField] private Image tapButtonRender;

        [Space, Header("HEADER ELEMENTS")]
        [SerializeField] private GameObject headerMessageObject;
        [SerializeField] private TMP_Text title = default;
        [SerializeField] private TMP_Text message = default;
        [Header("NO HEADER ELEMENTS")]
        [SerializeField] private GameObject noHeaderMessageObject = null;
        [SerializeField] private TMP_Text messageNoHeader = default;

        /// <summary>
        /// Set by Appear and cleared only at the end of Hide's animation; WaitForPopupEndRoutine
        /// polls it each frame.
        /// </summary>
        protected bool isActive = false;
        /// <summary>
        /// When true the popup scales from 0 to 1 with full alpha; when false it fades alpha with
        /// scale held at 1.
        /// </summary>
        protected bool enableScaleAnimation = false;

        protected Coroutine popUpWaitRoutine;
        protected Coroutine popAnimationAtButtonRoutine;

        /// <summary>
        /// Holder's Y from the scene, used whenever a call passes no position.
        /// </summary>
        private float defaultPositionY;

        /// <summary>
        /// When PopUp is over.
        /// </summary>
        protected event Action OnPopupEnded;

        /// <summary>
        /// Clicks, including simulated ones from cabinet buttons, go to Hide; the button starts
        /// disabled.
        /// </summary>
        private void Start()
        {
            if (tapButton)
            {
                tapButton.onClick.AddListener(Hide);
                tapButton.Disabled = true;
            }

            defaultPositionY = popupHolder.transform.localPosition.y;
        }

        /// <summary>
        /// Removes every listener on the button, not only Hide.
        /// </summary>
        private void OnDestroy()
        {
            if (tapButton)
            {
                tapButton.onClick.RemoveAllListeners();
            }
        }

        /// <summary>
        /// Dispatches a Popup for the minimun selected duration and closes it when the time ends.
        /// </summary>
        /// <param name="_message">Popup message.</param>
        /// <param name="duration">Show Duration.</param>
        /// <param name="onPopupEnded">Optional event for when the popup is over.</param>
        /// <param name="showDarkBackground">Optional if the dark rectangle should appear. Default is true.</param>
        /// <param name="scaleOutHide">Optional animation for out popup. Default is false.</param>
        /// <param name="defaultPositionY">Optional default position on Y axis.</param>
        public virtual Coroutine Display(string _title, string _message, float duration, Action onPopupEnded = null, bool showDarkBackground = true, bool scaleOutHide = false, float? defaultPositionY = null)
        {
            SetPopupData(_title, _message, showDarkBackground, defaultPositionY);

            SetSettings(onPopupEnded, scaleOutHide);

            // Only raises short values: 0 or a negative duration becomes 0.1 seconds, larger
            // values pass unchanged.
            duration = Mathf.Clamp(duration, 0.1f, duration);
            Appear();

            // Schedules Hide through InvokeAlternatives with the clamped duration; the tap button
            // is not enabled here, so only the timer closes this popup.
            InvokeAlternatives.Invoke(this, duration, Hide);

            // The returned coroutine ends after the outro, not when the duration elapses.
            popUpWaitRoutine = StartCoroutine(WaitForPopupEndRoutine());

            return popUpWaitRoutine;
        }

        /// <summary>
        /// Dispatches a Popup that can only be closed when the tap button is clicked.
        /// </summary>
        /// <param name="_message">Popup message.</param>
        /// <param name="onPopupEnded">Optional event for when the popup is over.</param>
        /// <param name="showDarkBackground">Optional if the dark rectangle should appear. Default is true.</param>
        /// <param name="scaleOutHide">Optional animation for out popup. Default is false.</param>
        /// <param name="defaultPositionY">Optional default position on Y axis.</param>
        /// <param name="enableTapToButtonNow">Enable TapButton immediately</param>
        public virtual Coroutine DisplayTap(string _title, string _message, Action onPopupEnded = null, bool showDarkBackground = true, bool scaleOutHide = false, float? defaultPositionY = null, bool enableTapToButtonNow = true)
        {
            SetPopupData(_title, _message, showDarkBackground, defaultPositionY);
            SetSettings(onPopupEnded, scaleOutHide);

            // With enableTapToButtonNow false the button stays hidden and disabled until
            // EnableTapButton is called, so the popup cannot be closed by tap until then.
            Appear(enableTapToButtonNow);
            
            popUpWaitRoutine = StartCoroutine(WaitForPopupEndRoutine());

            return popUpWaitRoutine;
        }

        public void EnableTapButton()
        {
            StartCoroutine(EnableTapButtonCoroutine());
        }

        private IEnumerator EnableTapButtonCoroutine()
        {

            // Fades the button image from alpha 0 to 1 over 0.3 seconds before it becomes
            // clickable.
            yield return tapButtonRender.CrossFadeAlpha(this, AnimRoutineConfigFloat.Get(0, 1, 0.3f), Interpolator.Get(EaseStyle.Linear));
            tapButton.Disabled = false;

            // Entering the context routes cabinet button events to OnHardwareControlEvent; Hide
            // exits it only when the button is enabled.
            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.BONUS_SELECT_PLAY_BUTTONS, OnHardwareControlEvent);
            
            // The pulse loop never ends by itself; WaitForPopupEndRoutine stops it and resets the
            // scale.
            popAnimationAtButtonRoutine = StartCoroutine(PopAnimationAtButton());

            yield break;
        }

        private IEnumerator PopAnimationAtButton()
        {
            while (true)
            {
                // One pulse grows to 1.2 in 0.45 s with InBack easing and shrinks back in 0.45 s
                // with OutBack.
                yield return tapButtonRender.transform.DOScale(1.2f, 0.45f).SetEase(Ease.InBack).WaitForCompletion();
                yield return tapButtonRender.transform.DOScale(1f, 0.45f).SetEase(Ease.OutBack).WaitForCompletion();
            }
        }

        #region Private / Protected Methods

        protected void SetPopupData(string _title, string _message, bool showDarkBackground, float? defaultPositionY)
        {
            // A non-empty title selects the header layout with title and message; an empty title
            // switches to the layout that shows only the message.
            if (!_title.Equals(string.Empty))
            {
                headerMessageObject.SetActive(true);
                noHeaderMessageObject.SetActive(false);

                title.text = _title;
                message.text = _message;
            }
            else
            {
                headerMessageObject.SetActive(false);
                noHeaderMessageObject.SetActive(true);

                messageNoHeader.text = _message;
            }

            // The parameter shadows the field, so this.defaultPositionY is the value cached in
            // Start.
            if (!defaultPositionY.HasValue)
            {
                popupHolder.transform.localPosition = new Vector3(0, this.defaultPositionY, 0);
            }
            else
            {
                popupHolder.transform.localPosition = new Vector3(0, defaultPositionY.Value, 0);
            }

            darkBackground.SetActive(showDarkBackground);

            // Each new popup starts with the button disabled and transparent, so it appears only
            // through EnableTapButton.
            tapButton.Disabled = true;
            tapButtonRender.color = new Color(1, 1, 1, 0);
        }


        protected void SetSettings(Action onPopupEnded, bool scalepOutHide)
        {
            tapButton.Disabled = true;
            OnPopupEnded = onPopupEnded;
            enableScaleAnimation = scalepOutHide;
            
            // Scale mode shows the group at full alpha from the start because ShowAnimation then
            // drives scale; fade mode starts at 0 so the fade-in is visible.
            popupGroup.alpha = scalepOutHide ? 1 : 0;
            popupHolder.transform.localScale = Vector3.one;
        }

        protected virtual void Appear(bool enableTapToButtonNow = false)
        {
            // Marks active and captures input before the animation starts, so clicks behind the
            // popup are blocked during the intro.
            isActive = true;

            popupGroup.interactable = true;
            popupGroup.blocksRaycasts = true;

            // Animates 0 to 1 linearly, over 0.35 s for scale or 0.3 s for fade, and calls
            // EnableTapButton at the end only when asked.
            StartCoroutine(CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0, 1, enableScaleAnimation ? 0.35f : 0.3f),
                Interpolator.Get(EaseStyle.Linear),
                ShowAnimation, enableTapToButtonNow ? EnableTapButton : (Action)null));
        }

        protected virtual void Hide()
        {
            // The context was entered only when the button was enabled, so it is left only in that
            // case, before the button is disabled.
            if (tapButton.Disabled == false)
            {
                GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BONUS_SELECT_PLAY_BUTTONS);
            }
            tapButton.Disabled = true;
            
            // Animates 1 to 0 with sine ease-in; only at its end does the popup turn inactive,
            // transparent and non-blocking, which releases WaitForPopupEndRoutine.
            StartCoroutine(CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(1, 0, enableScaleAnimation ? 0.35f : 0.3f), Interpolator.Get(EaseStyle.SineEaseIn),
                ShowAnimation, (() =>
                {
                    isActive = false;
                    popupGroup.alpha = 0;

                    popupGroup.interactable = false;
                    popupGroup.blocksRaycasts = false;
                })));
        }

        /// <summary>
        /// Receives each step of the in or out animation and applies it to scale or alpha according
        /// to enableScaleAnimation.
        /// </summary>
        protected void ShowAnimation(UpdateResult<float> result)
        {
            if (enableScaleAnimation)
            {
                popupHolder.transform.localScale = result.value * Vector3.one;
            }
            else
            {
                popupGroup.alpha = result.value;
            }
        }

        protected IEnumerator WaitForPopupEndRoutine()
        {
            // Polls once per frame until Hide's completion clears isActive.
            while (isActive)
                yield return null;

            // The callback runs before the pulse is stopped; Hide has already left the hardware
            // context if the button was enabled.
            OnPopupEnded?.Invoke();

            if (popAnimationAtButtonRoutine != null)
            {
                StopCoroutine(popAnimationAtButtonRoutine);
                popAnimationAtButtonRoutine = null;
                tapButtonRender.transform.localScale = Vector3.one;
            }
        }

        /**
         * The touch screen only needs to be pressed.
         * On the cabinet buttons, a release of SELECT or PLAY activates the tap button.
         */
        private void OnHardwareControlEvent(ControlEvent controlEvent)
        {
            switch (controlEvent.type)
            {
                case ControlEventType.BUTTON_UP:
                    // A release of SELECT or PLAY counts as a tap.
                    if (controlEvent.action == ButtonAction.SELECT || controlEvent.action == ButtonAction.PLAY)
                    {
                        tapButton.DoSimulateClick();
                    }
                    break;
                case ControlEventType.KEY_ON:
                    // KEY_ON is handled only with hacks enabled and an active AutoplayTerminal,
                    // which receives the simulated click as its autoplay callback.
                    if (!GameTerminal.Instance.isHacksEnabled)
                    {
                        break;
                    }

                    if (Singleton<AutoplayTerminal>.Instance != null && Singleton<AutoplayTerminal>.Instance.Active)
                    {
                        Singleton<AutoplayTerminal>.Instance.ExecuteAutoplayCallback(tapButton.DoSimulateClick);
                    }

                    break;
            }
        }
        #endregion
    }
}
