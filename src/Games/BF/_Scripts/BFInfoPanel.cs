/*
 * Info panel that adds an optional skip button and a second plays label to the base panel. Each
 * plays update is formatted from playsDraftText, written to that label when present, and raised as
 * an event.
 */
using System;
using ScriptsSharedByGames.Utils;
using TMPro;
using UnityEngine;

namespace Games.BF._Scripts
{
	public class BFInfoPanel : InfoPanelBase
	{
		[Header("Double Eagle")]
		[SerializeField]
		private TextMeshProUGUI playsTextInfoPanel;

		[SerializeField]
		private GenericButton skipButton;
		public GenericButton SkipButton => skipButton;

		public event Action OnSkipButtonPressed;
		void Awake()
		{
			if (skipButton != null) {
				skipButton.onClickEvent += SkipButton_onClickEvent;
			}
		}

		/// <summary>
		/// Disables the button before raising the event, so a press raises OnSkipButtonPressed only
		/// once until EnableSkip(true) is called.
		/// </summary>
		void SkipButton_onClickEvent(GenericButton button)
		{
			EnableSkip(false);
			OnSkipButtonPressed?.Invoke();
		}

		public void EnableSkip(bool enable)
		{
			if (skipButton != null) {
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

		protected override void UpdatePlays()
		{
			base.UpdatePlays();
			// playsDraftText takes currentPlay as {0} and totalPlays as {1}.
			string text = string.Format(playsDraftText, currentPlay, totalPlays);
			if (playsTextInfoPanel != null) {
				playsTextInfoPanel.SetText(text);
			}
			InvokeOnPlaysValueChanged(text);
		}

		public override void SetTotalWin(int totalWin)
		{
			// The total-win text is shown only for a positive win; zero or a negative value hides
			// it.
			totalWinText.gameObject.SetActive(totalWin > 0);
			base.SetTotalWin(totalWin);
		}
	}
}
