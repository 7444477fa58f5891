/*
 * Shows the jackpotValue text while a Diamonds Forever bonus runs: it appears when bonusController
 * raises OnStart and hides when the bonus transition out begins. The handlers are attached in
 * Start and detached in OnDestroy, so bonusController must be assigned before Start.
 */
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_DiamondForeverJackpotController : MonoBehaviour
    {
        [SerializeField] private MG_DiamondsForeverController bonusController;

        [SerializeField] private string jackpotName;
        [SerializeField] private TMPro.TextMeshPro jackpotValue;
        [SerializeField] private string mySymbolName;
        // Start is called before the first frame update
        void Start()
        {
            bonusController.OnStart += BonusController_OnBonusStartedEvent;
            bonusController.OnTransitionOutStartEvent += BonusController_OnBonusEndedEvent;
            bonusController.OnJackpotWin += HandleJackpotWin;
        }

        /// <summary>
        /// Detaches the same three handlers that Start attached, so the bonus controller keeps no
        /// reference to this destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            bonusController.OnStart -= BonusController_OnBonusStartedEvent;
            bonusController.OnTransitionOutStartEvent -= BonusController_OnBonusEndedEvent;
            bonusController.OnJackpotWin -= HandleJackpotWin;
        }


        private void BonusController_OnBonusEndedEvent()
        {
            jackpotValue.gameObject.SetActive(false);
        }

        private void BonusController_OnBonusStartedEvent()
        {
            jackpotValue.gameObject.SetActive(true);
        }

        private void HandleJackpotWin(string symbolName)
        {
        }
    }
}
