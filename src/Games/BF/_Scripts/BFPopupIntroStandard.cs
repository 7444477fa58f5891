/*
 * Standard intro popup with a plays-count welcome line, a UnityEvent raised when Show starts, and
 * an OnClose event raised after the base close steps.
 */
using System;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Games.BF._Scripts
{
    public class BFPopupIntroStandard : BFPopupIntroBase
    {
        private string introPopupText = "\r\n{0}";
        [SerializeField]
        private TextMeshProUGUI welcomeText;
        [SerializeField] private string pickorPlay;

        /// <summary>
        /// Null when closeButton is not an ImageButton.
        /// </summary>
        public ImageButton TapToStartButton => closeButton as ImageButton;
        [SerializeField]
        private UnityEvent OnShowStart;

        public event Action OnClose;

        /// <summary>
        /// 0 clears the line, 1 appends pickorPlay, and any other count, negatives included,
        /// appends pickorPlay plus S. For example, 3 with pickorPlay set to PLAY gives a line break
        /// then 3 PLAYS.
        /// </summary>
        public void SetWelcomeText(int playsNumber)
        {
            if (playsNumber == 0)
            {
                introPopupText = string.Empty;
            }
            else if (playsNumber == 1)
            {
                introPopupText = "\r\n{0} " + pickorPlay;
            }
            else
            {
                introPopupText = "\r\n{0} " + pickorPlay + "S";
            }
            welcomeText.text = string.Format(introPopupText, playsNumber);
        }

        public override RoutineCancelToken Show()
        {
            OnShowStart?.Invoke();
            return base.Show();
        }

        public override void Close()
        {
            base.Close();
            OnClose?.Invoke();
        }
    }
}
