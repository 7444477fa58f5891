/*
 * Runs the win-line phase of a fire-dragon free play. On WinLine it builds line configs from the
 * current play's winline data and triggers super symbols on the winning slots. A coroutine then
 * waits for the optional dissolve, fades the grid and highlights every line together; it moves
 * straight on when there are no lines or only a single scatter line. WinLineLoop shows one line
 * per pass, alternating with WaitingWinLineLoopFinish through a timed event. When the lines run
 * out, the super wilds are reset and the grid goes to None. Winline slot indexes are play-local
 * and are offset by the grid's StartIndex to reach Slots.
 */
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts;
using com.telbeno.common.log;
using UnityEngine;
using _Core._Scripts.Utility;
using DG.Tweening;
using UnityEngine.Events;
using TMPro;
using UnityEngine.SceneManagement;

namespace Games.WFD2._Scripts
{
    public class WFD_FireDragonWinlineStep : WFD_BaseModularGridWinLine
    {
        protected static readonly ILog logger = LoggerFactory.getLogger(typeof(WFD_FireDragonWinlineStep));
        [SerializeField]
        private WFD_FireDragonController controller;

        /// <summary>
        /// Seconds waited before highlighting lines when a super symbol was triggered.
        /// </summary>
        [SerializeField] private float superSymbolDissolveWaitTime = 1f;
        /// <summary>
        /// Set by SetupSuperSymbol, cleared by Cleanup and read by the show coroutine.
        /// </summary>
        private bool hasSuperSymbol;
        protected override WinlineData[] GetWinlineData()
        {
            var gridData = modularGrid.currentData as WFD_GridData;
            WFD_FireDragonGrid fireDragonGrid = modularGrid as WFD_FireDragonGrid;
            int currentPlayIndex = fireDragonGrid.CurrentPlayIndex;
            return gridData.WFDfreeplaysData.plays[currentPlayIndex].winlinesData;
        }

        protected override void FadeTargetSlot(AbstractGridSlot slot)
        {
            // The flag passed tells the fade controller whether the slot holds a wild or a super
            // wild.
            fadeController.FadeTargetObject(slot.transform, slot.Symbol == SymbolType.wild || slot.Symbol == SymbolType.SuperWild);
        }

        protected override void UnFadeTargetSlot(AbstractGridSlot slot)
        {
            fadeController.UnFadeTargetObject(slot.transform, slot.Symbol == SymbolType.wild || slot.Symbol == SymbolType.SuperWild);
        }

        /// <summary>
        /// Runs on Anticipation and Reveal, so every play starts with no lines, no running
        /// coroutines and no pending super-symbol wait.
        /// </summary>
        public override void Cleanup()
        {
            hasSuperSymbol = false;
            UnFadeSlots();

            for (int i = 0; i < winLines.Count; i++)
            {
                var config = winLines[i];
                for (int i2 = 0; i2 < config.slotIndexes.Count; i2++)
                {
                    // Offsets by StartIndex; indexes at or past the slot count are skipped.
                    var slotIndex = ((WFD_FireDragonGrid)modularGrid).StartIndex + config.slotIndexes[i2];
                    if (slotIndex < modularGrid.Slots.Count)
                    {
                        modularGrid.Slots[slotIndex].ResetAnimation();
                    }
                }
                // This list is the same object taken from the winline data in SetupWinLines, so
                // clearing it empties that data too.
                config.slotIndexes.Clear();
                config.targetPositions.Clear();

            }
            ClearWinLine();
            winLines.Clear();
            StopAllCoroutines();
        }

        private void SetupSuperSymbol()
        {
            
            // Every winning slot that is a super symbol is triggered, and the flag records that
            // the show must wait for it.
            for (int i = 0; i < winLines.Count; i++)
            {
                WFD_FireDragonGrid fireDragonGrid = modularGrid as WFD_FireDragonGrid;
                var config = winLines[i];
                for (int i2 = 0; i2 < config.slotIndexes.Count; i2++)
                {
                    var slotIndex = config.slotIndexes[i2];
                    var index = fireDragonGrid.StartIndex + slotIndex;
                    if (index < modularGrid.Slots.Count)
                    {
                        var slot = modularGrid.Slots[index];
                        var baseSlot = (WFD_GridSlot)slot;
                        if (baseSlot.SuperSymbol)
                        {
                            baseSlot.TriggerSupperSymbol();
                            hasSuperSymbol = true;
                        }
                    }
                }
                
            }
        }

        protected override void ShowWinLine(WinLineConfig winLineConfigs, bool firstLoop)
        {
            WFD_FireDragonGrid fireDragonGrid = modularGrid as WFD_FireDragonGrid;


            // The prize text and its director play only on later loops, not on the first pass.
            if (!firstLoop && targetWinLinePrizeText && targetWinLinePrizeDirector)
            {
                targetWinLinePrizeText.text = winLineConfigs.prize.FormatCash();
                targetWinLinePrizeDirector.Play();
            }
            gridAudio.OnFireDragonWinLineState();

          
           
            for (int i2 = 0; i2 < winLineConfigs.slotIndexes.Count; i2++)
            {
                var slotIndex = winLineConfigs.slotIndexes[i2];
                var index = fireDragonGrid.StartIndex + slotIndex;

                if (index < modularGrid.Slots.Count)
                {
                    var slot = modularGrid.Slots[index];
                    // Scatter slots stay faded and are not triggered.
                    if (slot.Symbol != SymbolType.Scatter)
                    {
                        fadeController.UnFadeTargetObject(slot.transform, slot.Symbol == SymbolType.wild || slot.Symbol == SymbolType.SuperWild);
                        slot.Trigger();
                    }
                    
                }
            }

            AbstractGameLayout.InstanceAs<GameLayout>().cabinetLightController.PlaySequence( "FireDragon_Win", "FireDragon_Idle", 3f);
        }

        protected override void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            switch (currentState)
            {
                case GridState.Anticipation:
                case GridState.Reveal:
                    Cleanup();
                    break;
                case GridState.WinLine:
                    // Configs must be built before super symbols are triggered, because both that
                    // step and the show read winLines.
                    SetupWinLines(GetWinlineData());
                    SetupSuperSymbol();
                    ShowWinLines();
                    break;
                case GridState.WinLineLoop:
                    ShowNextWinLine();
                    // Shows one line, then moves to WaitingWinLineLoopFinish, which schedules
                    // WinLineLoopCheck after the loop delay.
                    MoveToNextState();
                    break;
                case GridState.Collect:
                case GridState.Prize:
                    break;
            }
        }

        /// <summary>
        /// Maps WinLine to Prize, WinLineLoop to the waiting state with a timed check, and waiting
        /// back to WinLineLoop; other states are left unchanged.
        /// </summary>
        protected override void MoveToNextState()
        {
            switch (modularGrid.CurrentState)
            {
                case GridState.WinLine:
                    modularGrid.CurrentState = GridState.Prize;
                    break;
                case GridState.WinLineLoop:
                    modularGrid.CurrentState = GridState.WaitingWinLineLoopFinish;
                    _timedEvents.AddTimedEvent("MoveToWinLineLoop", WinLineLoopStartDelaySeconds, WinLineLoopCheck);
                    break;
                case GridState.WaitingWinLineLoopFinish:
                    modularGrid.CurrentState = GridState.WinLineLoop;
                    break;
            }
        }

      
        IEnumerator ShowWinlinesRoutine()
        {
            if (hasSuperSymbol)
            {
                yield return YieldInstructionUtility.RequestWaitForSeconds(superSymbolDissolveWaitTime);
            }
            // Checked after the dissolve wait, so a skip pressed during the wait stops the show.
            if (controller.SkipPressed)
            {
                yield break;
            }
            // The && binds tighter than ||, so this matches no lines, or exactly one line that is
            // a scatter win.
            if (winLines.Count <= 0 || winLines.Count == 1 && IsScatterWinline(winLines[0]))
            {
                UnFadeSlots();
                MoveToNextState();
                yield return null;
            }
            else
            {
                // Every line is highlighted at once with firstLoop true, so no prize text is shown
                // here.
                FadeSlots();
                for (int i = 0; i < winLines.Count; i++)
                {
                    var winLineConfigs = winLines[i];
                    ShowWinLine(winLineConfigs, true);
                }

                MoveToNextState();
                
                yield return YieldInstructionUtility.RequestWaitForSeconds(1f);
            }
        }
        

        protected override void ShowWinLines()
        {
            StartCoroutine(ShowWinlinesRoutine());
        }

        bool IsScatterWinline(WinLineConfig winlineConfig)
        {
            int localCounter = 0;
            WFD_FireDragonGrid fireDragonGrid = (WFD_FireDragonGrid)modularGrid;
            for (int j = 0; j < winlineConfig.slotIndexes.Count; j++)
            {
                var slotIndex = winlineConfig.slotIndexes[j];
                var index = fireDragonGrid.StartIndex + slotIndex;
                if (modularGrid.Slots[index].SlotSymbol.Symbol == SymbolType.Scatter)
                {
                    localCounter++;
                }
            }
            // The line counts as a scatter win when enough of its slots hold Scatter. For example,
            // a threshold of 3 and 3 scatters on the line returns true.
            return localCounter >= fireDragonGrid.MinimunScatterToTrigger;
        }
        protected override void ShowNextWinLine()
        {
            if (controller.SkipPressed)
            {
                logger.DEBUG(GameLogCategory.GAME, "Tried to show next winLine after skip pressed");
                return;
            }
            if (winLines.Count <= 0)
            {
                StartCoroutine(WaitSupersymbolJoin());
                return;
            }
            if (currentWinLineIndex >= winLines.Count)
            {
                StartCoroutine(WaitSupersymbolJoin());
                return;
            }
            FadeSlots();

            var winLineConfigs = winLines[currentWinLineIndex];
            if (winLines.Count > 1 && winLineConfigs.prize > 0)
            {
                ShowSingleWinLine(winLineConfigs, false);
            }
            else
            {
                currentWinLineIndex++;
                ShowNextWinLine();
                return;
            }
            currentWinLineIndex++;
        }

        IEnumerator WaitSupersymbolJoin()
        {

            (modularGrid as WFD_FireDragonGrid).ResetSuperWildSymbols();
            yield return null;
            modularGrid.CurrentState = GridState.None;
        }
        protected virtual void ShowSingleWinLine(WinLineConfig winLineConfigs, bool firstLoop)
        {
            if (!firstLoop && targetWinLinePrizeText && targetWinLinePrizeDirector)
            {
                targetWinLinePrizeText.text = winLineConfigs.prize.FormatCash();
                targetWinLinePrizeDirector.Play();
            }

            for (int i2 = 0; i2 < winLineConfigs.slotIndexes.Count; i2++)
            {
                var slotIndex = winLineConfigs.slotIndexes[i2];
                AbstractGridSlot slot = modularGrid.Slots[(modularGrid as WFD_FireDragonGrid).StartIndex + slotIndex];
                UnFadeTargetSlot(slot);
                slot.Trigger();
            }
        }

        /// <summary>
        /// New configs are appended, so they rely on Cleanup having emptied winLines beforehand;
        /// null data only resets the index.
        /// </summary>
        protected override void SetupWinLines(WinlineData[] winLinesData)
        {
            currentWinLineIndex = 0;

            if (winLinesData == null)
            {
                return;
            }

            for (int c = 0; c < winLinesData.Length; c++)
            {
                WinLineConfig winLineConfig = new();
                winLineConfig.targetPositions = new List<Vector2>();
                WinlineData winlineData = winLinesData[c];
                for (int i = 0; i < winlineData.slotIndexes.Count; i++)
                {
                    // Normalized positions are computed from the play-local index.
                    winLineConfig.targetPositions.Add(GetSlotPosition(winlineData.slotIndexes[i]));
                }

                winLineConfig.prize = winlineData.prize;
                winLineConfig.slotIndexes = winlineData.slotIndexes;
                winLines.Add(winLineConfig);
            }

           
        }

        /// <summary>
        /// Orders indexes by column only and never returns 0. For example, with width 5, indexes 7
        /// and 3 fall in columns 2 and 3, giving -1.
        /// </summary>
        private int SortIndexesByColumn(int x, int y)
        {
            if (x % modularGrid.Bounds.x > y % modularGrid.Bounds.x)
            {
                return 1;
            }

            return -1;
        }


        private Vector2 GetSlotPosition(int slotIndex)
        {
            // For example, with bounds 5 by 3, index 7 is column 2 and row 1, giving x as the
            // horizontal border plus 0.4 and y as 1 minus the vertical border plus 1/3; y is
            // flipped so row 0 sits at the top.
            int column = slotIndex % modularGrid.Bounds.x;
            int row = slotIndex / modularGrid.Bounds.x;
            float columnNormalized = column * (1f / modularGrid.Bounds.x);
            float rowNormalized = row * (1f / modularGrid.Bounds.y);
            return new Vector2(horizontalBorderSize + columnNormalized, 1f - (verticalBorderSize + rowNormalized));
        }
    }
}
