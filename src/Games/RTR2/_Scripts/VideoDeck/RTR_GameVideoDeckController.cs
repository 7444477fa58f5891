/*
 * Switches the video deck between the base game window and the per-bonus windows, driven by game
 * controller events. It subscribes in Start and unsubscribes in OnDestroy. Going back to idle
 * turns the lookup off and shows BaseGameWindow. A bonus transition start turns the lookup on,
 * except for Diamonds Forever. When the transition ends, the matching window is opened by name and
 * its two callbacks are wired to TurnOnLookup and TurnOffLookup.
 */
using UnityEngine;
using Grid.OldModularGrid;

#pragma warning disable 618

namespace Games.RTR2._Scripts.VideoDeck
{
    public class RTR_GameVideoDeckController : GameVideoDeckControllerBase<RTR_GameController, RTR_GameLayout, MainButtonBar, CanvasGroupVideoDeckWindow>
    {
        private RTR_LuckyLeaseVideoDeckWindow luckyLeaseWindow;
        private RTR_DrillBabyDrillVideoDeckWindow drillBabyDrillWindow;
        private RTR_StrikeItRichVideoDeckWindow strikeWindow;

        protected override void Start()
        {
            base.Start();

            gameController.OnGameIdleEvent += OnGameBackToIdle;
            gameController.OnBonusTransitionInStart += OnBonusTransitionInStart;
            gameController.OnBonusTransitionInEnd += GameController_OnBonusTransitionInEnd;
        }
        
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            gameController.OnGameIdleEvent -= OnGameBackToIdle;
            gameController.OnBonusTransitionInStart -= OnBonusTransitionInStart;
            gameController.OnBonusTransitionInEnd -= GameController_OnBonusTransitionInEnd;
        }
        
        private void OnGameBackToIdle()
        {
            TurnOffLookup();
            
            ChangeWindow("BaseGameWindow", true);
        }

        private void OnBonusTransitionInStart(BonusBase bonus)
        {
            // The Diamonds Forever bonus does not turn the lookup on here; its window opens later,
            // after a delay.
            if (bonus is MG_DiamondsForeverController)
            {
                return;
            }
            
            TurnOnLookup();
        }

        private void GameController_OnBonusTransitionInEnd(BonusBase bonus)
        {
            if (bonus is MG_DiamondsForeverController)
            {
                // The Strike It Rich window opens 3.5 s after the transition ends, while the other
                // bonuses switch windows at once.
                InvokeAlternatives.Invoke(this, 3.5f, () =>
                {
                    strikeWindow = ChangeWindow("StrikeItRichWindow", true) as RTR_StrikeItRichVideoDeckWindow;
                    // Plain assignment replaces the window's callbacks, so opening the same bonus
                    // window again does not stack handlers.
                    strikeWindow.OnRequestTurnOnLookUp = TurnOnLookup;
                    strikeWindow.OnRequestTurnOffLookUp = TurnOffLookup;
                });
                
                return;
            }

            if (bonus is RTR_LuckyLeaseController)
            {
                luckyLeaseWindow = ChangeWindow("LuckyLeaseWindow", true) as RTR_LuckyLeaseVideoDeckWindow;
                luckyLeaseWindow.OnRequestTurnOnLookUp = TurnOnLookup;
                luckyLeaseWindow.OnRequestTurnOffLookUp = TurnOffLookup;

                return;
            }

            // Bonus types not matched here leave the current window unchanged.
            if (bonus is RTR_DrillBabyDrillController)
            {
                drillBabyDrillWindow = ChangeWindow("DrillBabyDrillWindow", true) as RTR_DrillBabyDrillVideoDeckWindow;
                drillBabyDrillWindow.OnRequestTurnOnLookUp = TurnOnLookup;
                drillBabyDrillWindow.OnRequestTurnOffLookUp = TurnOffLookup;
            
                return;
            }
        }
    }
}
