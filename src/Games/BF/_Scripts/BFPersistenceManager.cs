/*
 * Stores BF feeder counts in PlayerPrefs, one integer per input mode and symbol, under a key that
 * joins a fixed prefix, the current input mode and the symbol.
 */
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFPersistenceManager : MonoBehaviour
    {
        const string baseCollectionKey = "BFBaseGameGridCollector";
        private InputMode currentInputMode;

        public void HandleInputUpdate(InputMode input)
        {
            // Later saves and reads use this mode in their keys; before the first call, the
            // default InputMode value is used.
            currentInputMode = input;
        }

        public void SaveCollector(SymbolType symbolID, int collectorCount)
        {
            PlayerPrefs.SetInt($"{baseCollectionKey}_{currentInputMode}_{symbolID}", collectorCount);
        }

        public int GetCollector(SymbolType symbolID)
        {
            // Returns 0 when nothing is stored for this mode and symbol.
            return PlayerPrefs.GetInt($"{baseCollectionKey}_{currentInputMode}_{symbolID}", 0);
        }
    }
}
