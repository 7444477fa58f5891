/*
 * Concrete collector for one symbol type that keeps its count in ELNEVIA_CollectablesManager
 * instead of the base prefs state. StartCollect walks the grid and hands each slot holding the
 * checked symbol to the visual controller, one interval apart, then saves the chest fill index.
 * SetProgress queues positions and OnVisualCollectFinished removes them as animations finish.
 * EvtUpdateFinished fires once the queue is empty, and on scene load the visual state is restored
 * from the stored count.
 */
using _Core._Scripts.Utility;
using com.telbeno.common.log;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace ELNEVIA
{
    [Serializable]
    public class CollectableState
    {
        public int CollectCount;
    }

    public class ELNEVIA_CollectorController : ELNEVIA_AbstractCollectorController<CollectableState>
    {
        [SerializeField]
        protected ELNEVIA_Grid modularGrid;

        [SerializeField] 
        protected ELNEVIA_CollectorVisualController visualCollectorController;

        [SerializeField] 
        protected ELNEVIA_CollectablesManager persistenceManager;

        [SerializeField]
        protected float collectInterval;

        public event Action EvtUpdateFinished;

        [SerializeField]
        protected SymbolType collectorSymbolType;

        public SymbolType CollectorSymbolType => collectorSymbolType;

        protected override void Start()
        {
            base.Start();

            visualCollectorController.EvtCollectFinished += OnVisualCollectFinished;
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
            persistenceManager.SaveCollector(CollectorSymbolType, visualCollectorController.ChestData.ChestFillIndex);
        }

        protected override void OnStateChanged(CollectableState state)
        {
            log.DEBUG(GameLogCategory.SERIALIZATION, $"OnStateChanged Collector count:{state.CollectCount}");
        }

        /// <summary>
        /// Does not call base, so no StatePrefsController is built here and CollectorsState stays
        /// null; the null check in the base OnDestroy covers that.
        /// </summary>
        protected override void OnSceneLoaded()
        {
            UpdateCollector(0);
        }

        public override int GetProgress(Vector2Int position)
        {
            return 0;
        }

        public override void SetProgress(Vector2Int position, int value)
        {
            // A zero or negative value queues nothing but still saves and raises the progress
            // event; ResetCollector relies on this by passing 0.
            if (value > 0)
            {
                coordinatesToCollect.Add(position);
            }

            SaveCollectorsState();
            InvokeProgressUpdatedEvent();
        }

        /// <summary>
        /// Positions waiting for a finished visual collect. Duplicates are allowed, and each copy
        /// needs its own finish before it is removed.
        /// </summary>
        private readonly List<Vector2Int> coordinatesToCollect = new List<Vector2Int>(5);

        public IEnumerator StartCollect(SymbolType symbolToCheck)
        {
            int collectingCount = 0;

            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                ELNEVIA_GridSlot slot = (ELNEVIA_GridSlot)modularGrid.Slots[i];

                if (slot.Symbol == symbolToCheck)
                {
                    Vector2Int slotCoordinates = GetCoord(i);
                    collectingCount++;
                    // The third argument is the zero-based order among matched slots, so the first
                    // match passes 0 and the second passes 1.
                    visualCollectorController.CollectSlot(slot, slotCoordinates, collectingCount - 1);
                    yield return YieldInstructionUtility.RequestWaitForSeconds(collectInterval);
                }
            }

            persistenceManager.SaveCollector(CollectorSymbolType, visualCollectorController.ChestData.ChestFillIndex);
            yield return null;
        }
        

        static readonly ILog log = LoggerFactory.getLogger(typeof(ELNEVIA_CollectorController));

        protected int GetIndex(Vector2Int coords, int horizontalBounds)
        {
            return coords.x + (coords.y * horizontalBounds);
        }

        protected Vector2Int GetCoord(int index)
        {
            // Converts a row-major index to coordinates on a five-wide grid, so index 7 gives (2,
            // 1). GetIndex with a width of 5 maps (2, 1) back to 7.
            return new Vector2Int(index % 5, index / 5);
        }

        private void OnVisualCollectFinished(Vector2Int coordinates)
        {
            // Removing coordinates that are not in the list changes nothing, but the count check
            // below still runs, so the event fires whenever the list ends up empty.
            coordinatesToCollect.Remove(coordinates);

            if (coordinatesToCollect.Count > 0)
            {
                return;
            }

            EvtUpdateFinished?.Invoke();
        }

        public void ResetCollector()
        {
            SetProgress(Vector2Int.zero, 0);
            // Raised here directly because SetProgress with 0 queues nothing, so no visual finish
            // would ever empty the list.
            EvtUpdateFinished?.Invoke();
        }

        public void UpdateCollector(int wager)
        {
            int currentCollectCount = persistenceManager.GetCollector(CollectorSymbolType);
            visualCollectorController.UpdateCollectorState(currentCollectCount);
        }
    }
}
