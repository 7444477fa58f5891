/*
 * Queues grid slots for collection and handles them one at a time. Each queued slot gets its
 * trigger animation and trajectory sound. After a 0.8 second real-time wait, the visual controller
 * flies a collectable from that slot, and only then does the next queued slot start. Visual
 * controller events come back out as the landing sound and as EvtAllVisualCollectsFinished. The
 * collect count lives in a prefs-backed state that is created on the game-ready event, so
 * GetProgress, SetProgress and ResetProgress need that event to have fired first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using com.telbeno.common.log;
using DG.Tweening;
using UnityEngine;

namespace Games.RTR2._Scripts.Grid.Collect
{
    public class RTR_CollectorController : MonoBehaviour
    {
        [field: SerializeField] public SymbolType CollectorSymbolType { get; private set; }
        [field: SerializeField] public RTR_CollectorVisualController collectorVisualController { get; private set; }
        [field: SerializeField] public int MaxCollect { get; private set; } = 5;

        /// <summary>
        /// Key passed to the prefs-backed state that OnGameReady creates.
        /// </summary>
        [SerializeField] protected string prefsSaveName = "RTR_CollectCount";

        public event Action EvtOnSetProgressEnd;
        public event Action EvtAllCurrentCollectsStarted;
        public event Action EvtAllVisualCollectsFinished;
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(RTR_CollectorController));

        [Header("Audio")]
        [SerializeField] private CustomAudioClip collectorTrajectorySFX;
        [SerializeField] protected CustomAudioClip collectorLandingSFX;
        [SerializeField] protected CustomAudioClip collectorSymbolSFX;

        /// <summary>
        /// Null until OnGameReady runs, and every progress method reads it directly.
        /// </summary>
        private StatePrefsController<CollectableState> collectorsState;

        /// <summary>
        /// First-in, first-out queue of slots waiting for collection; a slot leaves it when its
        /// flight starts, not when it lands.
        /// </summary>
        private List<RTR_GridSlot> currentSlotsToCollect = new List<RTR_GridSlot>();

        public const float DelayBetweenTriggerAndFly = 0.8f;
        private Coroutine collectSlotRoutine;

        /// <summary>
        /// True from the moment a slot is queued until the last queued slot starts to fly; landings
        /// still in progress do not count.
        /// </summary>
        public bool IsExecutingCollect => currentSlotsToCollect.Count > 0;

        private void Start()
        {
            Singleton<AbstractGameController>.Instance.OnGameReadyEvent += OnGameReady;
            collectorVisualController.EvtSlotCollectFinished += PlayCollectLandingSfx;
            collectorVisualController.EvtAllCollectsFinished += OnAllVisualCollectsFinish;
        }

        private void OnDestroy()
        {
            collectorVisualController.EvtSlotCollectFinished -= PlayCollectLandingSfx;
            collectorVisualController.EvtAllCollectsFinished -= OnAllVisualCollectsFinish;

            if (collectSlotRoutine != null)
            {
                StopCoroutine(collectSlotRoutine);
                collectSlotRoutine = null;
            }

            if (collectorsState != null)
            {
                collectorsState.OnStateChanged -= ColumnState_OnStateChanged;
            }

            Singleton<AbstractGameController>.IfInstanceNotNull(gameController =>
            {
                gameController.OnGameReadyEvent -= OnGameReady;
            });
        }

        private void OnGameReady()
        {
            collectorsState = new(Singleton<AbstractGameController>.Instance, prefsSaveName);
            collectorsState.OnStateChanged += ColumnState_OnStateChanged;
            // Runs the handler once directly so the loaded count is applied at once rather than on
            // the next change.
            ColumnState_OnStateChanged(collectorsState.CurrentState);
        }

        public void AddSlotToCollect(RTR_GridSlot slot)
        {
            // Whether the queue was empty decides animateCharacter, so only a slot that starts an
            // empty queue triggers the character; adding A and then B before A flies gives A true
            // and B false.
            bool firstCollect = currentSlotsToCollect.Count == 0;

            currentSlotsToCollect.Add(slot);

            // If a coroutine is already running, the slot just waits in the queue until
            // OnSlotCollectStarted reaches it.
            if (collectSlotRoutine == null)
            {
                RTR_GridSlot targetSlot = currentSlotsToCollect[0];

                collectSlotRoutine = StartCoroutine(CollectSlot(targetSlot, firstCollect,
                    () => { OnSlotCollectStarted(targetSlot); }));
            }
        }

        private void OnSlotCollectStarted(RTR_GridSlot slot)
        {
            // Dequeues the slot and clears the routine handle before the next start, so the null
            // check in AddSlotToCollect sees the chain's real state.
            currentSlotsToCollect.Remove(slot);

            if (collectSlotRoutine != null)
            {
                StopCoroutine(collectSlotRoutine);
                collectSlotRoutine = null;
            }

            // An empty queue ends the chain and raises EvtAllCurrentCollectsStarted; otherwise the
            // head slot starts without the character animation.
            if (currentSlotsToCollect.Count == 0)
            {
                EvtAllCurrentCollectsStarted?.Invoke();
            }
            else
            {
                RTR_GridSlot targetSlot = currentSlotsToCollect[0];

                collectSlotRoutine = StartCoroutine(CollectSlot(targetSlot, false,
                    () => { OnSlotCollectStarted(targetSlot); }));
            }
        }

        private IEnumerator CollectSlot(RTR_GridSlot slot, bool animateCharacter = false, Action callback = null)
        {
            TriggerSingleCollectorSlotAnimation(slot);
            collectorTrajectorySFX?.Play();

            // Uses real time, so time scale changes do not alter the gap between trigger and
            // flight.
            yield return YieldInstructionUtility.RequestWaitForSeconds(DelayBetweenTriggerAndFly, realTime: true);

            collectorVisualController.MoveCollectable(slot);
            if (animateCharacter)
            {
                collectorVisualController.CollectTriggerStarted();
            }

            // The callback runs only after the flight has started, and it advances the queue.
            callback?.Invoke();
        }

        private void PlayCollectLandingSfx()
        {
            collectorLandingSFX?.Play();
        }

        private void OnAllVisualCollectsFinish()
        {
            EvtAllVisualCollectsFinished?.Invoke();
        }

        private void TriggerSingleCollectorSlotAnimation(RTR_GridSlot slot)
        {
            // Only slots holding the collector symbol play the symbol sound and their own trigger;
            // other slots still fly.
            if (slot.Symbol != CollectorSymbolType)
                return;

            collectorSymbolSFX?.Play();
            slot.Trigger();
        }

        #region ColumnsProgress

        private void ColumnState_OnStateChanged(CollectableState state)
        {
            logger.DEBUG(GameLogCategory.COLLECT, "Collector Controller Refresh OnStateChanged");

            // A count at or above MaxCollect wraps to 0 (for example 5 with MaxCollect 5);
            // SetProgress is then called with saveState false, so this step does not save it.
            if (collectorsState.CurrentState.collectCount >= MaxCollect)
            {
                collectorsState.CurrentState.collectCount = 0;
            }

            logger.DEBUG(GameLogCategory.COLLECT,
                $"Collector count:{collectorsState.CurrentState.collectCount}");

            SetProgress(collectorsState.CurrentState.collectCount, false);

            // Redraws from the count, which also rebuilds the visual controller's pool and resets
            // its position indexes.
            collectorVisualController.ForceVisualUpdate(GetProgress());
        }

        public int GetProgress()
        {
            return collectorsState.CurrentState.collectCount;
        }

        /// <summary>
        /// Applies the value without any range check; pass saveState false to change only the
        /// in-memory state.
        /// </summary>
        public void SetProgress(int value, bool saveState = true)
        {
            collectorsState.CurrentState.collectCount = value;
            if (saveState)
            {
                SaveCollectorsState();
            }
        }

        /// <summary>
        /// Visuals are cleared before the zeroed count is saved and EvtOnSetProgressEnd is raised.
        /// </summary>
        public void ResetProgress()
        {
            collectorVisualController.ForceVisualUpdate(0);
            collectorsState.CurrentState.collectCount = 0;
            SaveCollectorsState();
            EvtOnSetProgressEnd?.Invoke();
        }

        private void SaveCollectorsState()
        {
            logger.DEBUG(GameLogCategory.COLLECT,
                $"Save collector. Count:{collectorsState.CurrentState.collectCount}");

            collectorsState.Save();
        }

        #endregion
    }
}
