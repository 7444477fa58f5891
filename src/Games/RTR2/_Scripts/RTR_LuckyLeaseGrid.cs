/*
 * Runs the reveal phase of a bonus grid. When the grid enters Reveal with data present, a
 * coroutine hides unlocked symbols and assigns new ones column by column. It announces reels and
 * symbols through events, makes the symbols appear and sets the grid state back to None. Slots
 * holding a firelink symbol are marked blocked after each reveal, so later reveals neither hide
 * nor re-show them. The WaitWhile fields let other coroutines wait for the reveal, appearing or
 * hiding to finish. Skip ends a reveal early, and the other public methods pass values and resets
 * to every slot.
 */
using _Core._Scripts;
using System;
using System.Collections;
using System.Collections.Generic;
using OldModularGrid = Grid.OldModularGrid;
using UnityEngine;
using QuavoVia.Easing;
using TMPro;
using Debug = UnityEngine.Debug;
using _Core._Scripts.Utility;
using Random = UnityEngine.Random;
using Games.RTR2._Scripts;
namespace Games.RTR2._Scripts
{
    public class RTR_LuckyLeaseGrid : MonoBehaviour
    {
        #region FIELDS
        /// <summary>
        /// Kept so Skip can stop a running reveal.
        /// </summary>
        private Coroutine revealRoutine;
        private const float DELAY_BETWEEN_REEL_REVEAL = 0.5f;
        [SerializeField]
        public RTR_LuckyLeaseModularGrid modularGrid;

        public WaitWhile WaitingReveal;
        public WaitWhile WaitSymbolsAppearing;
        public WaitWhile WaitSymbolsHiding;


        [SerializeField] private float luckyLeaseDelay = 1.5f;
        [SerializeField] private RTR_LuckyLeaseController controller;
        /// <summary>
        /// A field rather than a local, so a partial count carries over to the next reveal when the
        /// slot count is not a multiple of 4.
        /// </summary>
        private int symbolCount = 0;
        /// <summary>
        /// Filled during OnReveal and consumed, then cleared, by RevealTheBonus.
        /// </summary>
        List<LuckyLeaseBonusReveal> RevealBonusSlots = new List<LuckyLeaseBonusReveal>();
        public Action<int> OnReelRevealed;
        #endregion
        public event Action LuckyLeaseReelStart;
        public event Action<int, SymbolType, RTR_LuckyLeaseGridSlot> LuckyLeaseRevealSymbolData;
        #region UNITY_CALLBACKS
        protected void Start()
        {
            // Completes once the state is None, which OnReveal sets at its end and Skip sets at
            // once.
            WaitingReveal = new WaitWhile(() => modularGrid.CurrentState != OldModularGrid.GridState.None);

            WaitSymbolsAppearing = new WaitWhile(
                () =>
                {
                    for (var i = 0; i < modularGrid.Slots.Count; i++)
                    {
                        if (modularGrid.Slots[i].isAppearing)
                            return true;
                    }

                    return false;
                }
            );

            WaitSymbolsHiding = new WaitWhile(
                () =>
                {
                    for (var i = 0; i < modularGrid.Slots.Count; i++)
                    {
                        if (modularGrid.Slots[i].isHiding)
                            return true;
                    }

                    return false;
                }
            );

            // The handler is attached only when a grid is assigned, but the WaitWhile lambdas
            // above read modularGrid whenever they are polled.
            if (modularGrid)
            {
                modularGrid.EvtStateChanged += OnGridStateChanged;
            }
        }

        private void OnDestroy()
        {
            if (modularGrid)
            {
                modularGrid.EvtStateChanged -= OnGridStateChanged;
            }
        }

        #endregion

        #region CALLBACKS

        void OnGridStateChanged(OldModularGrid.GridState currentState, OldModularGrid.GridState lastState)
        {
            // A state change with no current data is ignored, so a Reveal without data starts no
            // coroutine and leaves the state as it is.
            if (modularGrid.currentData == null)
            {
                return;

            }
            if (currentState == OldModularGrid.GridState.Reveal)
            {

                revealRoutine = StartCoroutine(OnReveal());
                // The coroutine runs up to its first yield before this line, so listeners see the
                // slots already told to hide.
                LuckyLeaseReelStart?.Invoke();
            }
        }
        #endregion

        #region COROUTINES

        private IEnumerator OnReveal()
        {
            RevealBonusSlots.Clear();
            Hide();
            // New symbols are assigned only after no slot is still hiding.
            yield return WaitSymbolsHiding;
            modularGrid.InvokeRevealSymbolsInStartedEvent();
            Singleton<SoundManager>.Instance.PlaySingle("DFR2_bonus_reel_spin");
            int loopIndexX = 0;
            for (var i = 0; i < modularGrid.Slots.Count; i++)
            {

                symbolCount++;
                // Reads the slots column by column. With Bounds.y = 3, i = 0, 1, 2, 3 maps to 0,
                // 5, 10, 1, so the list is read as rows of 5 and each run of Bounds.y steps covers
                // one column.
                int index = i / modularGrid.Bounds.y + (i % modularGrid.Bounds.y) * 5;

                var slot = modularGrid.Slots[index] as RTR_LuckyLeaseGridSlot;
                slot.SetSymbol(modularGrid.currentData.symbols[index]);
                LuckyLeaseBonusReveal luckyLeaseBonus = new LuckyLeaseBonusReveal
                {
                    OrderId = index,
                    SymbolType = modularGrid.currentData.symbols[index],
                    RTR_LuckyLeaseGridSlot = slot
                };
                RevealBonusSlots.Add(luckyLeaseBonus);


                // Every fourth slot counts as one revealed reel. OnReelRevealed gets a reel index
                // that grows by one each time but stops at Bounds.x.
                if (symbolCount >= 4)
                {
                    symbolCount = 0;
                    OnReelRevealed?.Invoke(loopIndexX);
                    if (loopIndexX < modularGrid.Bounds.x)
                    {
                        loopIndexX++;
                    }
                }
            }
            // Runs only after every slot has its new symbol, so each reveal event sees final data.
            RevealTheBonus();
            yield return WaitSymbolsAppearing;
            // One extra second is waited only when the controller holds special symbols, before
            // the state returns to None.
            if (controller.specialSymbols.Count > 0)
            {
                yield return new WaitForSeconds(1f);
            }

            modularGrid.CurrentState = OldModularGrid.GridState.None;
        }


        #endregion
        #region PUBLIC_FUNCTIONS

        /// <summary>
        /// Blocked slots keep their symbol showing. Unblocked ones are hidden before new symbols
        /// are set.
        /// </summary>
        private void Hide()
        {
            for (var i = 0; i < modularGrid.Slots.Count; i++)
            {
                int index = i / modularGrid.Bounds.y + (i % modularGrid.Bounds.y) * 5;
                var newSlot = modularGrid.Slots[index] as RTR_LuckyLeaseGridSlot;
                if (!newSlot.blockedRevealSlot)
                {
                    newSlot.SlotSymbol.Hide();
                }
            }
        }

        /// <summary>
        /// Values map by list index, not by the column order used in reveals. Slots past the
        /// array's length keep their old value.
        /// </summary>
        public void SetFirelinkSymbolsValues(int[] prizeValues)
        {
            for (var i = 0; i < prizeValues.Length; i++)
            {
                (modularGrid.Slots[i] as RTR_LuckyLeaseGridSlot).SetPrizeValue(prizeValues[i]);
            }
        }

        public void SetInitialSymbols()
        {
            modularGrid.SetInitialSymbols();
        }

        /// <summary>
        /// With isSkip, each symbol is finished through OnSkip, and firelink slots stop their
        /// coroutines and hide their prize text. Without it, only the firelink slots' prize text is
        /// shown.
        /// </summary>
        public void SetCurrentSymbolsStates(bool isSkip = false)
        {
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                if (isSkip)
                {
                    (modularGrid.Slots[i].SlotSymbol as RTR_LuckyLeaseGridSlotSymbol).OnSkip();
                }

                if (RTR_Utils.IsFirelinkSymbol(modularGrid.Slots[i].Symbol))
                    (modularGrid.Slots[i] as RTR_LuckyLeaseGridSlot).SetFirelinkSymbol(isSkip);
            }
        }

        public void SetBlockReveal()
        {
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                if (RTR_Utils.IsFirelinkSymbol(modularGrid.Slots[i].Symbol))
                    (modularGrid.Slots[i] as RTR_LuckyLeaseGridSlot).SetBlockRevealSlot();
            }
        }

        public void Skip()
        {
            // Setting None first releases WaitingReveal. Stopping the coroutine mid-way means
            // RevealTheBonus and the ended event may not run for this reveal.
            modularGrid.CurrentState = OldModularGrid.GridState.None;

            if (revealRoutine != null)
                StopCoroutine(revealRoutine);

            SetCurrentSymbolsStates(isSkip: true);
            // Runs after the skip hid the firelink prize texts, and turns every slot's prize text
            // on.
            EnablePrizeText();
        }

        public void Reset()
        {
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                (modularGrid.Slots[i] as RTR_LuckyLeaseGridSlot).Reset();
            }
        }

        public void SetCurrentWager(int wager)
        {
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                (modularGrid.Slots[i] as RTR_LuckyLeaseGridSlot).SetCurrentWager(wager);
            }
        }

        private void EnablePrizeText()
        {
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                (modularGrid.Slots[i] as RTR_LuckyLeaseGridSlot).EnablePrizeText();
            }
        }

        #endregion
        #region privateFunctions
        /// <summary>
        /// Raises LuckyLeaseRevealSymbolData for each slot in reveal order and makes unblocked
        /// slots appear. After each appear it reruns SetCurrentSymbolsStates to show firelink prize
        /// text. SetBlockReveal then locks all firelink slots, and only slots not locked before
        /// play their landing animation. The ended event follows.
        /// </summary>
        void RevealTheBonus()
        {
            for (int i = 0; i < RevealBonusSlots.Count; i++)
            {
                var slot = RevealBonusSlots[i].RTR_LuckyLeaseGridSlot;
                LuckyLeaseRevealSymbolData?.Invoke(RevealBonusSlots[i].OrderId, RevealBonusSlots[i].SymbolType, slot);
                if (!slot.blockedRevealSlot)
                {
                    slot.SlotSymbol.Appear();
                    SetCurrentSymbolsStates();
                }

            }
            SetBlockReveal();
            modularGrid.InvokeRevealSymbolsInEndedEvent();
            RevealBonusSlots.Clear();
        }
        #endregion

    }
}
