/*
 * Caches the game controller at Start and subscribes to its winline controller's intro-started
 * event.
 */
using ELNEVIA;
using Spine.Unity;
using UnityEngine;

namespace ELNEVIA
{
    public class ELNEVIA_MainGameVFXController : MonoBehaviour
    {
        private FG2GameController gameController;

        /// <summary>
        /// Valid only after Start, since gameController is unset until then.
        /// </summary>
        private bool IsGoldMode => gameController.IsGoldMode;

        private void Start()
        {
            gameController = Singleton<AbstractGameController>.InstanceAs<FG2GameController>();
            gameController.WinlineController.OnWinlinesIntroStartedEvent += OnWinlinesIntroStartedEvent;
        }

        private void OnWinlinesIntroStartedEvent(AbstractWinlinesController<FG2WinlineModuleBase<ELNEVIA_GridSlotBase, ELNEVIA_GridSlotSymbol>, ELNEVIA_GridSlotBase, ELNEVIA_WinlineControllerData> wlController)
        {
        }
    }
}
