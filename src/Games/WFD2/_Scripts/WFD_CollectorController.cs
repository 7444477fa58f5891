/*
 * Collector logic built on the generic collector base. It scans the 5-column grid for its symbol,
 * asks the visual controller to animate each match with a staggered delay, and saves the chest
 * level through the collectables manager. The visual controller reports back in two ways: per
 * finished coordinate, which raises EvtUpdateFinished once no queued coordinates remain, and at
 * the end of each collect step, which saves progress. On scene load the saved level is read back
 * and shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts;
using _Core._Scripts.Utility;
using UnityEngine;

namespace Games.WFD2._Scripts
{
    [Serializable]
    public class CollectableState
    {
        /// <summary>
        /// Count held in the collector state; in this class it only appears in the debug log.
        /// </summary>
        public int CollectCount;
    }


    public class WFD_CollectorController : AbstractCollectorController<CollectableState>
    {

        #region SerializeFields
        
        [SerializeField] protected WFD_ModularGrid modularGrid;
        [SerializeField] protected WFD_CollectorVisualController visualCollectorController;
        [SerializeField] protected WFD_CollectablesManager persistenceManager;
        [SerializeField] protected CustomAudioClip collectSfx;
        [SerializeField] protected SymbolType collectorSymbolType;

        #endregion


        /// <summary>
        /// Coordinates queued by SetProgress that still await a finished visual collect.
        /// </summary>
        private readonly List<Vector2Int> coordinatesToCollect = new List<Vector2Int>(5);
        
        public SymbolType CollectorSymbolType => collectorSymbolType;
        
        public event Action EvtUpdateFinished;
        
        private static readonly com.telbeno.common.log.ILog log = com.telbeno.common.log.LoggerFactory.getLogger(typeof(WFD_CollectorController));
        
        #region Collecting Flow
        
        protected override void Start()
        {
            base.Start();
            visualCollectorController.EvtCollectFinished += OnVisualCollectFinished;
            // Two separate visual events: per-coordinate completion feeds the pending list, and
            // the end of each collect step triggers a save.
            visualCollectorController.OnCollectFinished += SaveProgress;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            visualCollectorController.EvtCollectFinished -= OnVisualCollectFinished;
            visualCollectorController.OnCollectFinished -= SaveProgress;
        }

        private void SaveProgress()
        {
            // Saves the chest's current animation level, not a coin count, under this collector's
            // symbol.
            persistenceManager.SaveCollector(CollectorSymbolType,visualCollectorController.ChestData.ChestFillIndex);
        }
        
        protected override void OnStateChanged(CollectableState state)
        {
            log.DEBUG(GameLogCategory.Core,$"OnStateChanged Collector count:{state.CollectCount}");
        }

        protected override void OnSceneLoaded()
        {
            UpdateCollector();
        }

        public override int GetProgress(Vector2Int position)
        {
            // Per-slot progress isn't tracked, so every position reads as 0.
            return 0;
        }

        public override void SetProgress(Vector2Int position, int value)
        {
            // Only positive values queue a coordinate; a value of 0 just saves and raises the
            // progress event.
            if (value > 0)
            {
                coordinatesToCollect.Add(position);
            }
            SaveCollectorsState();
            InvokeProgressUpdatedEvent();
        }
        public IEnumerator StartCollect(Action onFinishedCollection)
        {
            // One-shot handler that unsubscribes itself before calling the caller's action.
            Action callback = null;
            callback = () =>
                {
                    EvtUpdateFinished -= callback;
                    onFinishedCollection?.Invoke();
                };
            EvtUpdateFinished += callback;

            int collectingCount = 0;
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                var slot = (WFD_GridSlot)modularGrid.Slots[i];

                if (slot.Symbol == collectorSymbolType)
                {
                    var coordinates = GetCoord(i);
                    // ++collectingCount-1 passes the 0-based order of this match (0, 1, 2…), so
                    // the visual layer can stagger the starts.
                    visualCollectorController.CollectSlot(slot, coordinates, ++collectingCount-1);
                    collectSfx.Play();
                    // Waits 1.5 s after each match only, so slots without the symbol cost no time.
                    yield return YieldInstructionUtility.RequestWaitForSeconds(1.5f);
                }
            }

            // With no matches no visual event will arrive, so the callback runs directly.
            if (collectingCount <= 0)
            {
                callback();
            }
            yield return null;
        }

        /// <summary>
        /// Same scan as StartCollect but for any symbol, with a shorter 1.25 s gap and no
        /// completion callback.
        /// </summary>
        public IEnumerator StartCollectCombined(SymbolType symbolToCheck)
        {
            int collectingCount = 0;
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                var slot = (WFD_GridSlot)modularGrid.Slots[i];

                if (slot.Symbol == symbolToCheck)
                {
                    var coordinates = GetCoord(i);
                    visualCollectorController.CollectSlot(slot, coordinates, ++collectingCount-1);
                    collectSfx.Play();
                    yield return YieldInstructionUtility.RequestWaitForSeconds(1.25f);
                }
            }
            yield return null;
        }

        #endregion
        
        #region Utilities
        
        protected int GetIndex(Vector2Int coords, int horizontalBounds)
        {
            // Row-major index: coords (2,1) with width 5 give 2 + 1*5 = 7.
            return coords.x + (coords.y * horizontalBounds);
        }

        protected Vector2Int GetCoord(int index)
        {
            // Inverse mapping with the width fixed at 5: index 7 gives (7 % 5, 7 / 5) = (2,1).
            return new Vector2Int(index % 5, index / 5);
        }

        #endregion
        
        #region Visual Callbacks

        //COLLECT CALLBACKS
        private void OnVisualCollectFinished(Vector2Int coordinates)
        {
            // List.Remove ignores coordinates that were never queued, so when nothing was queued
            // the first finished coordinate raises EvtUpdateFinished.
            coordinatesToCollect.Remove(coordinates);
            if (coordinatesToCollect.Count > 0) return;
            EvtUpdateFinished?.Invoke();
        }

        #endregion

        public void ResetCollector()
        {
            // A value of 0 queues nothing; it only saves and raises the progress event, and then
            // the finish event fires directly.
            SetProgress(Vector2Int.zero, 0);
            EvtUpdateFinished?.Invoke();
        }
        public void UpdateCollector()
        {
            // Loads the level saved for the current input mode, or 0 if none, and shows that
            // level's chest idle.
            var savedChestFillIndex = persistenceManager.GetCollector(CollectorSymbolType);
            visualCollectorController.UpdateCollectorState(savedChestFillIndex);
        }
    }
}
