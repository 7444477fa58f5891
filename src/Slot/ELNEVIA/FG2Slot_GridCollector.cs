/*
 * Drives a row of five collector sprites over the slot grid, with state saved through
 * StatePrefsController. A stored-state change or game start repaints the sprites from the saved
 * state. During a collect, each chosen slot fades its symbol and sends a trail to its collector
 * sprite. The trail's end callback shows that sprite in its idle animation. Before and after a
 * collect, the cabinet lights switch between the item-collect show and the idle show, and the end
 * of a collect records a game recall.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using QuavoVia;
using QuavoVia.Easing;
using UnityEngine;

namespace Slot.ELNEVIA
{
    [Serializable]
    public class FG2Slot_GridCollectorState : CollectorState
    {
        /// <summary>
        /// Fixes the number of collector positions at five for both the state and the manager.
        /// </summary>
        public override int amount => AMOUNT;

        public const int AMOUNT = 5;
    }

    public class FG2Slot_GridCollector : GridCollectorManager<FG2Slot_GridCollectorState, FG2Slot_GameController, FG2Slot_GridSlotBase>
    {
        public List<FG2Slot_GridSlotBase> SlotsToCollect => slotsToCollect;
        
        public override int CollectorAmount => FG2Slot_GridCollectorState.AMOUNT;
        
        public override float CollectIntevalTime => collectInterval;

        public event Action<FG2Slot_GridCollector> OnSingleCollectAnimationStartEvent;

        [SerializeField]
        private FG2Slot_CollectItem[] collects;

        [SerializeField]
        private AnimationCurve positionCollectCurve;

        [SerializeField]
        private AnimationCurve scaleCollectCurve;

        [SerializeField]
        private float collectInterval = 0.25f;

        [SerializeField]
        private float collectDuration = 0.25f;
        
        [SerializeField]
        private FG2Slot_CollectorTrailManager trailManager;
        
        [SerializeField]
        private CustomAudioClip coinCollectSfx;
        
        private PlayDescriptor coinCollectAnimDescriptor = new PlayDescriptor("collectorcoin", "collect");
        private PlayDescriptor coinPopupAnimDescriptor = new PlayDescriptor("collectorcoin", "popup");

        protected override string StatePrefixName => "DE_BaseGameGridCollector";

        public bool testCollector;
        
        public bool forceResetCollectorState;

        private TransformUtility.TransformData defaultTransformData;
        
        protected override void Start()
        {
            base.Start();

            _ = Singleton<AbstractGameController>.InstanceAs<FG2Slot_GameController>().bonuses[0];

            // State is keyed by the prefix plus "Collector", and every later state change is
            // routed to OnCollectorStateChanged.
            statePrefsController = new StatePrefsController<FG2Slot_GridCollectorState>(gameController, $"{StatePrefixName}Collector");
            statePrefsController.OnStateChanged += OnCollectorStateChanged;

            TransformUtility.SaveTransformData(transform, out defaultTransformData);
        }

        protected override void OnGameReady()
        {
            // Replays the current stored state so the sprites match the saved progress once the
            // game is ready.
            OnCollectorStateChanged(statePrefsController.CurrentState);
        }

        protected override void ResetCollectorVisualState()
        {
            if (collects == null || collects.Length == 0) return;

            for (int i = 0; i < collects.Length; i++)
            {
                collects[i].sprite.gameObject.SetActive(false);
            }
        }

        protected override void SetVisualCollectorState(int collectorIndex, bool collected)
        {
            if (collects == null || collects.Length == 0) return;

            // collectorIndex must be within the collects array, since only a null or empty array
            // is guarded.
            var collect = collects[collectorIndex];
            
           
            collect.sprite.SetAlpha(1.0f);

            collect.sprite.gameObject.SetActive(collected);
            collect.sprite.transform.position = collect.slot.position;
            // Setting the local position after the world position leaves the sprite at its
            // parent's origin.
            collect.sprite.transform.localPosition = Vector3.zero;
            
            
            if (collected) {
                collect.animationController.SetAnimation(new PlayDescriptor("collectorcoin",
                    "idle"));
                
                // Evaluating the curve at 1 gives the scale a finished collect ends on, so
                // restored sprites match freshly collected ones.
                collect.sprite.transform.localScale =
                    Vector3.LerpUnclamped(Vector3.zero, Vector3.one, scaleCollectCurve.Evaluate(1.0f));    
            }
        }

        /// <summary>
        /// The collector sprite stays hidden until the trail's end callback, which runs whether the
        /// movement finishes or the manager's timeout cuts it short.
        /// </summary>
        protected override IEnumerator SingleCollect(FG2Slot_GridSlotBase slot, int collectorCollectIndex)
        {
            var collect = collects[collectorCollectIndex];
            
            OnSingleCollectAnimationStartEvent?.Invoke(this);
            
            slot.SlotSymbol.As<FG2Slot_GridSlotSymbol>().PlayAnimation(new IDDescriptor("fade"));
            
            coinCollectSfx.Play();
            yield return trailManager.StartTrail(slot.transform.position, collect.slot.position, trail =>
            {
                collect.sprite.gameObject.SetActive(true);
                
                collect.animationController.SetAnimation(new PlayDescriptor("collectorcoin","idle"));
            });
        }

        protected override IEnumerator OnBeforeCollectStart()
        {
            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("ItemCollect");

            // Holds for one second with the lights running before any single collect starts.
            yield return WaitForSecondsCustom.Get(1.0f, true, false);
        }

        protected override IEnumerator OnAfterCollectEnd()
        {
            yield return WaitForSecondsCustom.Get(0.5f, true, false);
            
            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");
            
            // Records a recall for the collect after a half-second pause and the return to idle
            // lights.
            Singleton<AbstractGameController>.Instance.TakeGameRecall("Collected coins",0);
        }

        public override void ProcessCollectorState(List<FG2Slot_GridSlotBase> possibleCollectorSlots, bool collectAll)
        {
            base.ProcessCollectorState(possibleCollectorSlots, collectAll);

            // After the base pass, every slot in slotsToCollect is switched to the Collector
            // symbol.
            for (int i = 0; i < slotsToCollect.Count; i++)
                slotsToCollect[i].SetSymbol(SymbolType.Collector);
        }
        
        /// <summary>
        /// Same base pass as ProcessCollectorState, but it leaves the slots' symbols unchanged.
        /// </summary>
        public void ProcessSkippingCollectorState(List<FG2Slot_GridSlotBase> possibleCollectorSlots, bool collectAll)
        {
            base.ProcessCollectorState(possibleCollectorSlots, collectAll);
        }
        
        public void ResetCollectorState(bool resetVisualState)
        {
            SaveCollectorState(true);

            // Zeroes the active count after saving, and hides the sprites only when asked.
            ActiveCollectorsCount = 0;

            if (resetVisualState) ResetCollectorVisualState();
        }

        public void Skip()
        {
            // Hides the trails that are in flight, so a skipped collect leaves no moving sprites
            // behind.
            trailManager.HideTrails();
        }
    }
}
