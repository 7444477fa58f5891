/*
 * A video deck window for the Drill Baby Drill bonus. It finds the bonus controller and mirrors
 * its skip button. Through the two callbacks that the video deck controller assigns, it asks for
 * the lookup to be turned off once the window has opened and turned on again when the bonus is
 * skipped.
 */
using System;

#pragma warning disable 618

namespace Games.RTR2._Scripts.VideoDeck
{
    using UnityEngine;

    public class RTR_DrillBabyDrillVideoDeckWindow : GameVideoDeckWindowBase<RTR_GameController, RTR_GameLayout, MainButtonBar>
    {
        [Header("Drill Baby Drill")] 
        [SerializeField]
        private ImageButton tapToStartButton;
        
        [SerializeField] 
        private ImageButton skipButton;
        
        [SerializeField] 
        private ImageButton volumeButton;

        private RTR_DrillBabyDrillController drillBabyDrill;
        
        public Action OnRequestTurnOnLookUp;
        public Action OnRequestTurnOffLookUp;

        protected override void Start()
        {
            base.Start();
            
            // Index 1 of BonusList must hold the RTR_DrillBabyDrillController. Otherwise the cast
            // yields null and Initialize throws.
            drillBabyDrill = gameController.BonusList[1] as RTR_DrillBabyDrillController;
            Initialize();
        }

        private void Initialize()
        {
            drillBabyDrill.OnSkipEvent += OnSkipPressed;
            skipButton.SetSlaveMode(drillBabyDrill.skipBtn);
        }

        protected override void OnWindowOpenStart()
        {
            base.OnWindowOpenStart();
            volumeButton.Disabled = false;
            skipButton.Disabled = false;
        }

        protected override void OnWindowOpenEnd()
        {
            base.OnWindowOpenEnd();
            OnRequestTurnOffLookUp?.Invoke();
        }

        private void OnPLayPressed()
        {
        }

        private void OnSkipPressed()
        {
            // Skipping asks for the lookup to be turned back on and disables the volume,
            // tap-to-start and skip buttons. Opening the window again re-enables skip and volume.
            OnRequestTurnOnLookUp?.Invoke();
            volumeButton.Disabled = true;
            tapToStartButton.Disabled = true;
            skipButton.Disabled = true;
        }
    }
}
