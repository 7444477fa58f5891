/*
 * Animates collectables flying from grid slots to a row of PlayableDirector end positions. Flyers
 * are taken from an idle pool and kept in an active list while they fly. On landing they go back
 * to the pool, the director at their positionIndex plays the collect animation, and
 * EvtAllCollectsFinished fires once no flyer is active. ForceVisualUpdate redraws a saved count by
 * enabling that many static collector objects and aligning both position indexes. Every end
 * director loops the trigger animation when the MG_DiamondsForeverController's transition-in event
 * fires.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Playables;

namespace Games.RTR2._Scripts.Grid.Collect
{
    public class RTR_CollectorVisualController : MonoBehaviour
    {
        [SerializeField] MG_DiamondsForeverController strikeItRichController;
        [SerializeField] PlayableDirector[] finalPositions;
        [SerializeField] PlayableAsset vaultCollectAnimation;
        [SerializeField] PlayableAsset vaultTriggerAnimation;
        /// <summary>
        /// Index into finalPositions used as the fly target; MoveCollectable advances it after the
        /// flight starts.
        /// </summary>
        private int nextAvailableFinalPosition;
        /// <summary>
        /// Index handed to SetupFly for each flyer; StartTrailMovement advances it.
        /// </summary>
        private int nextEmptyFinalPosition;
        [SerializeField] protected List<GameObject> collectors;
        [SerializeField] private List<RTR_FlyingCollector> flyingCollectables;

        [Header("Scales")]
        private Vector3 towerScale = Vector3.one * 0.6f;

        protected List<RTR_FlyingCollector> idleCollectables;
        protected List<RTR_FlyingCollector> activeCollectables;

        public const float CollectMovementDuration = 1f;

        public event Action OnCollectTriggerStarted;
        public virtual event Action EvtSlotCollectFinished;
        public virtual event Action EvtAllCollectsFinished;
        public virtual event Action EvtOnOilFilled;
        public event Action OnStartSlotCollectEvent;

        private RTR_FlyingCollector currentCollectable;
        private Tween collectorMovement;
        private Tween collectorScale;

        protected virtual void Awake()
        {
            Initialize();
        }

        private void Start()
        {
            Singleton<AbstractGameController>.Instance.OnBonusTransitionInEnd += GameController_OnBonusTransitionInEnd;
            strikeItRichController.OnTransitionInStartEvent += TriggerVaults;
        }

        private void OnDestroy()
        {
            Singleton<AbstractGameController>.Instance.OnBonusTransitionInEnd -= GameController_OnBonusTransitionInEnd;
            strikeItRichController.OnTransitionInStartEvent -= TriggerVaults;
        }

        private void GameController_OnBonusTransitionInEnd(BonusBase bonus)
        {
            // Only the bonus at index 2 of the game controller's BonusList clears the visual
            // count.
            if (bonus != Singleton<AbstractGameController>.InstanceAs<RTR_GameController>().BonusList[2])
                return;

            ForceVisualUpdate(0);
        }

        private void Initialize()
        {
            activeCollectables = new List<RTR_FlyingCollector>();
            // Copies the serialized list, so moving flyers between pools leaves flyingCollectables
            // unchanged.
            idleCollectables = new List<RTR_FlyingCollector>(flyingCollectables);
        }

        public void CollectTriggerStarted()
        {
            OnCollectTriggerStarted?.Invoke();
        }

        public virtual void MoveCollectable(AbstractGridSlot slot)
        {
            // With no idle flyer the request is dropped: nothing flies and no finish events come
            // from it.
            if (idleCollectables.Count <= 0)
                return;

            currentCollectable = idleCollectables[0];

            // Scale and rotation are reset before reuse, since a pooled flyer may hold values from
            // earlier tweens.
            currentCollectable.transform.localScale = Vector3.one;
            currentCollectable.transform.localRotation = Quaternion.identity;

            idleCollectables.Remove(currentCollectable);
            activeCollectables.Add(currentCollectable);

            currentCollectable.transform.position = slot.transform.position;
            currentCollectable.gameObject.SetActive(true);

            StartTrailMovement(currentCollectable);
            nextAvailableFinalPosition++;
        }

        private void OnCollectableMoveFinish(RTR_FlyingCollector collectable)
        {
            // Unsubscribes first, because pooled flyers are reused and StartTrailMovement
            // subscribes again on each flight.
            collectable.OnEndFlyEvent -= OnCollectableMoveFinish;

            collectorMovement = null;
            collectorScale = null;

            EvtSlotCollectFinished?.Invoke();

            activeCollectables.Remove(collectable);
            idleCollectables.Add(collectable);

            collectable.gameObject.SetActive(false);
            collectable.transform.localScale = Vector3.one;
            // The flyer's positionIndex picks which end director is shown and played.
            finalPositions[collectable.positionIndex].gameObject.SetActive(true);

            finalPositions[collectable.positionIndex].Play(vaultCollectAnimation, DirectorWrapMode.None);

            // With two flyers out, the first landing leaves one active and fires nothing; the
            // second landing fires EvtAllCollectsFinished.
            if (activeCollectables.Count <= 0)
            {
                EvtAllCollectsFinished?.Invoke();
            }
        }

        protected virtual void StartTrailMovement(RTR_FlyingCollector currentCollector)
        {
            currentCollector.OnEndFlyEvent += OnCollectableMoveFinish;

            currentCollector.SetupFly(nextEmptyFinalPosition);
            // The tween handles are kept in fields that OnCollectableMoveFinish clears.
            collectorMovement = currentCollector.Fly(finalPositions[nextAvailableFinalPosition].transform, CollectMovementDuration);
            collectorScale = currentCollector.Scale(towerScale, CollectMovementDuration);

            nextEmptyFinalPosition++;

            OnStartSlotCollectEvent?.Invoke();
        }

        public void ForceVisualUpdate(int collectorProgress)
        {
            ResetCollector();

            // Enables the first collectorProgress static collectors, so 3 turns on entries 0 to 2;
            // ResetCollector has already disabled all of them.
            for (int i = 0; i < collectorProgress; i++)
            {
                collectors[i].SetActive(true);
            }

            nextAvailableFinalPosition = collectorProgress;
            nextEmptyFinalPosition = collectorProgress;
        }

        protected void ResetCollector(bool b = false)
        {
            // Rebuilds the idle pool from the full serialized list and empties the active list, so
            // any flyer still in the air is no longer tracked.
            idleCollectables = new List<RTR_FlyingCollector>(flyingCollectables);
            activeCollectables.Clear();

            for (int i = 0; i < collectors.Count; i++)
            {
                collectors[i].SetActive(false);
            }
        }

        private void TriggerVaults()
        {
            for (int i = 0; i < finalPositions.Length; i++)
            {
                finalPositions[i].Play(vaultTriggerAnimation, DirectorWrapMode.Loop);
            }
        }
    }
}
