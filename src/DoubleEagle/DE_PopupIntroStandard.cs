/*
 * An intro popup that fills its welcome text with the number of plays and fires a configurable
 * event just before showing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using TMPro;

namespace DoubleEagle
{
    public class DE_PopupIntroStandard : DE_PopupIntroBase
    {
        private string introPopupText = "\r\n{0}";


         [SerializeField]
        private TextMeshProUGUI welcomeText;

        [SerializeField]
        private string pickorPlay;
    
    
        [SerializeField]
        private UnityEvent OnShowStart;

        public void SetWelcomeText(int playsNumber)
        {


            if (playsNumber == 1) 
            {
                introPopupText = "\r\n{0} " + pickorPlay;
            }
            else
            {
                introPopupText = "\r\n{0} " + pickorPlay;
            }

            // For example, 5 plays gives a line break, then "5 " followed by the pickorPlay text.
            welcomeText.text = String.Format(introPopupText, playsNumber);
        }

        public override RoutineCancelToken Show()
        {
            // The event runs before the base coroutine starts.
            OnShowStart?.Invoke();
            return base.Show();
        }
    }
}
