/*
 * Intro popup flow: Show starts a routine that plays the intro sound and the appear timeline,
 * marks the popup open, and loops a sound until Close raises isClosing. It then plays the
 * disappear timeline and clears both flags. The returned token can cancel the routine; its cleanup
 * resets the flags, stops the loop sound and jumps the disappear timeline to its end. Closing also
 * exits a hardware control context.
 */
using System.Collections;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using QuavoVia.Pool;
using ScriptsSharedByGames.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Games.BF._Scripts
{
    public abstract class BFPopupIntroBase : BFPopupBase
    {
        private const ControlContext IntroPopExitGameContext = ControlContext.BONUS_FLASH_SELECT_PLAY_BUTTONS;

        [SerializeField] 
        protected GenericButton closeButton;

        private System.Action stopPopupLoop;

        protected override void Awake()
        {
            base.Awake();
            // Clicks go through CloseImmediate, which stops both timelines before the normal
            // close.
            closeButton.onClick.AddListener(CloseImmediate);
        }

        public override RoutineCancelToken Show()
        {
            Coroutine coroutine = StartCoroutine(IntroPopupRoutine());
            return new RoutineCancelToken(this, coroutine, () =>
            {
                isOpen = false;
                isClosing = false;
                stopPopupLoop?.Invoke();
                stopPopupLoop = null;
                appearTimeline.Stop();
                // Setting time to duration and evaluating leaves the popup posed at the disappear
                // timeline's last frame.
                disappearTimeline.time = disappearTimeline.duration;
                disappearTimeline.Evaluate();
            });
        }

        public override void Close()
        {
            base.Close();
            EnableCloseButton(false);
            GameTerminal.Instance.hardwareControl.contextExit(IntroPopExitGameContext);
        }

        public void EnableCloseButton(bool enable)
        {
            closeButton.Disabled = !enable;
            closeButton.gameObject.SetActive(enable);
        }

        private IEnumerator IntroPopupRoutine()
        {
            isClosing = false;
    
            PopUpIntroSfx.Play();
            EnableCloseButton(true);
            yield return appearTimeline.PlayDelayed();
            isOpen = true;
            var popupLoop = Singleton<SoundManager>.Instance.PlayTimeline(PopUpLoopSfx, EAudioType.SFX);
            // Stored so the cancel cleanup can stop the loop sound if the routine is cut short.
            stopPopupLoop = () => Singleton<SoundManager>.Instance.StopSource(popupLoop);
            yield return WaitUntilClose;
            EnableCloseButton(false);
            
            Singleton<SoundManager>.Instance.StopSource(popupLoop);
            stopPopupLoop = null;

            yield return disappearTimeline.PlayDelayed();
            isOpen = false;
            isClosing = false;
        }
    }
}
