/*
 * Switches the tower's Spine animation with the bonus. tower_Fire plays from Start with
 * PlayAnimation's flag set to true, and tower_Splash_Oil plays with the flag false when bonus
 * progress ends. tower_Fire plays again once the outgoing transition finishes.
 */
using Spine.Unity;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_SIR_TowerSpine : SpineControllerBase
    {
        [SerializeField]
        private MG_DiamondsForeverController strikeItRichController;

        private readonly string towerAnimationIdle = "tower_Fire";
        private readonly string towerAnimationWin = "tower_Splash_Oil";
        #region Unity Callbacks

        private void Start()
        {
            strikeItRichController.OnBonusProgressEnded += StrikeItRichController_OnBonusProgressEnded;
            strikeItRichController.OnTransitionOutEndEvent += StrikeItRichControllerOnOnTransitionOutEndEvent;

            PlayAnimation(towerAnimationIdle, true);
        }

        /// <summary>
        /// Unsubscribes so the controller no longer calls into this object after it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            strikeItRichController.OnBonusProgressEnded -= StrikeItRichController_OnBonusProgressEnded;
            strikeItRichController.OnTransitionOutEndEvent -= StrikeItRichControllerOnOnTransitionOutEndEvent;
        }

        #endregion

        private void StrikeItRichController_OnBonusProgressEnded()
        {
            PlayAnimation(towerAnimationWin, false);
        }

        private void StrikeItRichControllerOnOnTransitionOutEndEvent()
        {
            PlayAnimation(towerAnimationIdle, true);
        }
    }
}
