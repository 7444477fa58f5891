/*
 * Switches this transform between two fixed scales: a taller one for showing wins and a shorter
 * one for reveals.
 */
using UnityEngine;

namespace Games.RTR2._Scripts.Grid
{
    public class RTR_MaskScaleController : MonoBehaviour
    {
        private Vector3 winLocalScale = new Vector3(436f, 210, 1);
        private Vector3 revealLocalScale = new Vector3(436f, 190, 1);
        public void SetWinScale()
        {
            transform.localScale = winLocalScale;
        }
        public void SetNormalScale()
        {
            transform.localScale = revealLocalScale;
        }
    }
}
