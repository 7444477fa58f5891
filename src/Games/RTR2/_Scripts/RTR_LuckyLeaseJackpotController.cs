/*
 * Shows or hides the jackpot text by setting its color to white or fully transparent, leaving the
 * object active; PlayAnimRoutine only makes the text visible and ignores its suffix argument.
 */
using UnityEngine;
using TMPro;

namespace Games.RTR2._Scripts
{
    public class RTR_LuckyLeaseJackpotController : MonoBehaviour
    {

        [SerializeField]
        private string animPrefix;

        [SerializeField]
        private TextMeshPro jackpotColor;

        public void PlayAnimRoutine(string animSufix)
        {
            SetVisible(true);
        }


        public void PlayAnim(string animSufix, bool isLooping = false)
        {
        }

        public void SetVisible(bool isVisible)
        {
            if (!isVisible)
            {
                jackpotColor.color = Color.clear;
            }
            else
            {
                jackpotColor.color = Color.white;
            }
        }
    }
}
