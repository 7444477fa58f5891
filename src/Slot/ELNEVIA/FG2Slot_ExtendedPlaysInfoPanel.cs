/*
 * Shows the extended-plays "current of total" text, a total win that is hidden at zero, and a skip
 * button. A skip click disables the button before raising OnSkipButtonPressed, so one press fires
 * the event only once until EnableSkip(true) is called again.
 */
namespace Slot.ELNEVIA
{
    using System;
    using UnityEngine;
    using TMPro;

    public class FG2Slot_ExtendedPlaysInfoPanel : InfoPanelBase
    {
        [Header("Double Eagle")]
        [SerializeField] private TextMeshProUGUI playsTextInfoPanel;
        [SerializeField] private GenericButton skipButton;
        [SerializeField] private ParticleSystem playFieldGlow;

        public event Action OnSkipButtonPressed;
        public GenericButton SkipButton
        {
            get => skipButton;
        }

        /// <summary>
        /// skipButton is optional; without it no skip event can be raised.
        /// </summary>
        private void Awake()
        {
            if (skipButton != null)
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
            if (skipButton != null)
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
            // The comparison runs before base stores the new total, so the glow plays only on an
            // increase: 5 to 8 plays glows, 8 to 8 does not.
            if (this.totalPlays < totalPlays)
            {
                PlayTotalPlaysGlow();
            }

            UpdatePlays();
            base.SetTotalPlays(totalPlays);
        }

        protected override void UpdatePlays()
        {
            base.UpdatePlays();
            string playsString = string.Format(playsDraftText, this.currentPlay, this.totalPlays);
            playsTextInfoPanel?.SetText(playsString);
            InvokeOnPlaysValueChanged(playsString);
        }

        public override void SetTotalWin(int totalWin)
        {
            // Hidden for zero or negative totals.
            totalWinText.gameObject.SetActive(totalWin > 0);
            base.SetTotalWin(totalWin);
        }

        private void PlayTotalPlaysGlow()
        {
            if (playFieldGlow != null)
            {
                // Stopping first restarts the glow from its beginning, even if it is still
                // playing.
                playFieldGlow.Stop();
                playFieldGlow.Play();
            }
        }
    }
}
