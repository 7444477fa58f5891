/*
 * Turns win-line data into WinLineConfig entries and shows them through the base win-line display.
 * SetupWinLines collects each line's world positions, either from its slot indexes or from the
 * paytable pattern. It attaches a pooled RTR_LineRender to lines that are neither bonus nor Coin.
 * Showing a line plays its renderer timeline, dims the slots outside it, and plays win animations
 * and sounds on its slots. On the first pass, slots outside every line are dimmed once and
 * restored when the first line's timeline stops.
 */
using System;
using System.Collections.Generic;
using _Core._Scripts.BaseScripts;
using Grid.OldModularGrid;
using QuavoVia.Pool;
using UnityEngine;
using UnityEngine.Playables;

namespace Games.RTR2._Scripts.Grid
{
    public class RTR_WinLine : BaseModularGridWinLine
    {
        public event Action<List<WinLineConfig>> OnShowWinlinesEvent;
        
        [SerializeField] protected bool useWinLineDefinition;
        [SerializeField] protected Transform lineRenderersParent;
        [SerializeField] protected int lineRendererCacheCount = 8;
        [SerializeField] protected RTR_LineRender lineRenderPrefab;
    
        protected override void Start()
        {
            base.Start();
            // Prewarms the pool with lineRendererCacheCount renderers under lineRenderersParent,
            // so SetupWinLines can fetch them by the prefab's name.
            PoolHandler.Instance.AddPoolAndInstantiate(lineRenderPrefab.gameObject, lineRendererCacheCount,lineRenderersParent); 
        }

        /// <summary>
        /// True until the first-pass fade in FadeSlots has run, and set again by SetupWinLines.
        /// This is a different value from the firstLoop parameter of ShowWinLine.
        /// </summary>
        private bool firstLoop;

        /// <summary>
        /// Public entry that shows the win-line data through the base ShowWinLineData.
        /// </summary>
        public void OnReelEndShowWinLineData()
        {
            ShowWinLineData();
        }

        protected override void SetupWinLines(WinlineData[] winLinesData)
        {
            currentWinLineIndex = 0;
            firstLoop = true;
            
            if (winLinesData == null)
                return;
            for (var i = 0; i < winLinesData.Length; i++)
            {
                var winLine = new WinLineConfig();
                winLine.targetPositions = new List<Vector3>();
                var winlineData = winLinesData[i];
                if (!useWinLineDefinition || modularGrid.currentData.IsBonus)
                {
                    // Sorts the data's own list in place. The same list is stored on the config
                    // below, so both share this order.
                    winlineData.slotIndexes.Sort(SortIndexesByColumn);
                    for (int j = 0; j < winlineData.slotIndexes.Count; j++)
                    {
                        winLine.targetPositions.Add(GetSlotPosition(winlineData.slotIndexes[j]));
                    }

                    // Lines shorter than five slots get one extra point at the x of slot index 4,
                    // the y of the last slot and z 5. For example, a three-slot line ends up with
                    // four positions, the last one level with its third slot.
                    if (winlineData.slotIndexes.Count < 5)
                    {
                        float pos_x = GetSlotPosition(4).x;
                        float pos_y = GetSlotPosition(winlineData.slotIndexes[winlineData.slotIndexes.Count - 1]).y;
                        winLine.targetPositions.Add(new Vector3(pos_x, pos_y, 5));
                    }

                }
                else
                {
                    winLine.targetPositions.AddRange(GetWinLinePositionBasedOnDefinition(winlineData));
                }

                // Bonus rounds and Coin lines get no renderer or prize. Their lineInstance stays
                // null, so ShowWinLine returns right after the base call for them.
                if (!modularGrid.currentData.IsBonus && winlineData.symbol != SymbolType.Coin)
                {
                    var lineRenderer = PoolHandler.Instance.GetObject(lineRenderPrefab.gameObject.name).GetComponent<RTR_LineRender>();
                    lineRenderer.Build(winLine.targetPositions);
                    winLine.lineInstance = lineRenderer;
                    winLine.prize = winlineData.prize;
                }

                winLine.slotIndexes = winlineData.slotIndexes;

                winLines.Add(winLine);
            }
        }

        /// <summary>
        /// Each slot plays its win animation and, for the listed symbols, its own sound, so a
        /// five-slot line makes up to five sound calls. Other symbols play no sound.
        /// </summary>
        private void PlayWinAnims(WinLineConfig winLineConfig)
        {
            for (int i = 0; i < winLineConfig.slotIndexes.Count; i++)
            {
                var slot = modularGrid.Slots[winLineConfig.slotIndexes[i]] as RTR_GridSlot;
                slot.PlayWinAnimation();
                if (slot.Symbol == SymbolType.Jackpot4_IGT ||
                    slot.Symbol == SymbolType.Jackpot3_IGT ||
                    slot.Symbol == SymbolType.Jackpot2_IGT ||
                    slot.Symbol == SymbolType.Jackpot1_IGT)
                {
                    SoundManager.Instance.PlaySingle("DFR2_lowpay_win");
                }
                else if (slot.Symbol == SymbolType.Filler1)
                {
                    SoundManager.Instance.PlaySingle("DFR2_m2_win");
                }
                else if (slot.Symbol == SymbolType.Filler2)
                {
                    SoundManager.Instance.PlaySingle("DFR2_m1_win");
                }
                else if (slot.Symbol == SymbolType.Filler3)
                {
                    SoundManager.Instance.PlaySingle("DFR2_h2_win");
                }
                else if (slot.Symbol == SymbolType.Filler4)
                {
                    SoundManager.Instance.PlaySingle("DFR2_h1_win");
                }
                else if (slot.Symbol == SymbolType.wild)
                {
                    SoundManager.Instance.PlaySingle("DFR2_wild_win");
                }
            }
        }

        protected override Vector3 GetSlotPosition(int slotIndex)
        {
            return modularGrid.Slots[slotIndex].transform
                .position;
        }
        
        protected virtual List<Vector3> GetWinLinePositionBasedOnDefinition(WinlineData winlineData)
        {
            var lineMatchPatterns = AbstractGameController.Instance.CurrentPaytable.MainLogic.lineMatchPatterns;
            
            var result = new List<Vector3>();

            // An out-of-range line index is logged and yields an empty position list.
            if (winlineData.line >= lineMatchPatterns.Count)
            {
                Debug.LogError($"line data:{winlineData.line} > patterns count:{lineMatchPatterns.Count}");
                return result;
            }

            var currentPattern = lineMatchPatterns[winlineData.line];
            for (var i = 0; i < currentPattern.coordsList.Count; i++)
            {
                var coords = currentPattern.coordsList[i];
                // Pattern coordinates are converted to the flat slot index used by
                // modularGrid.Slots.
                var indexConversion = GridExtensions.BiToOneDimensionalIterator(modularGrid.Bounds, coords.x, coords.y);
                result.Add(GetSlotPosition(indexConversion));
            }

            return result;
        }

        protected override void CleanupLineRenderer(PoolObjectBehaviour instance)
        {
            // A destroyed or null instance is skipped; otherwise its timeline is rewound before
            // the base cleanup.
            if(!instance)
                return;
            
            instance.GetComponent<RTR_LineRender>().StopAnimation();
            base.CleanupLineRenderer(instance);
        }

        protected override void ShowNextWinLine()
        {
            if(winLines.Count <= 0)
                return;
            
            // Every slot's symbol is cast to RTR_GridSlotSymbol, so all slots must use that type.
            ResetWinLineFrame();
            
            base.ShowNextWinLine();
        }

        private void ResetWinLineFrame()
        {
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                var slotSymbol = modularGrid.Slots[i].SlotSymbol as RTR_GridSlotSymbol;
                slotSymbol.ResetWinLineFrame();
            }
        }

        protected override void ShowWinLine(WinLineConfig winLineConfigs, bool firstLoop)
        {
            base.ShowWinLine(winLineConfigs, firstLoop);
            if (!winLineConfigs.lineInstance)
                return;
            var lineRenderer = winLineConfigs.lineInstance.GetComponent<RTR_LineRender>();
            // Only the first-pass play passes OnFinishFirstWinline, which restores all slots once
            // this line's timeline stops. Later passes instead dim every slot outside the current
            // line.
            if (firstLoop)
            {
                lineRenderer.PlayAnimation(OnFinishFirstWinline);
            }
            else
            {
                lineRenderer.PlayAnimation();
                
                FadeSlots(winLineConfigs);
            }
            PlayWinAnims(winLineConfigs);
        }

        private void OnFinishFirstWinline(PlayableDirector director)
        {
            UnFadeSlots();
        }

        protected override void ShowWinLines()
        {
            if (winLines.Count <= 0) // In the event there's no win lines
            {
                return;
            }
        
            // Listeners are notified after the base call, with the full config list.
            base.ShowWinLines();
            OnShowWinlinesEvent?.Invoke(winLines);
        }

        protected override void FadeSlots()
        {
            // Does its work once per setup. Slots that are in no win line are dimmed, then
            // firstLoop is cleared, so later calls do nothing until SetupWinLines sets it again.
            if (firstLoop)
            {
                for (int i = 0; i < modularGrid.Slots.Count; i++)
                {
                    var shouldFade = true;
                    for (int j = 0; j < winLines.Count; j++)
                    {
                        if (winLines[j].slotIndexes.Contains(i))
                        {
                            shouldFade = false;
                            break;
                        }
                    }

                    if (shouldFade)
                    {
                        FadeTargetSlot(modularGrid.Slots[i]);
                    }
                }
                firstLoop = false;
            }
            
        }

        protected override void FadeTargetSlot(AbstractGridSlot slot)
        {
            slot.SetFocused(false,true);
        }

        protected override void UnFadeTargetSlot(AbstractGridSlot slot)
        {
            slot.SetFocused( true,true);
        }

        private void FadeSlots(WinLineConfig winLineConfig)
        {
            for (int i = 0; i < modularGrid.Slots.Count; i++)
            {
                if (!winLineConfig.slotIndexes.Contains(i))
                {
                    var slot = modularGrid.Slots[i];
                    FadeTargetSlot(slot);
                }
                
            }
        }

    }
}
