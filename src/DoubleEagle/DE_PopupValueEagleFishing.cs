/*
 * Value popup shown per pick in the fishing bonus. Show makes its canvas group opaque.
 * CloseImmediate stops both timelines, hides the group at once and then runs the normal Close.
 */
using UnityEngine;

namespace DoubleEagle
{
    public class DE_PopupValueEagleFishing : DE_PopupValueBase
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
