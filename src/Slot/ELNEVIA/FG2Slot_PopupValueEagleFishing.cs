/*
 * Shows the pick bonus value popup, forcing its canvas group visible on Show. CloseImmediate stops
 * both the appear and disappear timelines and sets alpha to 0 before the normal Close, so the
 * popup is hidden at once.
 */
namespace Slot.ELNEVIA
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Playables;
    using static Slot.ELNEVIA.FG2Slot_PickPotBonus;

    public class FG2Slot_PopupValueEagleFishing : FG2Slot_PopupValueBase
    {
        [Header("PopUp Canvas Group")]
        [SerializeField] private CanvasGroup popup;

        public override RoutineCancelToken Show()
        {
            popup.alpha = 1;
            return base.Show();
        }

        public virtual void CloseImmediate()
        {
            appearTimeline.Stop();
            disappearTimeline.Stop();
            popup.alpha = 0;
            HideAllFishes();
            Close();
        }

        private void DisplayFish()
        {
            HideAllFishes();
        }

        private void HideAllFishes()
        {
        }

        public void SetPreyFish(int index)
        {
        }
    }
}
