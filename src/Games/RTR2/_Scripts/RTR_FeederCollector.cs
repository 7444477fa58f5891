/*
 * Keeps three collector meters (diamond, TNT and gold bag) in step with saved counts and advances
 * them as grid slots are collected. Callers queue slots with AddSlotToCollect and then run
 * CollectSlot as a coroutine. For each queued slot it plays a zap animation and waits for it. It
 * then lights the next meter item, increments the matching counter, wraps it to zero at five and
 * saves it through the persistence manager. Wager and input-mode changes, the load-screen fade and
 * the game-ready event reload all three counts from persistence and redraw the meters, so the
 * fields here are a cache of saved state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Games.RTR2._Scripts.Grid;
using Games.RTR2._Scripts.Managers;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Games.RTR2._Scripts
{
    public class RTR_FeederCollector : MonoBehaviour
    {
        [SerializeField]
        RTR_Grid grid;
        [SerializeField]
        RTR_PersistenceMeter coinPersistenceMeter;
        [SerializeField]
        RTR_PersistenceMeter tntPersistenceMeter;
        [SerializeField]
        RTR_PersistenceMeter diamondPersistenceMeter;
        [SerializeField]
        Sprite tntBox;
        [SerializeField]
        Sprite diamond;
        [SerializeField]
        Sprite goldBag;

        [SerializeField]
        float flyingAnimDuration = 0.2f;

        /// <summary>
        /// After each collection step the counters stay in 0 to MaxFeederCount - 1, and each is
        /// also the index of the next meter item to light.
        /// </summary>
        int                       coinCount;
        int                       tntCount;
        int                       diamondCount;
        const int                 MaxFeederCount        = 5;
        const string              DIAMOND_ANIM_ID       = "Blue";
        const string              TNT_ANIM_ID           = "yellow";
        const string              GOLD_BAG_ANIM_ID      = "purple";
        const string              COMMON_ANIM_ID        = "Zap";
        const float               BOUNCE_DURATION       = 0.8f;
        /// <summary>
        /// Filled by AddSlotToCollect and emptied at the end of CollectSlot.
        /// </summary>
        List<SlotData>            currentSlotsToCollect = new List<SlotData>();
        [SerializeField]
        SkeletonAnimation         zapAnimations = default;
        [SerializeField]
        GameController             gameController;
        [SerializeField]
        MG_PersistenceManager persistenceManager;

        public bool IsExecutingCollect { get; internal set; }

        void Start()
        {
            gameController.OnInputModeChangedEvent += HandleInputUpdate;
            gameController.OnWagerChangeEvent      += HandleWagerUpdate;
            SceneLoader.OnLoadScreenFadeStartEvent += UpdateCollectionStates;
            gameController.OnGameReadyEvent        += UpdateCollectionStates;
        }

        void OnDestroy()
        {
            gameController.OnInputModeChangedEvent -= HandleInputUpdate;
            gameController.OnWagerChangeEvent      -= HandleWagerUpdate;
            SceneLoader.OnLoadScreenFadeStartEvent -= UpdateCollectionStates;
            gameController.OnGameReadyEvent        -= UpdateCollectionStates;
        }

        /// <summary>
        /// The persistence manager handles the change before UpdateCollectionStates, so the reload
        /// reads the counts as they are after that handling.
        /// </summary>
        public void HandleWagerUpdate(int wager)
        {
            persistenceManager.HandleWagerUpdate(wager);
            UpdateCollectionStates();
        }

        public void HandleInputUpdate(InputMode input)
        {
            persistenceManager.HandleInputUpdate(input);
            UpdateCollectionStates();
        }

        /// <summary>
        /// Slots are collected in the order they are added, and a slot added twice is collected
        /// twice.
        /// </summary>
        public void AddSlotToCollect(int slotIndex, RTR_GridSlot gridSlot)
        {
            SlotData newSlot = new SlotData() { slotIndex = slotIndex, gridSlot = gridSlot };
            currentSlotsToCollect.Add(newSlot);
        }

        struct SlotData
        {
            public int         slotIndex;
            public RTR_GridSlot gridSlot;
        }

        /// <summary>
        /// The queue must not be added to while this coroutine runs, because changing a List during
        /// foreach throws InvalidOperationException. A slot with none of the three symbols only
        /// gets its trigger animation and adds no wait.
        /// </summary>
        public IEnumerator CollectSlot()
        {
            foreach (SlotData slot in currentSlotsToCollect)
            {
                slot.gridSlot.TriggerAnimation();

                if (slot.gridSlot.Symbol == SymbolType.DIAMOND)
                {
                    ResetZapAnimation();
                    // Animation names use a 1-based slot number, so slot index 0 plays
                    // "Zap_Blue_1".
                    string diamondAnimName = $"Zap_Blue_{slot.slotIndex + 1}";
                    zapAnimations.state.SetAnimation(0, diamondAnimName, false);
                    
                    // we need to await this so we don't play the sfx wit the users voice accent, we play the level up sfx with
                    // the spine animation end
                    Singleton<SoundManager>.Instance.PlaySingle($"DFR2_feeder_win");
                    yield return new WaitForSpineAnimationComplete(zapAnimations.state.GetCurrent(0));
                    // The level-up sound is numbered from the count before the increment. With
                    // diamondCount 2 it plays "..._levelup_3", lights item 2 (the third) and moves
                    // the count to 3.
                    Singleton<SoundManager>.Instance.PlaySingle($"DFR2_collector_meter1_levelup_{diamondCount + 1}");
                    zapAnimations.state.ClearTrack(0);
                    diamondPersistenceMeter.ShowItem(diamondCount);
                    diamondCount++;
                    // Example: at count 4 the fifth item is lit, the count becomes 5 and wraps to
                    // 0, and 0 is saved, so the next meter reload shows the meter empty.
                    if (diamondCount >= MaxFeederCount) diamondCount = 0;
                    persistenceManager.SaveCollector(SymbolType.DIAMOND, diamondCount);
                    // The pause lets the meter's cart bounce play before the next slot starts.
                    yield return new WaitForSeconds(BOUNCE_DURATION);
                }

                if (slot.gridSlot.Symbol == SymbolType.TNT)
                {
                    ResetZapAnimation();
                    string tntAnimName = $"Zap_yellow_{slot.slotIndex + 1}";
                    zapAnimations.state.SetAnimation(0, tntAnimName, false);
                    
                    // we need to await this so we don't play the sfx wit the users voice accent, we play the level up sfx with
                    // the spine animation end 
                    Singleton<SoundManager>.Instance.PlaySingle($"DFR2_scatter_win");
                    yield return new WaitForSpineAnimationComplete(zapAnimations.state.GetCurrent(0));
                    Singleton<SoundManager>.Instance.PlaySingle($"DFR2_collector_meter2_levelup_{tntCount + 1}");
                    zapAnimations.state.ClearTrack(0);
                    tntPersistenceMeter.ShowItem(tntCount);
                    tntCount++;
                    if (tntCount >= MaxFeederCount) tntCount = 0;
                    persistenceManager.SaveCollector(SymbolType.TNT, tntCount);
                    yield return new WaitForSeconds(BOUNCE_DURATION);
                }

                if (slot.gridSlot.Symbol == SymbolType.GOLD_BAG)
                {
                    ResetZapAnimation();
                    string goldAnimName = $"Zap_purple_{slot.slotIndex + 1}";
                    zapAnimations.state.SetAnimation(0, goldAnimName, false);
                    
                    // we need to await this so we don't play the sfx wit the users voice accent, we play the level up sfx with
                    // the spine animation end
                    Singleton<SoundManager>.Instance.PlaySingle($"DFR2_special_symbol_land");
                    yield return new WaitForSpineAnimationComplete(zapAnimations.state.GetCurrent(0));
                    Singleton<SoundManager>.Instance.PlaySingle($"DFR2_collector_meter3_levelup_{coinCount + 1}");
                    zapAnimations.state.ClearTrack(0);
                    coinPersistenceMeter.ShowItem(coinCount);
                    coinCount++;
                    if (coinCount >= MaxFeederCount) coinCount = 0;
                    persistenceManager.SaveCollector(SymbolType.GOLD_BAG, coinCount);
                    yield return new WaitForSeconds(BOUNCE_DURATION);
                }
            }

            currentSlotsToCollect.Clear();
            // Each branch has already wrapped its counter, so this is a second check that keeps
            // all three below MaxFeederCount.
            ResetCounters();
        }

        /// <summary>
        /// Clears track 0 and resets the bones so each zap starts from the setup pose rather than
        /// from the previous zap's last pose.
        /// </summary>
        void ResetZapAnimation()
        {
            zapAnimations.state.SetEmptyAnimations(0);
            zapAnimations.skeleton.SetBonesToSetupPose();
        }

        void ResetCounters()
        {
            if (coinCount    >= MaxFeederCount) coinCount    = 0;
            if (tntCount     >= MaxFeederCount) tntCount     = 0;
            if (diamondCount >= MaxFeederCount) diamondCount = 0;
        }

        /// <summary>
        /// The argument is matched against the enum member names, so only "DIAMOND", "TNT" or
        /// "GOLD_BAG" match exactly; any other string returns 0.
        /// </summary>
        internal int GetFeederCount(string symbolType)
        {
            if (symbolType == SymbolType.DIAMOND.ToString())   return diamondCount;
            if (symbolType == SymbolType.TNT.ToString())       return tntCount;
            if (symbolType == SymbolType.GOLD_BAG.ToString()) return coinCount;

            return 0;
        }

        /// <summary>
        /// Overwrites the in-memory counts with the saved ones, then redraws each meter to match.
        /// </summary>
        void UpdateCollectionStates()
        {
            diamondCount = persistenceManager.GetCollector(SymbolType.DIAMOND);
            tntCount     = persistenceManager.GetCollector(SymbolType.TNT);
            coinCount    = persistenceManager.GetCollector(SymbolType.GOLD_BAG);
            diamondPersistenceMeter.UpdateState(diamondCount);
            tntPersistenceMeter.UpdateState(tntCount);
            coinPersistenceMeter.UpdateState(coinCount);
        }
    }
}
