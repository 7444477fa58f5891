/*
 * Serializable paytable entry holding a symbol type, an integer prize, a required symbol count and
 * winner counts.
 */
using UnityEngine;

namespace SlotsGame.SharedResources
{
    [System.Serializable]
    public class PaytableElement
    {
        [HideInInspector]
        public string name;
        public SymbolType type;
        public int prize;
        public int requiredSymbols;
        public int winners;
        public int wildWinners;

        //old version in decimalx.xx float
        public float DecimalValue
        {
            get
            {
                Debug.LogError($"Using paytable element decimal value. Cast [{prize}] -> [{((float)prize)}]");
                // Logs an error on every read, then treats the prize as hundredths, so 150 gives
                // 1.5.
                return prize * 0.01f;
            }
        }

        /// <summary>
        /// A zero or negative requiredSymbols falls back to 3.
        /// </summary>
        public int RequiredSymbols => requiredSymbols > 0 ? requiredSymbols : 3;
    }
}
