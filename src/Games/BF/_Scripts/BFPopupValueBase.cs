using System.Collections;
using TMPro;
using UnityEngine;

namespace Games.BF._Scripts
{
    /// <summary>
    /// Generic popup class which + or - any value.
    /// </summary>
    public abstract class BFPopupValueBase : BFPopupBase
    {
        [SerializeField] protected TextMeshProUGUI valueText;

        public override RoutineCancelToken Show()
        {
            var popupRoutine = StartCoroutine(PopupCoroutine());
            // Cancelling jumps straight to the closed state: flags are cleared, the appear
            // timeline is stopped and the disappear timeline is evaluated at its final frame, as
            // if it had played out.
            return new RoutineCancelToken(this, popupRoutine, () =>
            {
                isOpen = false;
                isClosing = false;
                appearTimeline.Stop();
                //Simulate disapperar animation comlete and close it
                disappearTimeline.time = disappearTimeline.duration;
                disappearTimeline.Evaluate();
            });
        }

        /// <summary>
        /// Independent function to Set the score value
        /// </summary>
        /// <param name="value"></param>
        public virtual void SetValue(int value)
        {
            valueText.text = PulltabsUtility.FormatCash(value);
        }

        private IEnumerator PopupCoroutine()
        {
            isOpen = false;
            isClosing = false;
            PopUpIntroSfx.Play();
            yield return appearTimeline.PlayDelayed(0f);
            // The popup counts as open only between the end of the appear timeline and the Close
            // call.
            isOpen = true;
            Close();
            yield return disappearTimeline.PlayDelayed(0f);
            isOpen = isClosing = false;
        }
    }
}
