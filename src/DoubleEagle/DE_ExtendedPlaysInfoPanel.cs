/*
 * Extends the info panel with a skip button, a second plays text and a glow effect. Pressing skip
 * disables the button and raises OnSkipButtonPressed; EnableSkip toggles it from outside, and both
 * tolerate a missing button. Play and total-play updates rewrite the plays text from
 * playsDraftText and report it through InvokeOnPlaysValueChanged.
 */
using System;
using TMPro;
using UnityEngine;

namespace DoubleEagle
{
    public class DE_ExtendedPlaysInfoPanel : InfoPanelBase
    {
        [Header("Double Eagle")]
        [SerializeField]
        private TextMeshProUGUI playsTextInfoPanel;

        [SerializeField]
        private GenericButton skipButton;
        public GenericButton SkipButton => skipButton;

        [SerializeField]
        private ParticleSystem playFieldGlow;

        public event Action OnSkipButtonPressed;

        private void Awake()
        {
            if (skipButton != null)
                skipButton.onClickEvent += SkipButton_onClickEvent;
        }

        private void SkipButton_onClickEvent(GenericButton button)
        {
            EnableSkip(false);
            OnSkipButtonPressed?.Invoke();
        }

        public void EnableSkip(bool enable)
        {
            if (skipButton != null)
                skipButton.Disabled = !enable;
        }

        public override void SetPlay(int currentPlay)
        {
            UpdatePlays();
            base.SetPlay(currentPlay);
        }

        public override void SetTotalPlays(int totalPlays)
        {
            // The glow plays only when the new total exceeds the stored one, checked before base
            // stores it.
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

            var textValue = String.Format(playsDraftText, currentPlay, totalPlays);
            playsTextInfoPanel?.SetText(textValue);

            InvokeOnPlaysValueChanged(textValue);
        }

        public override void SetTotalWin(int totalWin)
        {
            // The total win text is hidden while the win is zero.
            totalWinText.gameObject.SetActive(totalWin > 0);
            base.SetTotalWin(totalWin);
        }

        private void PlayTotalPlaysGlow()
        {
            if (playFieldGlow != null)
            {
                // Stop before Play restarts the glow even while it is still running.
                playFieldGlow.Stop();
                playFieldGlow.Play();
            }
        }
    }
}
