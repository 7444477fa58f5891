/*
 * Drives a feature title popup: a Spine intro plays once, then a loop, and only then are the
 * continue and reveal-bonus buttons shown. The player continues with the button, with a hardware
 * SELECT or PLAY press, or automatically when autoplay is active. Continuing runs the callback
 * given to ShowFeatureIntroAnim, while the reveal button runs the skip callback. The hardware
 * control context is entered when the intro coroutine starts and is exited by both click handlers.
 */
using System;
using System.Collections;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Games.RTR2._Scripts
{
    public class RTR_FeatureTitleController : MonoBehaviour
    {
        [SerializeField] private SkeletonAnimation sklAnim;
        [SerializeField] private Button tapToContinueBtn;
        [SerializeField] private Button revealBonusBtn;
        [SerializeField] private GameObject orObject;

        /// <summary>
        /// Set by the latest ShowFeatureIntroAnim call; each call replaces both, and either may be
        /// null.
        /// </summary>
        private Action btnAction;
        private Action revealBonusAction;

        private void Start()
        {
            tapToContinueBtn.onClick.AddListener(OnBtnClick);
            revealBonusBtn.onClick.AddListener(OnRevealBonusClick);
        }

        public void ShowFeatureIntroAnim(string introAnimationName, string loopAnimationName, Action callback = null,
            Action skipCallBack = null)
        {
            btnAction = callback;
            revealBonusAction = skipCallBack;
            // StartCoroutine runs ShowIntroAnimation up to its first yield at once, so the
            // hardware context is entered before the autoplay branch below can exit it.
            StartCoroutine(ShowIntroAnimation(introAnimationName, loopAnimationName));

            if (Singleton<AutoplayTerminal>.Instance != null && Singleton<AutoplayTerminal>.Instance.Active)
            {
                OnBtnClick();
            }
        }

        private IEnumerator ShowIntroAnimation(string introAnimationName, string loopAnimationName)
        {
            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.BONUS_SELECT_PLAY_BUTTONS, OnHardwareControlEvent);
            sklAnim.gameObject.SetActive(true);
            sklAnim.AnimationState.SetAnimation(0, introAnimationName, false);
            // Waits for the intro entry on track 0 to finish before switching to the looping
            // animation.
            yield return new WaitForSpineAnimationComplete(sklAnim.state.GetCurrent(0));

            sklAnim.AnimationState.SetAnimation(0, loopAnimationName, true);

            tapToContinueBtn.gameObject.SetActive(true);
            orObject.SetActive(true);
            revealBonusBtn.gameObject.SetActive(true);
        }

        private void HidePopup()
        {
            orObject.SetActive(false);
            sklAnim.gameObject.SetActive(false);
            tapToContinueBtn.gameObject.SetActive(false);
            revealBonusBtn.gameObject.SetActive(false);
        }

        /// <summary>
        /// Plays the idle animation, waits outroDuration seconds, then plays the outro once and
        /// waits for it to complete.
        /// </summary>
        private IEnumerator ShowOutroAnimation(string idleAnimationName, string outroAnimationName,
            float outroDuration)
        {
            sklAnim.gameObject.SetActive(true);
            sklAnim.AnimationState.SetAnimation(0, idleAnimationName, false);
            yield return new WaitForSeconds(outroDuration);
            sklAnim.AnimationState.SetAnimation(0, outroAnimationName, false);
            yield return new WaitForSpineAnimationComplete(sklAnim.state.GetCurrent(0));
            sklAnim.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only a press, not a release, of SELECT or PLAY counts as continuing.
        /// </summary>
        private void OnHardwareControlEvent(ControlEvent controlEvent)
        {
            if (controlEvent.type == ControlEventType.BUTTON_DOWN &&
                (controlEvent.action == ButtonAction.SELECT ||
                 controlEvent.action == ButtonAction.PLAY))
            {
                OnBtnClick();
            }
        }

        /// <summary>
        /// Runs the continue callback before hiding the popup, whereas OnRevealBonusClick hides the
        /// popup first and then calls its callback.
        /// </summary>
        private void OnBtnClick()
        {
            tapToContinueBtn.gameObject.SetActive(true);
            btnAction?.Invoke();

            HidePopup();
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BONUS_SELECT_PLAY_BUTTONS);
        }

        private void OnRevealBonusClick()
        {
            HidePopup();
            revealBonusAction?.Invoke();
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BONUS_SELECT_PLAY_BUTTONS);
        }
    }
}
