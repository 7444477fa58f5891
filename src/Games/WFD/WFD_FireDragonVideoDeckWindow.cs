/*
 * Shows the fire dragon free-plays counter while this video deck window is open and closes the
 * volume popup when a bonus ends. Handlers are attached to the game controller's fire dragon
 * controller when the window starts opening and detached when it starts closing, so the label only
 * updates between those two points. Each open has to be paired with a close, or a second open adds
 * the handlers twice.
 */
using Games.WFD2._Scripts;
using UnityEngine;
using UnityEngine.Events;
using com.telbeno.common.log;
using TMPro;

namespace Games.WFD {
	public class WFD_FireDragonVideoDeckWindow : GameVideoDeckWindowBase<WFD_GameController, WFD_GameLayout, MainButtonBar> {

		[Header("Fire Dragon")]
		[SerializeField] private TMP_Text plays;
		[SerializeField] VolumeGameVideoDeckPopup volumePopup;

		/// <summary>
		/// Resolved from the game controller on each access; nothing is cached here.
		/// </summary>
		WFD_FireDragonController freeplays {

			get {

				return gameController.FireDragon;
			}
		}

		bool skipButtonState = true;

		protected override void OnWindowOpenStart() {

			base.OnWindowOpenStart();
			freeplays.OnPlaysValueChangedEvent += SetPlays;
			freeplays.OnTemporaryEnableSkipButton += SetEnabledSkipButton;
			freeplays.OnTemporaryDisableSkipButton += SetDisabledSkipButton;
			gameController.OnBonusEndEvent += OnBonusEndEvent;
		}

		protected override void OnWindowCloseStart() {

			base.OnWindowCloseStart();
			freeplays.OnPlaysValueChangedEvent -= SetPlays;
			freeplays.OnTemporaryEnableSkipButton -= SetEnabledSkipButton;
			freeplays.OnTemporaryDisableSkipButton -= SetDisabledSkipButton;
			gameController.OnBonusEndEvent -= OnBonusEndEvent;
		}

		private void OnBonusEndEvent(BonusBase bonus) {

            volumePopup.CloseMe();
        }

        private void SetPlays(int current, int max) {

			// For current 2 and max 5 the label reads "2 of 5".
			plays.text = $"{current} of {max}";
		}

		private void SetDisabledSkipButton(ImageButton btn) {
		}

		private void SetEnabledSkipButton(ImageButton btn) {
		}

		void SetSkipButton(UnityAction skipAction) {
		}
	}
}
