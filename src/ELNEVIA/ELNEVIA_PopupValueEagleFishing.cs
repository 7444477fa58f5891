/*
 * Adds a CanvasGroup to the eagle-fishing popup value. Show restores full opacity before the base
 * show runs. CloseImmediate stops both timelines, makes the popup transparent, hides the fishes
 * and closes it.
 */
namespace ELNEVIA {
    using UnityEngine;
    using DG.Tweening;

    public class ELNEVIA_PopupValueEagleFishing : FG2PopupValueBase {

        [Header("PopUp Canvas Group")]
        [SerializeField]
        private CanvasGroup popup;

        //----------------------------------------------
        // Overrides
        //----------------------------------------------

        public override RoutineCancelToken Show() {
            popup.alpha = 1; // needed for second and following plays

            return base.Show();

        }

        public virtual void CloseImmediate() {
            // Both timelines are stopped first so that neither keeps playing once the popup has
            // been closed.
            appearTimeline.Stop();
            disappearTimeline.Stop();

            popup.alpha = 0;
            HideAllFishes();
            Close();
        }

        //--------
        // Private
        //--------
        private void DisplayFish() {
            HideAllFishes();
        }


        private void HideAllFishes() {
            
        }

        public void SetPreyFish(int index) {

        }
    }
}
