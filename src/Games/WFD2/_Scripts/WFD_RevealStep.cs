/*
 * Runs the reveal phase: on Reveal it hides the current symbols, then shows the new ones column by
 * column with per-column sound. Expectation data is filtered before setup, and for every
 * expectation column the following columns get an animation loop plus a start sound, stopped by an
 * outro at their own expectation time. Slots showing the substitution symbol receive prize text.
 * When the reveal ends, the next state is picked from collectables, bonus name and win lines.
 * Timed events are queued through the base class.
 */
using System.Collections.Generic;
using _Core._Scripts;
using com.telbeno.common.log;
using QuavoVia.Easing;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using SlotsGame.SharedResources;

namespace Games.WFD2._Scripts
{
    public class WFD_RevealStep : WFD_BaseModularGridReveal
    {
        private static readonly ILog log = LoggerFactory.getLogger(typeof(WFD_RevealStep));

        /// <summary>
        /// Indexed by column, so it needs at least as many entries as the grid has columns.
        /// </summary>
        [Header("SFX")] [SerializeField] private List<UIImageAnimationController> expectationControllerList;
        [Header("SFX")] [SerializeField] private CustomAudioClip expectationStartedCustomAudioClip;
        /// <summary>
        /// Also indexed by column; a missing column entry throws and is not skipped by the null
        /// check.
        /// </summary>
        [SerializeField] private List<CustomAudioClip> RevealInCustomAudioClips;
        private WFD_Grid wfdGrid;
        
        protected override void Start()
        {
            base.Start();
            wfdGrid = modularGrid as WFD_Grid;
            // Fade components are cached once at Start for every grid slot.
            fadeController.CacheComponents(modularGrid.Slots);
        }

        protected override void StartShowState()
        {
            base.StartShowState();
            SetupColumnRevealInSfx();
        }
        
        protected void SetupColumnRevealInSfx()
        {
            for (int i = 0; i < modularGrid.Bounds.x; i++)
            {
                //Init evt
                var capturedIndex = i;
                var evtTime = GetShowEventTime(capturedIndex, columnShowDelay, rowShowDelay, symbolShowDelay, generalShowDelay, true);
                _timedEvents.AddTimedEvent("Column_Reveal_Sfx", evtTime, () => PlayColumnRevealInSfx(capturedIndex));
            }
        }
        
        private void PlayColumnRevealInSfx(int index)
        {
            RevealInCustomAudioClips[index]?.Play();
        }

        protected override void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            switch (currentState)
            {
                case GridState.Reveal:
                    // State is reset before the hide starts, so the reveal begins from a clean
                    // state.
                    currentRevealState = RevealEventKind.None;
                    StartHideState();
                    break;
            }
        }

        protected override void SetExpectationData()
        {
            currentExpectationData = modularGrid.currentData?.expectationsData;
            // With more than one entry, every invalid entry is dropped and only valid ones remain,
            // so [invalid A, valid B, invalid C] becomes [B]; at least one valid entry is needed
            // because First throws otherwise.
            if (currentExpectationData != null && currentExpectationData.Length > 1) //multiple expectation
            {
                var validVal = currentExpectationData.First(val => val.valid);

                var invalidVals = new List<ExpectationData>();
                for (int i = 0; i < currentExpectationData.Length; i++)
                    if (currentExpectationData[i] != validVal && !currentExpectationData[i].valid)
                        invalidVals.Add(currentExpectationData[i]);

                // Except also removes duplicate entries from the result.
                currentExpectationData = currentExpectationData.Except(invalidVals).ToArray();
            }
            SetupExpectation();
        }

        /// <summary>
        /// Intro plays once, then Loop with loops set to -1 until the removal event stops it and
        /// plays Outro.
        /// </summary>
        PlaySequenceDescriptor expectationSequence = new(0, 
            (new PlayDescriptor("Expectation", "Intro"), 0), 
            (new PlayDescriptor("Expectation", "Loop", loops: -1), 0));

        protected override void MoveToNextState()
        {
            AbstractGameController.Instance.TakeGameRecall("Reveal Ended");

            // Collectables take priority over every other outcome, and all slots are unfaded
            // before Collect starts.
            if (collectManager.HasCollectables(modularGrid.currentData.symbols))
            {
                UnFadeAllSlots();
                modularGrid.CurrentState = GridState.Collect;
                return;
            }

            // Bonus names containing "bonus1" always go to WinLine; other tickets end here if they
            // are a bonus or have no win lines.
            if (string.IsNullOrEmpty(modularGrid.currentData.bonusName) || !modularGrid.currentData.bonusName.Contains("bonus1"))
            {
                if (modularGrid.currentData.IsBonus || modularGrid.currentData.winlinesData == null)
                {
                    UnFadeAllSlots();
                    modularGrid.CurrentState = GridState.None;
                    modularGrid.EndCurrentTicket();
                    return;
                }
            }

            modularGrid.CurrentState = GridState.WinLine;
        }

        protected override void ProcessExpectations()
        {
            // Without expectation data or expectation symbols, no column effects are scheduled.
            if (currentExpectationData == null || modularGrid.ExpectationSymbols.Count == 0)
            {
                return;
            }

            if (columnsExpectationIndex.Count <= 0)
            {
                return;
            }
            
            base.ProcessExpectations();
            for (int i = 0; i < columnsExpectationIndex.Count; i++)
            {
                // Effects begin on the column right after the expectation column; with index 1 and
                // 5 columns, columns 2, 3 and 4 all start when column 2 shows.
                int initialColumn = columnsExpectationIndex[i] + 1;
                var eventTime = GetShowEventTime(initialColumn, columnShowDelay, rowShowDelay, symbolShowDelay, generalShowDelay);
                
                for (int j = initialColumn; j < modularGrid.Bounds.x; j++)
                {
                    var capturedIndex = j;

                    var expTime = GetAccumulatedExpectationTime(capturedIndex);
                    GetShowEventTime(j, columnShowDelay, rowShowDelay, symbolShowDelay, generalShowDelay);
                    
                    UIImageAnimationController expectationController = expectationControllerList[capturedIndex];

                    // Every later column starts at the same time, offset by the show animation
                    // length.
                    float addEventT = eventTime + showAnimationTime;
                    _timedEvents.AddTimedEvent($"Column_{capturedIndex}-Expectation", addEventT, () => { expectationController.PlaySequence(expectationSequence); });
                    InvokeAlternatives.Invoke(this, addEventT, () => expectationStartedCustomAudioClip?.Play());

                    // Each column's removal uses its own accumulated expectation time, so the
                    // outros stop one after another.
                    var removeEvtTime = expTime + showAnimationTime;
                    _timedEvents.AddTimedEvent($"Remove-Expectation_{capturedIndex}", removeEvtTime,() => {
                        expectationController.Stop();
                        expectationController.Play(new PlayDescriptor("Expectation", "Outro"));
                    });
                }
            }
        }
        
        protected override void SetSlotValue(AbstractGridSlot slot, int slotIndex)
        {
            base.SetSlotValue(slot, slotIndex);

            WFD_GridSlot wfdSlot = slot as WFD_GridSlot;

            if (modularGrid.currentData.hasSymbolValues &&
                slot.Symbol == wfdGrid.SymbolForSubstitutionValues)
            {
                // symbolValues is read by the flat slot index.
                wfdSlot.SetPrizeText(modularGrid.currentData.symbolValues[slotIndex]);
                return;
            }
            // Every other slot hides its text, so no value from an earlier ticket stays visible.
            wfdSlot.HidePrizeText();
        }

        protected override void FadeTargetSlot(AbstractGridSlot slot)
        {
            // The fade flag is true only for Scatter and IdolRed symbols.
            fadeController.FadeTargetObject(slot.transform, slot.Symbol == SymbolType.Scatter || slot.Symbol == SymbolType.IdolRed);
        }
        
        protected override void UnFadeTargetSlot(AbstractGridSlot slot)
        {
            fadeController.UnFadeTargetObject(slot.transform, slot.Symbol == SymbolType.Scatter || slot.Symbol == SymbolType.IdolRed);
        }
    }
}
