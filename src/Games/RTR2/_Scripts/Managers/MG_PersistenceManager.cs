/*
 * Stores per-symbol collector counts in PlayerPrefs, keyed by input mode and symbol. The wager is
 * recorded but is not part of the key. HandleInputUpdate sets the mode that both SaveCollector and
 * GetCollector build their keys from.
 */
using UnityEngine;

namespace Games.RTR2._Scripts.Managers
{
    public class MG_PersistenceManager : MonoBehaviour
    {
      
        private const string baseCollectionKey = "MG_BaseGameGridCollector";
        private int currentWager;
        private InputMode currentInputMode;


        public void HandleWagerUpdate(int wager){
            currentWager = wager;
        }
        
        public void HandleInputUpdate(InputMode input)
        {
            currentInputMode = input;
        }

        public void SaveCollector(SymbolType symbolID, int collectorCount)
        {
            // The key joins the base name, the input mode name and the symbol name, so each mode
            // keeps its own counts.
            string key = $"{baseCollectionKey}_{currentInputMode}_{symbolID}";
            PlayerPrefs.SetInt(key, collectorCount);
        }

       
        public int GetCollector(SymbolType symbolID)
        {
            string key = $"{baseCollectionKey}_{currentInputMode}_{symbolID}";
            // Keys that were never saved read as 0.
            return PlayerPrefs.GetInt(key, 0); 
        }

        
    }
}
