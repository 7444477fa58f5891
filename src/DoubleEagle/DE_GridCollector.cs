/*
 * Runs the base-game grid collector with five collector places: each collected slot sends a trail
 * to a free place, where a coin sprite appears. Collector state is saved and restored through a
 * StatePrefsController created in Start, and OnGameReady redraws the sprites from that saved
 * state. ProcessCollectorState turns the chosen slots into Can symbols, while the skipping variant
 * leaves the symbols unchanged. The collector bonus hides each coin sprite as its coin leaves the
 * collector, and ResetCollectorState clears the count and, if asked, every sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuavoVia.Easing;
using UnityEngine;
using _Core._Scripts.Utility;

namespace DoubleEagle
{
    public class DE_GridCollector : GridCollectorManager<DE_GridCollectorState, DE_GameController, DE_GridSlotBase>
    {
        /// <summary>
        /// The collector capacity comes from DE_GridCollectorState.AMOUNT, so both classes agree on
        /// five places.
        /// </summary>
        public override int CollectorAmount => DE_GridCollectorState.AMOUNT;

        public override float CollectIntevalTime => collectInterval;
        protected override string StatePrefixName => "DE_BaseGameGridCollector";

        [SerializeField] private DE_CollectItem[] collects;
        [SerializeField] private float collectInterval = 0.25f;
        [SerializeField] private float collectDuration = 0.25f;
        [SerializeField] private AnimationCurve positionCollectCurve;
        [SerializeField] private AnimationCurve scaleCollectCurve;
        [SerializeField] private DE_CollectorTrailManager trailManager;

        private PlayDescriptor coinCollectAnimDescriptor =
            new PlayDescriptor("collectorcoin", "collect", 1, 0, false, 0, 0, false);

        private PlayDescriptor coinPopupAnimDescriptor =
            new PlayDescriptor("collectorcoin", "popup", 1, 0, false, 0, 0, false);
        [SerializeField] private CustomAudioClip coinCollectSfx;

        public bool testCollector;
        public bool forceResetCollectorState;

        private TransformUtility.TransformData defaultTransformData;
        
        public event Action<DE_GridCollector> OnSingleCollectAnimationStartEvent;

        public List<DE_GridSlotBase> SlotsToCollect { get => slotsToCollect; }
    
        protected override void Start()
        {
            base.Start();

            // The first bonus is assumed to be a DE_CollectorBonus; each coin leaving that bonus
            // hides the sprite at the index it reports.
            Singleton<AbstractGameController>.InstanceAs<DE_GameController>().bonuses[0].As<DE_CollectorBonus>()
                                        .OnSingleCoinLeavesCollectorEvent += ResetSingleCollectorVisualState;
            
            // The saved-state key is the prefix followed by "Collector", giving
            // "DE_BaseGameGridCollectorCollector".
            statePrefsController = new StatePrefsController<DE_GridCollectorState>(gameController, StatePrefixName + "Collector");
            statePrefsController.OnStateChanged += OnCollectorStateChanged;

            // The transform is recorded once, at start, into defaultTransformData.
            TransformUtility.SaveTransformData(transform, out defaultTransformData);
        }

        private void OnDestroy()
        {
        }

        protected override void OnGameReady()
        {
            // Applying the stored state when the game is ready restores the collected sprites from
            // the saved state.
            OnCollectorStateChanged(statePrefsController.CurrentState);
        }

        protected override void ResetCollectorVisualState()
        {
            if (collects == null || collects.Length == 0)
                return;
            for (int i = 0; i < collects.Length; i++)
            {
                collects[i].sprite.gameObject.SetActive(false);
            }
        }
        
        private void ResetSingleCollectorVisualState(int index)
        {
            if (collects == null || collects.Length == 0)
                return;
            collects[index].sprite.gameObject.SetActive(false);
        }

        protected override void SetVisualCollectorState(int collectorIndex, bool collected)
        {
            if (collects == null || collects.Length == 0)
                return;

            var collect = collects[collectorIndex];
            
            collect.sprite.SetAlpha(1f);
            
            // The sprite is snapped to the place's position and then given a zero local position,
            // so it ends at its parent's origin.
            collect.sprite.gameObject.SetActive(collected);
            collect.sprite.transform.position = collect.slot.position;
            collect.sprite.transform.localPosition = Vector3.zero;

            if (collected)
            {
                collect.animationController.SetAnimation(
                    new PlayDescriptor("collectorcoin", "idle", 1f, 0, false, 0));
                
                // Using the curve's value at 1 gives the same scale a sprite has at the end of a
                // trail, so restored and freshly collected coins look the same.
                collect.sprite.transform.localScale =
                    Vector3.LerpUnclamped(Vector3.zero, Vector3.one, scaleCollectCurve.Evaluate(1f));
            }
        }

        protected override IEnumerator SingleCollect(DE_GridSlotBase slot, int collectorCollectIndex)
        {
            var collect = collects[collectorCollectIndex];
            
            OnSingleCollectAnimationStartEvent?.Invoke(this);
            
            slot.SlotSymbol.As<DE_GridSlotSymbol>().PlayAnimation(new IDDescriptor("fade"));
            coinCollectSfx.Play();
            // The coin sprite at the target place appears only in the trail's end callback, after
            // the trail has arrived.
            yield return trailManager.StartTrail(slot.transform.position, collect.slot.position, trail =>
            {
                collect.sprite.gameObject.SetActive(true);
                collect.animationController.SetAnimation(
                    new PlayDescriptor("collectorcoin", "idle", 1f, 0, false, 0));
            });
        }

        protected override IEnumerator OnBeforeCollectStart()
        {
            AbstractGameLayout.Instance.cabinetLightController.Play("ItemCollect");

            // The cabinet lights play "ItemCollect" and collecting waits one second before it
            // starts.
            yield return WaitForSecondsCustom.Get(1f);
        }

        protected override IEnumerator OnAfterCollectEnd()
        {
            yield return WaitForSecondsCustom.Get(0.5f);

            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("BaseGame_Idle");
            
            // After the lights return to idle, a game recall labelled "Collected coins" is taken.
            Singleton<AbstractGameController>.Instance.TakeGameRecall("Collected coins");

            if (ActiveCollectorsCount >= CollectorAmount)
            {
                for (int i = 0; i < collects.Length; i++)
                {

                }
            }
        }

        public override void ProcessCollectorState(List<DE_GridSlotBase> possibleCollectorSlots, bool collectAll)
        {
            base.ProcessCollectorState(possibleCollectorSlots, collectAll);
            
            for (int i = 0; i < slotsToCollect.Count; i++)
            {
                // After the base class picks the slots, each one is changed to a Can symbol.
                slotsToCollect[i].SetSymbol(SymbolType.Can);
            }
        }

        public void ProcessSkippingCollectorState(List<DE_GridSlotBase> possibleCollectorSlots, bool collectAll)
        {
            base.ProcessCollectorState(possibleCollectorSlots, collectAll);
        }

        public void ResetCollectorState(bool resetVisualState)
        {
            // The state is saved before ActiveCollectorsCount is set to zero.
            SaveCollectorState(true);
            ActiveCollectorsCount = 0;
            if (resetVisualState) 
                ResetCollectorVisualState();
        }
        
        public void TurnOffSlotsGlow()
        {
            for (int i = 0; i < collects.Length; i++)
            {
            }
        }

        public void Skip()
        {
            trailManager.HideTrails();
        }
    }

    [Serializable]
    public class DE_GridCollectorState : CollectorState
    {
        public override int amount => AMOUNT;

        /// <summary>
        /// Five collector places, shared by the state and by CollectorAmount.
        /// </summary>
        public const int AMOUNT = 5;
    }
}
