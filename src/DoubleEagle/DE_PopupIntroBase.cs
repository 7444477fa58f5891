/*
 * Runs an intro popup that stays open until the player closes it with the on-screen button or a
 * PLAY or SELECT hardware button. Show starts a coroutine that plays the intro sound and the
 * appear timeline, starts a looping sound, and waits for Close. It then plays the outro sound and
 * the disappear timeline. The returned cancel token clears the flags, stops the loop sound, leaves
 * the hardware context and jumps the disappear timeline to its end.
 */
using System.Collections;
using com.telbeno.cabinet.context;
using UnityEngine;
using UnityEngine.Playables;

namespace DoubleEagle
{
    public abstract class DE_PopupIntroBase : DE_PopupBase
    {
        [SerializeField]
        private GenericButton closeButton;

        // Stops the loop sound started by the running show, if any.
        private System.Action stopLoopSfx;

        protected override void Awake()
        {
            base.Awake();

            closeButton.onClick.AddListener(Close);
        }

        private IEnumerator Cr_Show()
        {
            // Cr_Show never enables the button, so it stays hidden until EnableCloseButton(true)
            // is called.
            EnableCloseButton(false);
            isClosing = false;

            //Appear sfx

            PopUpIntroSfx.Play();

            yield return appearTimeline.PlayDelayed();

            // isOpen becomes true only after the appear timeline has finished.
            isOpen = true;

            var loopSfx = Singleton<SoundManager>.Instance.PlayTimeline(PopUpLoopSfx);
            // Kept so the cancel path can stop the loop sound if the coroutine is cut off while it
            // waits for Close.
            stopLoopSfx = () => Singleton<SoundManager>.Instance.StopSource(loopSfx);

            yield return WaitUntilClose;

            //Sound loop stop

            Singleton<SoundManager>.Instance.StopSource(loopSfx);
            // Cleared after the normal stop, so a later cancel does not stop the same source
            // again.
            stopLoopSfx = null;

            //Disappear sfx

            PopUpOutroSfx.Play();

            yield return disappearTimeline.PlayDelayed();

            // Both flags return to false only after the disappear timeline ends, which is when
            // WaitWhileOpen lets its waiters go.
            isOpen = false;
            isClosing = false;     
        }

        public override RoutineCancelToken Show()
        {
            Coroutine routine = StartCoroutine(Cr_Show());

            return new RoutineCancelToken(this, routine, () =>
            {
                isOpen = false;
                isClosing = false;
                if (stopLoopSfx != null)
                {
                    stopLoopSfx();
                    stopLoopSfx = null;
                }
                EnableCloseButton(false);
                GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BONUS_FLASH_SELECT_PLAY_BUTTONS);
                appearTimeline.Stop();
                // Placing the disappear timeline at its end and evaluating it shows its final pose
                // at once.
                disappearTimeline.time = disappearTimeline.duration;
                disappearTimeline.Evaluate();
            });
        }

        public override void Close()
        {
            base.Close();

            EnableCloseButton(false);
            // Leaves the hardware context that EnableCloseButton(true) entered, so hardware
            // buttons stop reaching this popup.
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BONUS_FLASH_SELECT_PLAY_BUTTONS);
        }

        public void EnableCloseButton(bool enable)
        {
    

            closeButton.Disabled = !enable;
            closeButton.gameObject.SetActive(enable);

            // Only enabling enters the context; disabling relies on Close or the cancel path to
            // leave it.
            if (enable)
            {
                GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.BONUS_FLASH_SELECT_PLAY_BUTTONS, OnHardwareControlEvent);
            }
        }

        private void OnHardwareControlEvent(ControlEvent controlEvent)
        {
            switch (controlEvent.type)
            {
                case ControlEventType.BUTTON_UP:
                    if (controlEvent.action == com.telbeno.common.model.ButtonAction.PLAY || controlEvent.action == com.telbeno.common.model.ButtonAction.SELECT)
                    {
                        Close();
                    }
                    break;

                case ControlEventType.STATE_UPDATE:
                    // When the terminal reports isHacksEnabled and autoplay is active, the popup
                    // closes on any state update without waiting for input.
                    if (GameTerminal.Instance.isHacksEnabled)
                    {
                        if (AutoplayTerminal.Instance != null && AutoplayTerminal.Instance.Active)
                        {
                            Close();
                        }
                    }
                    break;
            }
        }
    }
}
