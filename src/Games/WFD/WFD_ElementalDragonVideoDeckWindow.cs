/*
 * Shows the dragon treasure plays counter on a video deck window and closes the volume popup when
 * a bonus ends. Start finds the treasure controller in the scene and subscribes to its
 * plays-changed event and to the game controller's bonus-end event. OnDestroy removes both
 * handlers.
 */
using Games.WFD2._Scripts;
using TMPro;
using UnityEngine;

namespace Games.WFD {
	public class WFD_ElementalDragonVideoDeckWindow : GameVideoDeckWindowBase<WFD_GameController, WFD_GameLayout, MainButtonBar> {
		[Header("Elemental Dragon")]
		[SerializeField] private TMP_Text plays;
		[SerializeField] VolumeGameVideoDeckPopup volumePopup;
		[SerializeField] ImageButton skipButton;
        [SerializeField] WFD_DragonTreasureController dragonTreasure;

        protected override void Start() {
			base.Start();
            // The serialized reference is replaced by whatever instance is found in the scene, so
            // one must exist by the time Start runs.
            dragonTreasure = FindObjectOfType<WFD_DragonTreasureController>();
            dragonTreasure.OnPlaysValueChangedEvent += SetPlays;
			gameController.OnBonusEndEvent += OnBonusEndEvent;
		}
		private void OnBonusEndEvent(BonusBase bonus) {

            volumePopup.CloseMe();
        }

		//because skip button duplicates bottom bar
		void SetSkipButtonDisabled(bool value) {

			skipButton.Disabled = value;
		}

        private void OnDestroy()
        {
            dragonTreasure.OnPlaysValueChangedEvent -= SetPlays;
            gameController.OnBonusEndEvent -= OnBonusEndEvent;
        }

        private void SetPlays(int current, int max) {
            
            // For current 3 and max 10 the label reads "3 of 10".
            plays.text = $"{current} of {max}";
        }
    }
}
