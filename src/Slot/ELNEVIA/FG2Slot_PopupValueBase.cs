/*
 * A value popup that plays its appear timeline, closes itself at once and plays its disappear
 * timeline without waiting for input. SetValue formats the amount as cash. Show returns a cancel
 * token that resets the flags and jumps the disappear timeline to its end state.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace Slot.ELNEVIA
{
    public abstract class FG2Slot_PopupValueBase : FG2Slot_PopupBase
    {
        [SerializeField]
        protected TextMeshProUGUI valueText;
        public override RoutineCancelToken Show()
        {
            var coroutine = StartCoroutine(Animate());
            return new RoutineCancelToken(this, coroutine, () =>
            {
                IsOpen = false;
                IsClosing = false;
                appearTimeline.Stop();
                // Evaluating at the duration shows the closed state without playing the timeline.
                disappearTimeline.time = disappearTimeline.duration;
                disappearTimeline.Evaluate();
            });
        }

        public virtual void SetValue(int value)
        {
            valueText.text = PulltabsUtility.FormatCash(value);
        }

        private IEnumerator Animate()
        {
            IsOpen = false;
            IsClosing = false;
            PopUpIntroSfx.Play();
            yield return appearTimeline.PlayDelayed();

            IsOpen = true;
            // IsOpen and IsClosing both become true here, so a coroutine waiting on WaitUntilClose
            // resumes right after the appear timeline.
            Close();
            PopUpOutroSfx.Play();

            yield return disappearTimeline.PlayDelayed();

            IsOpen = false;
            IsClosing = false;
        }
    }
}
