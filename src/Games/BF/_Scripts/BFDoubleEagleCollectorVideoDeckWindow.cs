/*
 * Video deck window for the Double Eagle Collector feature. On start it takes the game
 * controller's bonus at index 1 as the multiplier HnR plays bonus and ties this window's skip
 * button to that bonus's skip button. Both open phases re-enable the volume button, and when
 * opening ends any turn-off-look-up handler is raised. SetFreePlays writes the play counter text.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;
using System;

namespace Games.BF._Scripts
{
    public class BFDoubleEagleCollectorVideoDeckWindow: GameVideoDeckWindowBase<BFGameController, BFGameLayout, MainButtonBar>
    {
        [Header("Double Eagle Collector")]
        [SerializeField] private ImageButton skipButton;
        [SerializeField] private ImageButton volumeButton;
        [SerializeField] private TextMeshProUGUI playCount;

        public Action OnRequestTurnOnLookUp;
        public Action OnRequestTurnOffLookUp;

        private BFMultiplierHnRPlaysBonus multiplierHnR;

        protected override void Start()
        {
            base.Start();
            // The cast uses as, so a bonus of another type at index 1 leaves multiplierHnR null;
            // Initialize reads it right after, so this lookup has to come first.
            multiplierHnR = gameController.bonuses[1] as BFMultiplierHnRPlaysBonus;
            Initialize();
        }

        void Initialize() {
            skipButton.SetSlaveMode(multiplierHnR.SkipButton);
        }

        protected override void OnWindowOpenEnd()
        {
            base.OnWindowOpenEnd();
            volumeButton.Disabled = false;

            if (OnRequestTurnOffLookUp is null == false) {
                OnRequestTurnOffLookUp();
            }
        }

        protected override void OnWindowOpenStart()
        {
            base.OnWindowOpenStart();
            volumeButton.Disabled = false;
        }

        public void SetFreePlays(int plays, int totalPlays)
        {
            // Shown as given with no range check, e.g. plays 3 and totalPlays 8 show "3 of 8".
            playCount.text = $"{plays} of {totalPlays}";
        }
    }
}
