/*
 * Drives the popup's visibility through a canvas group: Show makes it fully opaque before the base
 * show runs, while CloseImmediate stops both timelines, sets it transparent and then closes.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Games.BF._Scripts
{
    public class BFPopupValueEagleFishing : BFPopupValueBase
    {
        [Header("PopUp Canvas Group")]
        [SerializeField] private CanvasGroup popup;

        public override RoutineCancelToken Show()
        {
            popup.alpha = 1;
            return base.Show();
        }

        public override void CloseImmediate()
        {
            appearTimeline.Stop();
            disappearTimeline.Stop();
            popup.alpha = 0;
            HideAllFishes();
            Close();
        }

        private void HideAllFishes()
        {
        }

        public void SetPreyFish(int index)
        {
        }
    }
}
