/*
 * Info panel that adds a second plays label, a skip button and a total-win label that is hidden
 * when the win is zero. Pressing skip first disables the button, so later presses do nothing until
 * EnableSkip(true) is called. It then raises OnSkipButtonPressed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ELNEVIA
{
    public class ELNEVIA_InfoPanel : InfoPanelBase
    {
        [Header("Double Eagle")]
        [SerializeField] private TextMeshProUGUI playsTextInfoPanel;
        
        [SerializeField] private GenericButton skipButton;
        public GenericButton SkipButton => skipButton;
        public event System.Action OnSkipButtonPressed;

        private int promptOutTriggerID = Animator.StringToHash("Out");

        /// <summary>
        /// A missing skip button is allowed; both Awake and EnableSkip check for null.
        /// </summary>
        private void Awake()
        {
            if(skipButton!=null)
            {
                skipButton.onClickEvent += SkipButton_onClickEvent;
            }
        }

        private void SkipButton_onClickEvent(GenericButton button)
        {
            EnableSkip(false);
            OnSkipButtonPressed?.Invoke();
        }

        public void EnableSkip(bool enable)
        {
            if(skipButton!=null)
            {
                skipButton.Disabled = !enable;
            }
        }

        public override void SetPlay(int currentPlay)
        {
            UpdatePlays();
            base.SetPlay(currentPlay);
        }

        public override void SetTotalPlays(int totalPlays)
        {
            UpdatePlays();
            base.SetTotalPlays(totalPlays);
        }

        /// <summary>
        /// Formats playsDraftText with currentPlay and totalPlays and writes it to the extra label,
        /// if one is set. It then raises the plays-changed event with the same string.
        /// </summary>
        protected override void UpdatePlays()
        {
            base.UpdatePlays();
            string plays = string.Format(playsDraftText, currentPlay, totalPlays);
            playsTextInfoPanel?.SetText(plays);
            InvokeOnPlaysValueChanged(plays);
        }
        
        /// <summary>
        /// A win of zero or less hides the label before the base value is set.
        /// </summary>
        public override void SetTotalWin(int totalWin)
        {
            totalWinText.gameObject.SetActive(totalWin>0);
            base.SetTotalWin(totalWin);
        }
    }
}
