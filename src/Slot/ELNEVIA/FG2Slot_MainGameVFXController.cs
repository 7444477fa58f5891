/*
 * Caches the game controller in Start and subscribes a handler to the winline controller's
 * intro-started event; the handler leaves its controller argument untouched.
 */
using UnityEngine;

namespace Slot.ELNEVIA
{
    public class FG2Slot_MainGameVFXController : MonoBehaviour
    {
        private FG2Slot_GameController gameController;

        /// <summary>
        /// Reads the cached controller, so it throws if used before Start has run.
        /// </summary>
        bool IsGoldMode => gameController.IsGoldMode;

        private void Start()
        {
            gameController = Singleton<AbstractGameController>.InstanceAs<FG2Slot_GameController>();
            gameController.WinlineController.OnWinlinesIntroStartedEvent += OnWinlinesIntroStartedEvent;
        }

        private void OnWinlinesIntroStartedEvent(AbstractWinlinesController<FG2Slot_WinlineModuleBase<FG2Slot_GridSlotBase, FG2Slot_GridSlotSymbol>, FG2Slot_GridSlotBase, FG2Slot_WinlineControllerData> wlController)
        {
        }
    }
}
