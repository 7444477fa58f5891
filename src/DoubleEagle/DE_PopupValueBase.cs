/*
 * A value popup that plays its appear timeline, then closes itself with no player input and plays
 * its disappear timeline. Show returns a cancel token that clears the flags and snaps the
 * disappear timeline to its end.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace DoubleEagle
{
    public abstract class DE_PopupValueBase : DE_PopupBase
    {
        [SerializeField]
        protected TextMeshProUGUI valueText;

        private IEnumerator Cr_Show()
        {
            isOpen = false;
            isClosing = false;

            PopUpIntroSfx.Play();

            yield return appearTimeline.PlayDelayed();

            isOpen = true;

            // Close is called right after opening, so WaitUntilClose lets its waiters go without
            // any player action.
            Close();

            PopUpOutroSfx.Play();

            yield return disappearTimeline.PlayDelayed();
               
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
                appearTimeline.Stop();
                disappearTimeline.time = disappearTimeline.duration;
                disappearTimeline.Evaluate();
            });
        }

        public virtual void SetValue(int value)
        {
            // The text comes from PulltabsUtility.FormatCash with its second argument false.
            valueText.text = PulltabsUtility.FormatCash(value, false);
        }
    }
}
