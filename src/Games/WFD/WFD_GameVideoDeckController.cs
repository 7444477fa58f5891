/*
 * Switches the video deck between the base game, dragon treasure and fire dragon windows in step
 * with game controller events, and turns lookup on and off around them. A bonus start turns lookup
 * on and picks the window from the bonus's runtime type. A return to idle goes back to the base
 * game window, and the popup-finished event of either bonus controller turns lookup off.
 */
using Games.WFD2._Scripts;
using UnityEngine;

namespace Games.WFD {
	public class WFD_GameVideoDeckController : GameVideoDeckControllerBase<WFD_GameController, WFD_GameLayout, MainButtonBar, CanvasGroupVideoDeckWindow> {
		[SerializeField] private GameObject baseGameWindow;
		[SerializeField] private GameObject dragonTreasureWindow;
		[SerializeField] private GameObject fireDragonWindow;

		protected override void Start() {
			base.Start();
			gameController.OnGameIdleEvent += OnGameBackToIdle;
			gameController.OnBonusStartEvent += GameController_OnBonusTransitionInEnd;
			gameController.DragonTreasure.EvtPopupFinished += base.TurnOffLookup;
			gameController.FireDragon.EvtPopupFinished += base.TurnOffLookup;
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			// Unsubscribes through the singleton only while an instance still exists, so it copes
			// with the controller being destroyed first at teardown.
			Singleton<AbstractGameController>.IfInstanceNotNull((gController) => {

				gController.OnGameIdleEvent -= OnGameBackToIdle;
				gController.OnBonusStartEvent -= GameController_OnBonusTransitionInEnd;
				(gController as WFD_GameController).DragonTreasure.EvtPopupFinished -= base.TurnOffLookup;
				(gController as WFD_GameController).FireDragon.EvtPopupFinished -= base.TurnOffLookup;
			});
		}

		private void OnGameBackToIdle() {
			// Lookup stays on while the big win display is active, but the window still switches
			// back.
			if (!gameController.Layout.BigWinUI.Active) {
				TurnOffLookup();
			}

			// Windows are picked by the name of their GameObject.
			ChangeWindow(baseGameWindow.name);
		}

		private void GameController_OnBonusTransitionInEnd(BonusBase bonus) {

			TurnOnLookup();
			// Any other bonus type turns lookup on but keeps the current window.
			if (bonus is WFD_DragonTreasureController) {
				ChangeWindow(dragonTreasureWindow.name);
			}
			else if (bonus is WFD_FireDragonController) {
				TurnOnLookup();
				ChangeWindow(fireDragonWindow.name);
			}
		}
	}
}
