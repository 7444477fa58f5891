/*
 * Keeps the extended plays deck window in step with the wheel bonus's info panel. On Start it
 * takes the controller's bonus at index 1 as that bonus, subscribes to its play-count event and
 * ties the skip button to the panel's. When the window finishes opening, it re-enables the volume
 * button and asks its owner to turn lookup off.
 */
using TMPro;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public class FG2Slot_ExtendedPlaysVideoDeckWindow : GameVideoDeckWindowBase<FG2Slot_GameController, FG2Slot_GameLayout, MainButtonBar>
    {
        [Header("Extended Plays")]
        [SerializeField] private ImageButton skipButton = null;
        [SerializeField] private ImageButton volumeButton = null;
        [SerializeField] private TMP_Text playCount = null;
        private FG2Slot_WheelBonus extendedPlays = null;
        private FG2Slot_ExtendedPlaysInfoPanel extendedPlaysInfoPanel = null;
        
        /// <summary>
        /// Assigned by the deck controller after it opens this window, so they are null until then;
        /// hence the null-conditional invoke.
        /// </summary>
        public System.Action OnRequestTurnOnLookUp = null;
        public System.Action OnRequestTurnOffLookUp = null;
        
        protected override void Start()
        {
            base.Start();

            // The info panel and its events come from this bonus instance.
            extendedPlays = gameController.bonuses[1] as FG2Slot_WheelBonus;
            extendedPlaysInfoPanel = extendedPlays.InfoPanel;
            Initialize();
        }

        private void Initialize()
        {
            extendedPlaysInfoPanel.OnPlaysValueChangedEvent += OnPlayCounterChanges;
            skipButton.SetSlaveMode(extendedPlaysInfoPanel.SkipButton);
        }

        protected override void OnWindowOpenEnd()
        {
            base.OnWindowOpenEnd();
            volumeButton.Disabled = false;
            OnRequestTurnOffLookUp?.Invoke();
        }

        /// <summary>
        /// Shows the already formatted play-count string exactly as received.
        /// </summary>
        private void OnPlayCounterChanges(string plays)
        {
            playCount.text = plays;
        }
    }
}
