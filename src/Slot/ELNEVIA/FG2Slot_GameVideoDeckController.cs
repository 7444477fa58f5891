/*
 * Switches the video deck between named windows as the game moves between idle and bonus states.
 * Start subscribes to three game controller events, and OnDestroy removes the same three. Lookup
 * turns on when a bonus transition begins. When the transition ends, the window that matches the
 * bonus type opens and gets callbacks to turn lookup on or off itself. Returning to idle turns
 * lookup off and reopens the base game window.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

namespace Slot.ELNEVIA
{
    public class FG2Slot_GameVideoDeckController : GameVideoDeckControllerBase<FG2Slot_GameController, FG2Slot_GameLayout, MainButtonBar, CanvasGroupVideoDeckWindow>
    {
        private FG2Slot_DoubleEagleCollectorVideoDeckWindow doubleEagleWindow = null;
        private FG2Slot_EagleFishingVideoDeckWindow eagleFishingWindow = null;
        private FG2Slot_ExtendedPlaysVideoDeckWindow extendedPlayWindow = null;

        protected override void Start()
        {
            base.Start();
            // Each handler added here has a matching removal in OnDestroy, so a new subscription
            // needs both.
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
            ChangeWindow("BaseGameWindow");
        }

        private void OnBonusTransitionInStart(BonusBase bonus)
        {
            TurnOnLookup();
        }

        /// <summary>
        /// The runtime bonus type picks the window by name string; for example, an
        /// FG2Slot_WheelBonus opens "ExtendedPlaysWindow".
        /// </summary>
        private void GameController_OnBonusTransitionInEnd(BonusBase bonus)
        {
            if (bonus is FG2Slot_PickPotBonus)
            {
                // The window registered under this name has to be of the cast type, or the cast
                // yields null before the callbacks are set.
                eagleFishingWindow = ChangeWindow("EagleFishingWindow") as FG2Slot_EagleFishingVideoDeckWindow;
                // Passing the controller's own lookup methods lets the open window, for example
                // the extended plays window, switch lookup off after opening.
                eagleFishingWindow.OnRequestTurnOnLookUp = this.TurnOnLookup;
                eagleFishingWindow.OnRequestTurnOffLookUp = this.TurnOffLookup;
            }

            if (bonus is FG2Slot_WheelBonus)
            {
                extendedPlayWindow = ChangeWindow("ExtendedPlaysWindow") as FG2Slot_ExtendedPlaysVideoDeckWindow;
                extendedPlayWindow.OnRequestTurnOnLookUp = this.TurnOnLookup;
                extendedPlayWindow.OnRequestTurnOffLookUp = this.TurnOffLookup;
            }

            if (bonus is FG2Slot_HnRBonus)
            {
                doubleEagleWindow = ChangeWindow("DoubleEagleCollectorWindow") as FG2Slot_DoubleEagleCollectorVideoDeckWindow;
                doubleEagleWindow.OnRequestTurnOnLookUp = this.TurnOnLookup;
                doubleEagleWindow.OnRequestTurnOffLookUp = this.TurnOffLookup;
            }
        }
    }
}
