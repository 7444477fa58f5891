/*
 * An intro popup whose welcome text shows a play count with a singular or plural word, or any
 * given text, and which raises OnShowStart before the base show sequence starts.
 */
using UnityEngine;
using UnityEngine.Playables;
using TMPro;
using UnityEngine.Events;

namespace Slot.ELNEVIA
{
    public class FG2Slot_PopupIntroStandard : FG2Slot_PopupIntroBase
    {

        [SerializeField]
        TextMeshProUGUI welcomeText;
        string introPopupText = "\r\n{0}";
        [SerializeField]
        string pickorPlay;

        [SerializeField]
        UnityEvent OnShowStart;

        public void SetWelcomeText(int playsNumber)
        {
            if (playsNumber == 1)
            {
                // With pickorPlay set to "PLAY", 1 gives "\r\n1 PLAY" and 3 gives "\r\n3 PLAYS";
                // the text always starts with a line break.
                introPopupText = "\r\n{0} "+ pickorPlay;
            }
            else
            {
                introPopupText = "\r\n{0} "+ pickorPlay+"S";
            }

            welcomeText.text = string.Format(introPopupText, playsNumber);
            
        }

        public void SetWelcomeText(string text)
        {
            welcomeText.text = text;
        }

        public override RoutineCancelToken Show()
        {
            // Listeners run before the popup's coroutine starts.
            OnShowStart?.Invoke();
            return base.Show();
        }
    }
}
