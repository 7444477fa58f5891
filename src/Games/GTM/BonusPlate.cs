/*
 * Shows the highest bonus prize of the current paytable for one bonus symbol type in a UI text.
 * The text is drawn once in Start and redrawn on every wager change. OnDestroy unsubscribes from
 * the same game controller singleton.
 */
using Games.GTM;
using UnityEngine;
using UnityEngine.UI;

namespace Games.GTM
{
    public class BonusPlate : MonoBehaviour
    {
        [SerializeField] private SymbolType bonusType = SymbolType.bonus1;
        [SerializeField] private Text targetText;
        
        private void Start()
        {
            Singleton<AbstractGameController>.Instance.OnWagerChangeEvent += UpdateText;
            
            UpdateText();
        }

        private void OnDestroy()
        {
            Singleton<AbstractGameController>.Instance.OnWagerChangeEvent -= UpdateText;
        }

        /// <summary>
        /// The wager argument is ignored. The value comes from the active paytable, is formatted
        /// without cents and gets a literal ".00" appended. A missing paytable leaves the text as
        /// it was.
        /// </summary>
        void UpdateText(int wager = 0)
        {
            var paytableData = PulltabsPlayer.Instance.ActiveGameData.GetCurrentPaytable();
            if (paytableData == null)
                return;
            
            var bonusFormatted = PulltabsUtility.FormatCashNoCents(paytableData.GetHighestBonusPrizeUsingLinQ(bonusType).value) + ".00";
            if (targetText != null)
            {
                targetText.text = bonusFormatted;
            }
        }
    }
}
