/*
 * Drives the eagle fishing bonus window's buttons from the pick-pot bonus. Start subscribes to the
 * bonus's waiting-pick, pick and skip events. Waiting for a pick turns look-up off, enables volume
 * and shows the game sprite, and a pick or skip does the reverse. Each time the window finishes
 * opening, the pick buttons are slaved again to the bonus's fish spot buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Slot.ELNEVIA
{
    /// <summary>
    /// Controlling all buttons in eagle fishing bonus
    /// </summary>
    public class FG2Slot_EagleFishingVideoDeckWindow : GameVideoDeckWindowBase<FG2Slot_GameController, FG2Slot_GameLayout, MainButtonBar>
    {
        [Header("Eagle Fishing")] 
        [SerializeField] private ImageButton skipButton;
        [SerializeField] private ImageButton volumeButton;
        [SerializeField] private SpriteRenderer gameToSprite;
        [SerializeField] private List<ImageButton> picks;

        [SerializeField]
        private FG2Slot_PickPotBonus eagleFishing;

        public Action OnRequestTurnOnLookUp;
        public Action OnRequestTurnOffLookUp;

        protected override void Start()
        {
            base.Start();
            Initialize();
        }

        private void Initialize()
        {
	        eagleFishing.OnWaitingPickEvent += WaitingForPick;
            eagleFishing.OnPickEvent += LookUpOnPick;
            eagleFishing.OnSkipEvent += LookUpAndHideVolume;
        }

        protected override void OnWindowOpenEnd()
        {
        	base.OnWindowOpenEnd();
        	SetupPicks();
        }


        private void SetupPicks()
        {
	        for (var pickIndex = 0; pickIndex < picks.Count; pickIndex++)
	        {
		        GenericButton genericButton = picks[pickIndex];
		        // Buttons are paired with spots by index, so FishSpots must hold at least as many
		        // entries as picks or this indexing throws.
		        SpriteButton targetButton = eagleFishing.FishSpots[pickIndex].SpriteButton;
		        
		        // Clears any listeners left from an earlier opening before the button is slaved to
		        // the fish spot's button.
		        genericButton.onClick.RemoveAllListeners();
		        genericButton.SetSlaveMode(targetButton);
	        }
        }

        public void EnablePicks(bool state)
        {
	        foreach (var pick in picks)
	        {
		        pick.Interactable = state;
	        }
        }

        protected override void OnWindowOpenStart()
        {
            base.OnWindowOpenStart();
            volumeButton.Disabled = false;
        }

        private void LookUpAndHideVolume()
        {
	        OnRequestTurnOnLookUp?.Invoke();
	        volumeButton.Disabled = true;
	        gameToSprite.enabled = false;
        }

        private void WaitingForPick()
        {
	        OnRequestTurnOffLookUp?.Invoke();
	        volumeButton.Disabled = false;
	        gameToSprite.enabled = true;
        }

        /// <summary>
        /// The picked spot is ignored; every pick triggers the same look-up as a skip.
        /// </summary>
        private void LookUpOnPick(FG2Slot_PickPot spot)
        {
	        LookUpAndHideVolume();
        }
    }
}
