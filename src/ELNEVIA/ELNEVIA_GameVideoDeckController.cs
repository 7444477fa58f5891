/*
 * Switches the video deck between windows as the game moves through bonuses. It listens to three
 * game controller events. When a bonus transition starts, look-up turns on. When it ends, the
 * window matching the bonus type opens. Returning to idle turns look-up off and shows
 * BaseGameWindow. After each switch, the new window's delegates point at the base TurnOnLookup and
 * TurnOffLookup, so the window can toggle look-up itself. Subscriptions made in Start are removed
 * in OnDestroy.
 */
namespace ELNEVIA {
    public class ELNEVIA_GameVideoDeckController : GameVideoDeckControllerBase<FG2GameController, ELNEVIA_GameLayout, MainButtonBar, CanvasGroupVideoDeckWindow>
    {
        private ELNEVIA_DoubleEagleCollectorVideoDeckWindow doubleEagleWindow;

        private ELNEVIA_EagleFishingVideoDeckWindow eagleFishingWindow;
        private ELNEVIA_ExtendedPlaysVideoDeckWindow extendedPlayWindow;
        const string HNR_WINDOW = "HnRWindow";
        const string IRISH_CHARM_WINDOW = "IrishCharmWindow";
        const string PICK_POT_WINDOW = "PickPotWindow";

        protected override void Start()
        {
            base.Start();
            gameController.OnGameIdleEvent += OnGameBackToIdle;
            gameController.OnBonusTransitionInStart +=OnBonusTransitionInStart;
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
           base.TurnOffLookup();
            ChangeWindow("BaseGameWindow", true, false, null);
        }

        private void OnBonusTransitionInStart(BonusBase bonus)
        {
            base.TurnOnLookup();
        }
       

        private void GameController_OnBonusTransitionInEnd(BonusBase bonus)
        {
            // Types are checked in this order; a bonus matching none of them leaves the current
            // window unchanged. If the window opened under a name is not of the expected type, the
            // as-cast yields null and the delegate assignment fails.
            if (bonus is ELNEVIA_PickPotBonus)
            {
                eagleFishingWindow = ChangeWindow(PICK_POT_WINDOW, true, false, null) as ELNEVIA_EagleFishingVideoDeckWindow;
                // Plain assignment rather than +=, so each opening replaces the earlier handler
                // instead of stacking another one.
                eagleFishingWindow.OnRequestTurnOnLookUp = TurnOnLookup;
                eagleFishingWindow.OnRequestTurnOffLookUp = TurnOffLookup;
            }
            else if (bonus is FG2WheelBonus)
            {
                extendedPlayWindow = ChangeWindow(IRISH_CHARM_WINDOW, true, false, null) as ELNEVIA_ExtendedPlaysVideoDeckWindow;
                extendedPlayWindow.OnRequestTurnOnLookUp = TurnOnLookup;
                extendedPlayWindow.OnRequestTurnOffLookUp = TurnOffLookup;
            }
          else if (bonus is ELNEVIA_HnRBonus)
            {
                doubleEagleWindow = ChangeWindow(HNR_WINDOW, true, false, null) as ELNEVIA_DoubleEagleCollectorVideoDeckWindow;
                doubleEagleWindow.OnRequestTurnOnLookUp = TurnOnLookup;
                doubleEagleWindow.OnRequestTurnOffLookUp = TurnOffLookup;
            }
        }
    }
}
