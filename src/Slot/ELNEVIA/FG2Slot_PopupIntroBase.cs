/*
 * An intro popup that plays its appear timeline, waits for a close, then plays its disappear
 * timeline, with intro, loop and outro sounds around those steps. A close can come from the
 * optional close button or a PLAY or SELECT button release while the hardware context is entered.
 * With hacks enabled, a state update during active autoplay also closes it. Show starts the
 * sequence and returns a cancel token. The token's callback clears the flags, stops the loop sound
 * and jumps the disappear timeline to its end state.
 */
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using System.Collections;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public abstract class FG2Slot_PopupIntroBase : FG2Slot_PopupBase
    {
        [SerializeField]
        private GenericButton closeButton;

        private System.Action stopPopupLoop;

        protected override void Awake()
        {
            base.Awake();

            // The close button is optional.
            if (closeButton != null)
            {
                closeButton.onClick.AddListener(Close);
            }
        }

        public override RoutineCancelToken Show()
        {
            var coroutine = StartCoroutine(Animate());
            return new RoutineCancelToken(this, coroutine, () =>
            {
                // On cancel, the flags reset, the loop sound stops if it started, and the
                // disappear timeline is evaluated at its duration, so the popup shows its closed
                // state without playing.
                IsOpen = false;
                IsClosing = false;
                stopPopupLoop?.Invoke();
                stopPopupLoop = null;
                appearTimeline.Stop();
                disappearTimeline.time = disappearTimeline.duration;
                disappearTimeline.Evaluate();
            });
        }

        public override void Close()
        {
            base.Close();
            // Closing turns the button off and leaves the hardware context, so this handler gets
            // no further button events.
            EnableCloseButton(false);
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BONUS_SELECT_PLAY_BUTTONS);
        }


        public void EnableCloseButton(bool enable)
        {
            if (closeButton != null)
            {
                closeButton.Disabled = !enable;
                closeButton.gameObject.SetActive(enable);
            }

            // Entering the context routes hardware events to OnHardwareControlEvent; disabling
            // does not leave it, since Close does that.
            if (enable)
            {
                GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.BONUS_SELECT_PLAY_BUTTONS, OnHardwareControlEvent);
            }
        }

        private void OnHardwareControlEvent(ControlEvent controlEvent)
        {
            switch (controlEvent.type)
            {
                case ControlEventType.BUTTON_UP:
                    if (controlEvent.action == ButtonAction.PLAY || controlEvent.action == ButtonAction.SELECT)
                    {
                        Close();
                    }
                    break;
                case ControlEventType.STATE_UPDATE:
                    // A state update closes the popup only when hacks are enabled and autoplay
                    // is active.
                    if (false == GameTerminal.Instance.isHacksEnabled)
                    {
                        return;
                    }
                    if (AutoplayTerminal.Instance != null && AutoplayTerminal.Instance.Active == true)
                    {
                        Close();
                    }
                    break;
            }
        }

        private IEnumerator Animate()
        {
            // The button and hardware input stay off through the intro; they come on only when
            // EnableCloseButton(true) is called.
            EnableCloseButton(false);
            IsClosing = false;
            PopUpIntroSfx.Play();
            yield return appearTimeline.PlayDelayed();

            IsOpen = true;
            var popupLoop = SoundManager.Instance.PlayTimeline(PopUpLoopSfx);
            // Kept so the cancel token can stop the loop sound if the coroutine is stopped during
            // the wait.
            stopPopupLoop = () => SoundManager.Instance.StopSource(popupLoop);
            // Resumes once Close sets IsClosing.
            yield return WaitUntilClose;
            SoundManager.Instance.StopSource(popupLoop);
            stopPopupLoop = null;
            PopUpOutroSfx.Play();

            yield return disappearTimeline.PlayDelayed();

            IsOpen = false;
            // Both flags clear only after the disappear timeline ends.
            IsClosing = false;
        }
    }
}
