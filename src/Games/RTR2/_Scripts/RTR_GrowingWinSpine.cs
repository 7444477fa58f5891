/*
 * Hides the skeleton's game object at Start, so the growing-win spine stays hidden until other
 * code activates it.
 */
using _Core._Scripts.Entities;
using Spine.Unity;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_GrowingWinSpine : SpineControllerBase
    {
        private void Start()
        {
            skeleton.gameObject.SetActive(false);
        }
    }
}
