/*
 * Sets up the buttons of the double eagle collector bonus window. On Start it takes the first
 * bonus from the game controller as the collector and slaves the window's skip button to that
 * bonus's skip button. Opening the window re-enables volume. Look-up requests go out through two
 * Action fields, and each one sets volume the opposite way.
 */
using System;
using UnityEngine;

namespace Slot.ELNEVIA
{
    /// <summary>
    /// Controlling all buttons in double eagle collector
    /// </summary>
    public class FG2Slot_DoubleEagleCollectorVideoDeckWindow : GameVideoDeckWindowBase<FG2Slot_GameController, FG2Slot_GameLayout, MainButtonBar>
    {
        [Header("Double Eagle Collector")] 
        [SerializeField] private ImageButton skipButton;
        [SerializeField] private ImageButton volumeButton;

        private FG2Slot_HnRBonus doubleEagleCollector;
        
        public Action OnRequestTurnOnLookUp;
	    public Action OnRequestTurnOffLookUp;

	    protected override void Start()
        {
            base.Start();
            // Relies on bonuses[0] being this bonus type; the as-cast gives null otherwise, and
            // Initialize then throws when it reads SkipButton.
            doubleEagleCollector = gameController.bonuses[0] as FG2Slot_HnRBonus;

            Initialize();
        }

        private void Initialize()
        {
            skipButton.SetSlaveMode(doubleEagleCollector.SkipButton);
        }

        protected override void OnWindowOpenStart()
        {
            base.OnWindowOpenStart();
            volumeButton.Disabled = false;
        }
        
        private void EnableLookUpAndDisableVolume()
	    {
		    OnRequestTurnOnLookUp?.Invoke();
		    volumeButton.Disabled = true;
	    }

	    private void DisableLookUpAndEnableVolume()
	    {
		    OnRequestTurnOffLookUp?.Invoke();
		    volumeButton.Disabled = false;
	    }
    }
}
