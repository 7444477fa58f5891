/*
 * Mirrors the FG2WheelBonus on the video deck. Start takes the wheel bonus from the game
 * controller, slaves the deck skip button to the wheel's m_SkipButton, and shows the play-count
 * strings raised by bonusBase. Each time the window finishes opening, it re-enables volume and
 * asks for look-up to be turned off.
 */
namespace ELNEVIA
{
    using UnityEngine;
    using TMPro;

    public class ELNEVIA_ExtendedPlaysVideoDeckWindow : GameVideoDeckWindowBase<FG2GameController, ELNEVIA_GameLayout, MainButtonBar>
    {
        [Header("Extended Plays")]
        [SerializeField]
        private ImageButton skipButton;
        [SerializeField]
        private ImageButton volumeButton;
        [SerializeField]
        private TMP_Text playCount;
        [SerializeField]
        private ELNEVIA_BonusBase bonusBase;

        private FG2WheelBonus wheelBonus;
        public System.Action OnRequestTurnOnLookUp;
        public System.Action OnRequestTurnOffLookUp;
        protected override void Start()
        {
            base.Start();
            // bonuses[1] must be an FG2WheelBonus; otherwise the cast yields null and SetSlaveMode
            // below fails on it.
            wheelBonus = gameController.bonuses[1] as FG2WheelBonus;

            skipButton.Interactable = true;
            bonusBase.OnPlaysUpdated += OnPlayCounterChanges;
            skipButton.SetSlaveMode(wheelBonus.m_SkipButton);
        }

        protected override void OnWindowOpenEnd()
        {
            base.OnWindowOpenEnd();
            volumeButton.Disabled = false;
            OnRequestTurnOffLookUp?.Invoke(); //turn off look up on start
        }

        private void OnPlayCounterChanges(string plays)
        {
            playCount.text = plays;
        }

        protected override void OnWindowOpenStart()
        {
            // Makes the skip button interactable again each time the window opens.
            skipButton.Interactable = true;
        }
    }
}
