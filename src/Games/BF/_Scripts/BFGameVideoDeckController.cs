/*
 * Chooses the active video deck window from game state. It subscribes to the controller's idle and
 * bonus-transition events in Start and removes the same handlers in OnDestroy. Returning to idle
 * turns lookup off and shows the base window. A bonus transition picks a window by bonus type and
 * wires that window's lookup requests to this controller's TurnOnLookup and TurnOffLookup.
 */
namespace Games.BF._Scripts
{
    public class BFGameVideoDeckController : GameVideoDeckControllerBase<BFGameController, BFGameLayout, MainButtonBar, CanvasGroupVideoDeckWindow>
    {
        protected override void Start()
        {
            base.Start();

            gameController.OnGameIdleEvent += OnGameBackToIdle;
            gameController.OnBonusTransitionInStart += GameController_OnBonusTransitionInEnd;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            gameController.OnGameIdleEvent -= OnGameBackToIdle;
            gameController.OnBonusTransitionInStart -= GameController_OnBonusTransitionInEnd;
        }

        private void OnGameBackToIdle()
        {
            // Lookup is turned off before the switch so the base window opens without it.
            TurnOffLookup();
            ChangeWindow("BaseGameWindow", true);
        }
        
        private void GameController_OnBonusTransitionInEnd(BonusBase bonus)
        {
            // The type tests run in order; a bonus that matches none of them leaves the current
            // window in place.
            if (bonus is BFLockedRowHnRBonus)
            {
                // The "LockedHNRWindow" name must resolve to a BFEagleFishingVideoDeckWindow,
                // because the as-cast result is dereferenced next.
                BFEagleFishingVideoDeckWindow window = ChangeWindow("LockedHNRWindow", true) as BFEagleFishingVideoDeckWindow;

                // Plain assignment replaces callbacks set on an earlier entry, so repeated bonuses
                // do not stack handlers.
                window.OnRequestTurnOnLookUp = TurnOnLookup;
                window.OnRequestTurnOffLookUp = TurnOffLookup;
            }
            else if (bonus is BFExtendedPlaysBonus)
            {
                BFExtendedPlaysVideoDeckWindow window = ChangeWindow("ExtendingHNRWindow", true) as BFExtendedPlaysVideoDeckWindow;

                window.OnRequestTurnOnLookUp = TurnOnLookup;
                window.OnRequestTurnOffLookUp = TurnOffLookup;
            }
            else if (bonus is BFMultiplierHnRPlaysBonus)
            {
                BFDoubleEagleCollectorVideoDeckWindow window = ChangeWindow("MultiplierHNRWindow", true) as BFDoubleEagleCollectorVideoDeckWindow;

                window.OnRequestTurnOnLookUp = TurnOnLookup;
                window.OnRequestTurnOffLookUp = TurnOffLookup;
            }
        }
    }
}
