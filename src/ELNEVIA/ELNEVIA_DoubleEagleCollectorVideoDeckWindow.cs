/*
 * Mirrors the ELNEVIA_HnRBonus on the video deck. Start takes that bonus from the game controller,
 * slaves the deck skip button to the bonus's SkipButton, and copies play-count strings from
 * bonusBase into the text field. Look-up requests go out through two delegates that the deck
 * controller assigns after it opens this window. Each request also flips the volume button, which
 * stays disabled while look-up is on.
 */
namespace ELNEVIA
{
    using TMPro;
    using UnityEngine;

    public class ELNEVIA_DoubleEagleCollectorVideoDeckWindow : GameVideoDeckWindowBase<FG2GameController, ELNEVIA_GameLayout, MainButtonBar>
    {
        [Header("Double Eagle Collector")]
        [SerializeField]
        private ImageButton skipButton;
        [SerializeField]
        private ImageButton volumeButton;
        [SerializeField]
        private TMP_Text playCount;
        [SerializeField]
        private ELNEVIA_BonusBase bonusBase;

        private ELNEVIA_HnRBonus doubleEagleCollector;
        public System.Action OnRequestTurnOnLookUp;
        public System.Action OnRequestTurnOffLookUp;

        protected override void Start()
        {
            base.Start();
            // bonuses[0] must be an ELNEVIA_HnRBonus. Otherwise the as-cast yields null and Initialize
            // fails on it.
            doubleEagleCollector = gameController.bonuses[0] as ELNEVIA_HnRBonus;
            // bonusBase raises the play count already formatted as a string, so it is shown
            // exactly as given.
            bonusBase.OnPlaysUpdated += OnPlayCounterChanges;

            // Must run after the cast above, because slaving needs the bonus's SkipButton as its
            // source.
            Initialize();
        }

        private void Initialize() {
            skipButton.SetSlaveMode(doubleEagleCollector.SkipButton);
        }

        protected override void OnWindowOpenStart()
        {
            base.OnWindowOpenStart();
            volumeButton.Disabled = false;
        }

        private void OnPlayCounterChanges(string plays)
        {
            playCount.text = plays;
        }

        public void EnableLookUpAndDisableVolume()
        {
            // Both delegates stay null until the deck controller assigns them, hence the
            // null-conditional call; the volume button changes either way.
            OnRequestTurnOnLookUp?.Invoke();
            volumeButton.Disabled = true;
        }

        public void DisableLookUpAndEnableVolume()
        {
            OnRequestTurnOffLookUp?.Invoke();
            volumeButton.Disabled = false;
        }
    }
}
