/*
 * Burns collected symbols into new ones once the collector is full. When the collector reaches its
 * max count, a delayed call picks substitution data by bonus name, then lays a pooled copy over
 * each target slot and hides the original. The copy dissolves, and the original is then scaled
 * back in with its new symbol. Grid data symbols and prize text change at once, while the visible
 * symbol changes only when each dissolve ends. After every burn finishes, a timed event chooses
 * between ending the ticket and showing win lines. Timed events advance in Update.
 */
using System;
using _Core._Scripts;
using com.telbeno.common.log;
using DG.Tweening;
using UnityEngine;

namespace Games.WFD2._Scripts
{
    public class WFD_SubstitutionStep : MonoBehaviour
    {
        private static readonly ILog log = LoggerFactory.getLogger(typeof(WFD_CollectorStep));

        [SerializeField] protected WFD_ModularGrid modularGrid;
        [SerializeField] protected WFD_FadeController fadeController;
        [SerializeField] protected WFD_CollectorController collectorController;
        [SerializeField] protected float delayToNextState = 2f;
        
        [Header("Dissolve")]
        [SerializeField] protected int symbolsToBurnCacheCount = 15;
        [SerializeField] protected WFD_GridSlot symbolsToBurnPrefab;
        [SerializeField] private float delayBeforeDissolveSeconds = 2f;
        [SerializeField] private float delayForFireOnGridSeconds= 3f;
        
        
        [SerializeField] private float burnDuration = 2f;
        
        [SerializeField] private float hideCoinsOnTargetVideoElapsedPercentage = 0.5f;
        
        [SerializeField] private Ease symbolAppearEaseKind = Ease.InCubic;
        [SerializeField] private float symbolAppearEaseDuration = 1f;
        
        private WFD_Grid wfdGrid;
        private int symbolsToBurnCount;
        private int burnedSymbolsCount;
        private CabinetLightController cabinetLightController;
        private TimedEvents _timedEvents = new();
        
        protected void Start()
        {
            wfdGrid = modularGrid as WFD_Grid;
            // Subscriptions made here are removed in OnDestroy.
            wfdGrid.EvtStateChanged += OnGridStateChanged;
            collectorController.EvtUpdateFinished += OnCollectorUpdate;
            // Pre-instantiates symbolsToBurnCacheCount overlay copies; BurnSymbols takes them from
            // the pool by the prefab's name.
            Singleton<PoolHandler>.Instance.AddPoolAndInstantiate(symbolsToBurnPrefab.gameObject, symbolsToBurnCacheCount);
            cabinetLightController = AbstractGameLayout.InstanceAs<GameLayout>().cabinetLightController;
        }
        
        protected void OnDestroy()
        {
            wfdGrid.EvtStateChanged -= OnGridStateChanged;
            collectorController.EvtUpdateFinished -= OnCollectorUpdate;
        }
        
        private void Update()
        {
            // Needed for the delayed MoveToNextState queued after the last burn.
            _timedEvents.ProcessEvents();
        }
        
        private void OnCollectorUpdate()
        {
            // Nothing happens until the collector is full; below the max count each update is
            // ignored.
            if (collectorController.CurrentCollectCount < collectorController.MaxCollectCount)
            {
                return;
            }

            // The burn starts delayForFireOnGridSeconds after the collector fills.
            InvokeAlternatives.Invoke(this, delayForFireOnGridSeconds, PlayBurnVideo); 
        }

        private void PlayBurnVideo()
        {
            BurnSymbols();
        }

        private void OnVideoUpdate(float ratioPercentage)
        {
            if (ratioPercentage < hideCoinsOnTargetVideoElapsedPercentage)
            {
                return;
            }

            collectorController.ResetCollector();
        }
        
        protected void OnGridStateChanged(GridState currentState, GridState lastState)
        {
        }
        
        private void SymbolDissolve(WFD_GridSlot slot, float value)
        {
            // Writes the dissolve amount to the overlay's material; BurnSymbols sets it to 1
            // before the burn starts.
            slot.Image.material.SetFloat("_Dissolve", value);
        }

        private void BurnSymbols()
        {
            WFD_GridData gridData = (WFD_GridData)modularGrid.currentData;

            // Without data or a bonus name, the method returns without moving the state on.
            if (gridData == null)
            {
                log.DEBUG(LogCategory.SUBSTITUTION, "current data is null");
                return;
            }
            if (string.IsNullOrEmpty(gridData.bonusName))
            {
                log.DEBUG(LogCategory.SUBSTITUTION, "bonusName is null or empty");
                return;
            }
            
            SubstitutionData substData = null;

            // The first match wins: "collect", "bonus1" and "bonus2" use the grid's own
            // substitution data even if the name also contains the collector symbol name.
            if (gridData.bonusName.Contains("collect") || gridData.bonusName.Contains("bonus1") || gridData.bonusName.Contains("bonus2"))
            {
                if (gridData.substitutionData == null)
                {
                    log.DEBUG(LogCategory.SUBSTITUTION, "SubstitutionData is null for collector step");
                    MoveToNextState();
                    return;
                }

                substData = gridData.substitutionData;
            }
            else if (gridData.bonusName.Contains(collectorController.CollectorSymbolType.ToString()))
            {
                // For the collector symbol bonus, the substitution of the first free play is used.
                if (gridData.WFDfreeplaysData.plays == null || gridData.WFDfreeplaysData.plays.Length == 0)
                {
                    log.DEBUG(LogCategory.SUBSTITUTION, "freeplaysData.plays is null or empty for collector step");
                    MoveToNextState();
                    return;
                }

                substData = gridData.WFDfreeplaysData.plays[0].SubstitutionData;
            }
            else
            {
                // An unknown bonus name still advances the state so the flow does not stall.
                log.WARNING(GameLogCategory.EVENT_DATA, $"Could not find target bonus. name:{gridData.bonusName}");
                MoveToNextState();
                return;
            }

            if (substData != null)
            {
                // Counters are reset here and compared in each dissolve callback to detect when
                // the last burn ends.
                symbolsToBurnCount = substData.substitutionCoord.Count;
                burnedSymbolsCount = 0;

                foreach (var position in substData.substitutionCoord)
                {
                    // Substitution coordinates are grid positions turned into the flat slot index.
                    int index = modularGrid.BiToOneDimensionalIterator(position);
                    WFD_GridSlot slot = modularGrid.Slots[index] as WFD_GridSlot;

                    RectTransform slotRT = slot.transform as RectTransform;

                    GameObject slotObj = Singleton<PoolHandler>.Instance.GetObject(symbolsToBurnPrefab.gameObject.name);
                    WFD_GridSlot slotToBurn = slotObj.GetComponent<WFD_GridSlot>();

                    //Setup props
                    slotToBurn.SetAlpha(0);
                    // The overlay shares the slot's parent and copies its anchors, offsets and
                    // position, so it sits exactly on top of the slot.
                    slotToBurn.transform.SetParent(slot.transform.parent);
                    slotToBurn.Image.material.SetFloat("_Dissolve", 1);
                    
                    RectTransform slotToBurnRT = slotToBurn.transform as RectTransform;
                    slotToBurnRT.anchorMin = slotRT.anchorMin;
                    slotToBurnRT.anchorMax = slotRT.anchorMax;
                    slotToBurnRT.offsetMin = slotRT.offsetMin;
                    slotToBurnRT.offsetMax = slotRT.offsetMax;
                    slotToBurnRT.anchoredPosition3D = slotRT.anchoredPosition3D;
                    slotToBurnRT.localScale = Vector3.one;

                    slotToBurn.SetSymbol(slot.Symbol);
                    
                    if (slot.Symbol == SymbolType.Coin)
                    {
                        // Coins keep their collected colour on the overlay so the copy matches
                        // what was on screen.
                        slotToBurn.SetCollectedColor();
                    }

                    slotToBurn.SetAlpha(1);

                    // The original slot is hidden by scale, not alpha, and grows back when the
                    // dissolve ends.
                    slot.transform.localScale = Vector3.zero;

                    // Waits delayBeforeDissolveSeconds, then for burnDuration feeds each step's
                    // ratio into _Dissolve; sparks start with the burn and the last callback swaps
                    // the symbol.
                    StartCoroutine(CoroutineUtility.LerpRoutine(delayBeforeDissolveSeconds, burnDuration, 1, -1, (time, timeRatio) => SymbolDissolve(slotToBurn, timeRatio), slotToBurn.sparksParticle.Play,
                            () =>
                            {
                                // substData.prizeSymbols is indexed by the same flat index as the
                                // slots.
                                slot.SetSymbol(substData.prizeSymbols[index]);

                                //Set values to slot win multiple symbol
                                if (slot.Symbol == SymbolType.RedWild )
                                {
                                    WFD_FreeplaysData freeplaysData = modularGrid.currentData.freeplaysData as WFD_FreeplaysData;
                                    // The index is split as five columns per row, so index 12
                                    // gives reel 2 and row 2.
                                    int reelIndex = index % 5;
                                    int symbolIndex = Mathf.FloorToInt(index / 5);
                                    
                                    if (freeplaysData != null)
                                    {
                                        slot.SetPrizeText(freeplaysData.prizes[0][reelIndex][symbolIndex]);
                                    }
                                }

                                slot.transform.DOScale(Vector3.one, symbolAppearEaseDuration).SetEase(symbolAppearEaseKind);

                                slotToBurn.sparksParticle.Stop();
                                slotToBurn.SetAlpha(0);
                                // The overlay goes back to the pool for the next burn.
                                Singleton<PoolHandler>.Instance.StoreObject(slotToBurn.gameObject);

                                burnedSymbolsCount++;
                                // Only the last finished dissolve schedules the state change,
                                // after delayToNextState.
                                if (burnedSymbolsCount >= symbolsToBurnCount)
                                {
                                    _timedEvents.AddTimedEvent("DelayedMoveToNextState", delayToNextState, MoveToNextState);
                                }
                            }
                        )
                    );
                    
                    // The data symbol changes now, before the visible slot does.
                    modularGrid.currentData.symbols[index] = substData.prizeSymbols[index];

                    // Prize text is set from the first free play's prize table at once, while the
                    // slot is still hidden by scale.
                    if (modularGrid.currentData.hasSymbolValues &&
                        substData.prizeSymbols[index] == wfdGrid.SymbolForSubstitutionValues)
                    {
                        WFD_FreeplaysData freeplaysData = modularGrid.currentData.freeplaysData as WFD_FreeplaysData;
                        int reelIndex = index % 5;
                        int symbolIndex = Mathf.FloorToInt(index / 5);
                        if (freeplaysData != null)
                        {
                            slot.SetPrizeText(freeplaysData.prizes[0][reelIndex][symbolIndex]);
                        }
                    }
                    else
                    {
                        slot.HidePrizeText();
                    }

                    // The slot is unfaded now, so it is not dimmed when it scales back in.
                    UnFadeTargetSlot(slot);
                }
            }
        }

        protected virtual void MoveToNextState()
        {
            AbstractGameController.Instance.TakeGameRecall("Substitution Finished");
            
            WFD_GridData wfdCurrentData = (WFD_GridData)modularGrid.currentData;

            // bonus2 tickets always end here, whatever their wins.
            bool isBonus2 =
                !string.IsNullOrEmpty(wfdCurrentData.bonusName) &&
                (wfdCurrentData.bonusName.Contains("bonus2"));
            
            bool isFreeplays =
                !string.IsNullOrEmpty(wfdCurrentData.bonusName) &&
                wfdCurrentData.bonusName.Contains(collectorController.CollectorSymbolType.ToString()) &&
                wfdCurrentData.WFDfreeplaysData.plays != null && 
                wfdCurrentData.WFDfreeplaysData.plays.Length > 0;
            
            bool hasWins =
                !string.IsNullOrEmpty(wfdCurrentData.bonusName) &&
                isFreeplays &&
                wfdCurrentData.WFDfreeplaysData.plays[0].winlinesData?.Length > 0;
            
            // noWins needs a non-null empty winlinesData; a null winlinesData makes it false, so
            // the flow goes to WinLine.
            bool noWins =
                wfdCurrentData.winlinesData?.Length == 0 &&
                !hasWins;
        
            // For example, a collector bonus with no base win lines but wins in its first free
            // play has hasWins true, so it goes to WinLine.
            if (isBonus2 || noWins)
            {
                modularGrid.CurrentState = GridState.None;
                modularGrid.EndCurrentTicket();
            }
            else
            {
                modularGrid.CurrentState = GridState.WinLine;
            }
        }

        private void UnFadeTargetSlot(AbstractGridSlot slot)
        {
            fadeController.UnFadeTargetObject(slot.transform, slot.Symbol == SymbolType.Scatter || slot.Symbol == SymbolType.IdolRed);
        }
    }
}
