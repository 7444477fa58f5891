/*
 * Coordinates the base-game collectors. It runs the coin and dragon-eye collections one after the
 * other for the current grid, reports when both are done, and stores each collector's chest level
 * in PlayerPrefs. The game controller feeds it wager and input-mode changes. The input mode is
 * part of the save key, so switching between normal play and free spins reloads the collectors
 * from that mode's saved values.
 */
using System.Collections;
using System.Linq;
using _Core._Scripts;
using UnityEngine;

namespace Games.WFD2._Scripts
{
    public class WFD_CollectablesManager : MonoBehaviour
    {
        #region SerializeFields
        [SerializeField] private SymbolType dragonSymbol;
        [SerializeField] private SymbolType coinSymbolType;
        [SerializeField] private WFD_CollectorController coinCollector;
        [SerializeField] private WFD_DragonEyeCollectorController dragonEyeCollector;
        [SerializeField] private WFD_ModularGrid grid;
        [SerializeField] private WFD_GameController gameController;

        #endregion

        /// <summary>
        /// Prefix for PlayerPrefs keys; the input mode and symbol are appended to it.
        /// </summary>
        private const string baseCollectionKey = "WFD_baseGameGridCollector";

        private int currentWager;
        private System.Action EventCollectFinished;
        private InputMode currentInputMode;

        private void Start()
        {
            gameController.OnWagerChangeEvent += HandleWeagerUpdate;
            gameController.OnInputModeChangedEvent += HandleInputUpdate;
        }
        
        private void OnDestroy()
        {
            gameController.OnInputModeChangedEvent -= HandleInputUpdate;
        }

        /// <summary>
        /// Registers a one-shot callback that removes itself when EventCollectFinished fires, so
        /// repeated calls never invoke old callbacks again.
        /// </summary>
        public void ProcessCollect(System.Action onFinishedCollection)
        {
            System.Action callback = null;
            callback = () =>
            {
                EventCollectFinished -= callback;
                onFinishedCollection?.Invoke();
            };
            EventCollectFinished += callback;
            StartCoroutine(StartCollection());
        }

        /// <summary>
        /// Each collection is yielded as a nested coroutine, so the second starts only after the
        /// first finishes. With neither symbol on the grid, the finish event fires at once.
        /// </summary>
        private IEnumerator StartCollection()
        {
            // The coin symbol is handed to the dragon-eye collector, and the dragon symbol starts
            // the coin collector, which scans for its own configured symbol.
            if (grid.currentData.symbols.Contains(coinSymbolType))
            {
                yield return dragonEyeCollector.StartCollect(coinSymbolType);
            }
            if (grid.currentData.symbols.Contains(dragonSymbol))
            {
                yield return coinCollector.StartCollect(null);
            }
            EventCollectFinished?.Invoke();
            yield return null;
        }

        public bool HasCollectables(SymbolType[] symbols)
        {
            if (symbols.Contains(dragonSymbol)
                || symbols.Contains(coinSymbolType))
            {
                return true;
            }
            return false;
        }

        public void HandleWeagerUpdate(int wager)
        {
            currentWager = wager;
        }

        public void HandleInputUpdate(InputMode input)
        {
            // Only Normal and FreeSpin change the active save slot and reload both collectors'
            // visuals; other modes leave everything unchanged.
            if (input == InputMode.Normal || input == InputMode.FreeSpin)
            {
                currentInputMode  = input;
                coinCollector.UpdateCollector();
                dragonEyeCollector.UpdateCollector();
            }
        }
        
        public void SaveCollector(SymbolType symbolID, int collectorCount)
        {
            // Each input mode and symbol gets its own key, so Normal and FreeSpin chest levels are
            // stored apart.
            PlayerPrefs.SetInt($"{baseCollectionKey}_{currentInputMode}_{symbolID}", collectorCount);
        }

        public int GetCollector(SymbolType symbolID) 
        {
            // Returns 0 when nothing has been saved yet for this mode and symbol.
            return PlayerPrefs.GetInt($"{baseCollectionKey}_{currentInputMode}_{symbolID}", 0);
        }
    }
}
