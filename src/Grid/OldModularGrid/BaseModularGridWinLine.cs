/*
 * Shows winning lines on a modular grid and drives the grid's win-line states. When the grid
 * reaches WinLine it moves on to Prize, or straight to WinLineLoop for a bonus. In WinLineLoop it
 * shows one line, parks the grid in WaitingWinLineLoopFinish and returns to WinLineLoop after
 * WinLineLoopStartDelaySeconds, cycling through the lines until another state takes over.
 * ShowWinLineData builds line configs from the round data and plays all lines at once. State
 * changes go through modularGrid.CurrentState, whose handlers run at once, so the calls here
 * re-enter OnGridStateChanged.
 */
using System;
using System.Collections.Generic;
using _Core._Scripts;
using QuavoVia.Pool;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace Grid.OldModularGrid
{
    public class BaseModularGridWinLine : MonoBehaviour
    {
        [SerializeField] protected ModularGrid modularGrid;
        [SerializeField] protected AbstractFadeController fadeController;
        [SerializeField] protected TMP_Text targetWinLinePrizeText;
        [SerializeField] protected PlayableDirector targetWinLinePrizeDirector;
        /// <summary>
        /// Wait between one loop step and the next; also the pause after Prize before the loop
        /// shows a line.
        /// </summary>
        [field: SerializeField] protected float WinLineLoopStartDelaySeconds { get; private set; } = 2f;
        /// <summary>
        /// Normalized margins added to slot positions in GetSlotPosition.
        /// </summary>
        [SerializeField] protected float verticalBorderSize = .15f;
        [SerializeField] protected float horizontalBorderSize = .1f;

        /// <summary>
        /// Holds the pending loop check; drained every frame by Update.
        /// </summary>
        protected TimedEvents _timedEvents = new TimedEvents();

        /// <summary>
        /// Index of the next line that ShowNextWinLine will play; it wraps to 0 past the end.
        /// </summary>
        protected int currentWinLineIndex;
        /// <summary>
        /// Lines built by SetupWinLines; they accumulate until Cleanup clears them.
        /// </summary>
        protected List<WinLineConfig> winLines = new List<WinLineConfig>();
        
        public event Action EvtShowWinlines;

        protected virtual void Start()
        {
            if (modularGrid)
            {
                modularGrid.EvtStateChanged += OnGridStateChanged;
            }
        }

        protected virtual void OnDestroy()
        {
            if (modularGrid)
            {
                modularGrid.EvtStateChanged -= OnGridStateChanged;
            }
        }

        protected virtual void Update()
        {
            _timedEvents.ProcessEvents();
        }

        /// <summary>
        /// Anticipation and Reveal clear the previous round's lines. WinLineLoop ends the ticket
        /// unless it came from the waiting state or a bonus is running, so this happens on first
        /// entry to the loop. Coming from Prize, it only waits one delay; otherwise it shows the
        /// next line and schedules the next step.
        /// </summary>
        protected virtual void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            switch (currentState)
            {
                case GridState.Anticipation:
                case GridState.Reveal:
                    Cleanup();
                    break;
                case GridState.WinLine:
                    MoveToNextState();
                    break;
                case GridState.WinLineLoop:
                    if (lastState != GridState.WaitingWinLineLoopFinish && !Singleton<AbstractGameController>.Instance.InBonus)
                    {
                        modularGrid.EndCurrentTicket();
                    }
                    if (lastState == GridState.Prize)
                    {
                        ScheduleNextWinLineCheck();
                    }
                    else
                    {
                        ShowNextWinLine();
                        MoveToNextState();
                    }
                    break;
            }
        }

        /// <summary>
        /// Clears old lines first because SetupWinLines appends to the list. It then plays every
        /// line together and advances the grid from its current state.
        /// </summary>
        public void ShowWinLineData()
        {
            Cleanup();
            SetupWinLines(GetWinlineData());
            ShowWinLines();
            MoveToNextState();
        }

        protected virtual WinlineData[] GetWinlineData()
        {
            return modularGrid.currentData?.winlinesData;
        }

        /// <summary>
        /// Advances by the current state. WinLine goes to WinLineLoop for a bonus and to Prize
        /// otherwise, WinLineLoop waits for the next step, and WaitingWinLineLoopFinish goes back
        /// to WinLineLoop. Other states are left as they are.
        /// </summary>
        protected virtual void MoveToNextState()
        {
            switch (modularGrid.CurrentState)
            {
                case GridState.WinLine:

                    if (modularGrid.currentData.IsBonus)
                    {
                        modularGrid.CurrentState = GridState.WinLineLoop;
                    }
                    else
                    {
                        modularGrid.CurrentState = GridState.Prize;
                    }
                    break;
                case GridState.WinLineLoop:
                    ScheduleNextWinLineCheck();

                    break;
                case GridState.WaitingWinLineLoopFinish:
                    modularGrid.CurrentState = GridState.WinLineLoop;
                    break;
            }
        }

        /// <summary>
        /// The state is switched to waiting first so that WinLineLoopCheck can later tell whether
        /// the grid is still waiting.
        /// </summary>
        protected void ScheduleNextWinLineCheck()
        {
            modularGrid.CurrentState = GridState.WaitingWinLineLoopFinish;
            _timedEvents.AddTimedEvent("MoveToWinLineLoop", WinLineLoopStartDelaySeconds, WinLineLoopCheck, false);
        }

        private void EndCurrentTicket()
        {
            modularGrid.CurrentState = GridState.None;
            modularGrid.EndCurrentTicket();
        }

        /// <summary>
        /// Timer callback: resumes the loop only if no other state took over during the wait, which
        /// stops the cycle otherwise.
        /// </summary>
        protected virtual void WinLineLoopCheck()
        {
            if (modularGrid.CurrentState != GridState.WaitingWinLineLoopFinish)
                return;
            
            modularGrid.CurrentState = GridState.WinLineLoop;
        }

        /// <summary>
        /// Appends one config per win line, with the slot indexes sorted left to right and a
        /// normalized position for each slot. The sort is done in place, and the config keeps the
        /// same list object as the data, so clearing it in Cleanup also empties the data's list.
        /// Null data leaves winLines unchanged.
        /// </summary>
        protected virtual void SetupWinLines(WinlineData[] winLinesData)
        {
            currentWinLineIndex = 0;

            if (winLinesData == null)
                return;
            
            for (var i = 0; i < winLinesData.Length; i++)
            {
                WinLineConfig winLineConfig = new WinLineConfig
                {
                    targetPositions = new List<Vector3>()
                };

                var winLineData = winLinesData[i];

                winLineData.slotIndexes.Sort(SortIndexesByColumn);

                for (int j = 0; j < winLineData.slotIndexes.Count; j++)
                {
                    Vector3 newVector = GetSlotPosition(winLineData.slotIndexes[j]);

                    winLineConfig.targetPositions.Add(newVector);
                }

                winLineConfig.prize = winLineData.prize;
                winLineConfig.slotIndexes = winLineData.slotIndexes;
                
                winLines.Add(winLineConfig);
            }    
        }

        /// <summary>
        /// Compares by column only: returns -1 when x's column is at or left of y's, otherwise 1.
        /// Example with Bounds.x 5: 7 (column 2) against 3 (column 3) gives -1.
        /// </summary>
        protected int SortIndexesByColumn(int x, int y)
        {
            return (x % modularGrid.Bounds.x <= y % modularGrid.Bounds.x)? -1:1;
        }

        /// <summary>
        /// Maps a slot to normalized coordinates, with y counted from the top. Example with Bounds
        /// 5×3 and the default borders: slot 7 is column 2, row 1, so x is 0.1 + 0.4 = 0.5 and y is
        /// 1 − (0.15 + 0.333) ≈ 0.517.
        /// </summary>
        protected virtual Vector3 GetSlotPosition(int slotIndex)
        {
            var column = slotIndex % modularGrid.Bounds.x;
            var row = slotIndex / modularGrid.Bounds.x;
            var x = column * (1f / modularGrid.Bounds.x);
            var y = row * (1f / modularGrid.Bounds.y);
            return new Vector3(horizontalBorderSize + x, 1f - (verticalBorderSize + y));
        }

        /// <summary>
        /// Unfades all slots and resets the animation of every slot on a line. It then empties each
        /// line's lists, returns its line renderer to the pool, rewinds the prize timeline and
        /// drops all configs.
        /// </summary>
        public virtual void Cleanup()
        {
            UnFadeSlots();

            for (var i = 0; i < winLines.Count; i++)
            {
                var winLine = winLines[i];

                for (var j = 0; j < winLine.slotIndexes.Count; j++)
                {
                    var slotIndex = winLine.slotIndexes[j];
                    modularGrid.Slots[slotIndex].ResetAnimation();
                }
                
                winLine.slotIndexes.Clear();
                winLine.targetPositions.Clear();

                CleanupLineRenderer(winLine.lineInstance);
            }
            
            ClearWinLine();

            winLines.Clear();
        }

        /// <summary>
        /// Null or destroyed instances are skipped.
        /// </summary>
        protected virtual void CleanupLineRenderer(PoolObjectBehaviour instance)
        {
            if (!instance)
                return;
            
            Singleton<PoolHandler>.Instance.StoreObject(instance.gameObject);
        }

        protected virtual void UnFadeSlots()
        {
            for (var i = 0; i < modularGrid.Slots.Count; i++)
            {
                UnFadeTargetSlot(modularGrid.Slots[i]);
            }
        }

        protected virtual void UnFadeTargetSlot(AbstractGridSlot slot)
        {
            fadeController.UnFadeTargetObject(slot.transform);
        }

        protected virtual void FadeSlots()
        {
            for (var i = 0; i < modularGrid.Slots.Count; i++)
            {
                FadeTargetSlot(modularGrid.Slots[i]);
            }
        }

        protected virtual void FadeTargetSlot(AbstractGridSlot slot)
        {
            fadeController.FadeTargetObject(slot.transform);
        }

        /// <summary>
        /// Plays all lines at once: fades the whole grid, then unfades and triggers each line's
        /// slots so that only the winning slots stay bright. The prize label is skipped on this
        /// pass.
        /// </summary>
        protected virtual void ShowWinLines()
        {
            if (winLines.Count <= 0)
                return;

            EvtShowWinlines?.Invoke();
            
            FadeSlots();
            
            Singleton<SoundManager>.Instance.PlaySingle("DFR2_winline_animation");
            
            for (var i = 0; i < winLines.Count; i++)
            {
                var winLine = winLines[i];
                ShowWinLine(winLine,true);
            }
        }

        /// <summary>
        /// Plays one line per loop step, wrapping the index; the grid is faded again first so that
        /// only the current line stands out.
        /// </summary>
        protected virtual void ShowNextWinLine()
        {
            if (winLines.Count <= 0)
                return;
            
            FadeSlots();

            if (currentWinLineIndex >= winLines.Count)
            {
                currentWinLineIndex = 0;
            }

            var winLine = winLines[currentWinLineIndex];

            Singleton<SoundManager>.Instance.PlaySingle("DFR2_winline_animation");
            
            ShowWinLine(winLine,false);

            currentWinLineIndex++;
        }

        /// <summary>
        /// The prize label plays only in loop steps, outside bonus rounds, for positive prizes, and
        /// only when both the text and the director are assigned.
        /// </summary>
        protected virtual void ShowWinLine(WinLineConfig winLineConfigs,bool firstLoop)
        {
            if (!firstLoop && targetWinLinePrizeText && targetWinLinePrizeDirector
                           && !modularGrid.currentData.IsBonus && winLineConfigs.prize > 0)
            {
                targetWinLinePrizeText.text = PulltabsUtility.FormatCash(winLineConfigs.prize, false);
                targetWinLinePrizeDirector.Play();
            }
   
            PlaySymbolsAnimation(winLineConfigs);
        }

        protected virtual void PlaySymbolsAnimation(WinLineConfig winLineConfigs)
        {
            for (var i = 0; i < winLineConfigs.slotIndexes.Count; i++)
            {
                var slotIndex = winLineConfigs.slotIndexes[i];
                var targetSlot = modularGrid.Slots[slotIndex];
                UnFadeTargetSlot(targetSlot);
                targetSlot.Trigger();
            }
        }

        /// <summary>
        /// Stops the prize timeline and evaluates it at time 0 so its objects show their
        /// first-frame state.
        /// </summary>
        protected virtual void ClearWinLine()
        {
            if (targetWinLinePrizeDirector)
            {
                targetWinLinePrizeDirector.Stop();
                targetWinLinePrizeDirector.time = 0.0d;
                targetWinLinePrizeDirector.Evaluate();
            }
        }
    }
}
