/*
 * Drives the grid's anticipation phase: on entering the Anticipation state it starts a cabinet
 * light sequence, schedules a timed swap of every slot to its final symbol and plays the
 * anticipation timeline. The swap sits in a TimedEvents queue that Update drains each frame, so it
 * fires delayToSwapSymbols seconds after the reveal starts. When the timeline stops, the grid
 * moves to Collect, None or WinLine from the ticket data, and the reveal-finished event is raised.
 * With no timeline, only the reveal-finished event is raised, and no state change is made here.
 */
using UnityEngine;
using UnityEngine.Playables;
using Object = UnityEngine.Object;
using SlotsGame.SharedResources;

namespace _Core._Scripts
{
    public abstract class WFD_BaseModularGridAnticipation : MonoBehaviour
    {
        [SerializeField] protected WFD_ModularGrid modularGrid;
        [SerializeField] protected AbstractFadeController fadeController;
        [SerializeField] protected Games.WFD2._Scripts.WFD_CollectablesManager collectManager;
        [Header("0 = will automatically get half anticipation timeline time")]
        [SerializeField] protected float delayToSwapSymbols;
        [SerializeField] protected PlayableDirector anticipationDirector;
        
        /// <summary>
        /// Ticket symbols indexed like modularGrid.Slots, stored by RevealStarted and read later
        /// when the timed swap fires.
        /// </summary>
        protected SymbolType[] symbolTypes;
        protected TimedEvents timedEvents = new TimedEvents();
        
        protected virtual void Start()
        {
            if (modularGrid)
                modularGrid.EvtStateChanged += OnGridStateChanged;
            
            // Example: a 3 s timeline with the field left at 0 swaps symbols 1.5 s into the
            // reveal; any nonzero inspector value is kept as is.
            if (delayToSwapSymbols == 0 && anticipationDirector)
                delayToSwapSymbols = (float)(anticipationDirector.duration * 0.5);
        }
        
        protected virtual void OnDestroy()
        {
            if (modularGrid)
                modularGrid.EvtStateChanged -= OnGridStateChanged;
        }

        protected virtual void Update()
        {
            // Without this per-frame pump the scheduled Reveal swap would never run.
            timedEvents.ProcessEvents();
        }

        protected virtual void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            if (currentState != GridState.Anticipation) return;
            GameLayout.InstanceAs<GameLayout>().cabinetLightController.PlaySequence("Anticipation", "BaseGame_Idle", 4f);
            // currentData is dereferenced for its symbols before the null-conditional, so it must
            // be set whenever this state is entered.
            RevealStarted(modularGrid.currentData.symbols, modularGrid.currentData?.expectationsData);
        }

        protected virtual void RevealStarted(SymbolType[] symbolTypesParam, ExpectationData[] currentDataExpectationsData)
        {
            symbolTypes = symbolTypesParam;
            timedEvents.AddTimedEvent("Reveal", delayToSwapSymbols, SetAllSymbols);

            if (anticipationDirector)
            {
                // The handler removes itself when called, so each reveal leaves no extra
                // subscription behind.
                anticipationDirector.stopped += OnAnticipationTimelineFinished;
                anticipationDirector.Play();
            }
            else
            {
                modularGrid.InvokeRevealFinishedEvent();
            }
        }

        protected virtual void SetAllSymbols()
        {
            for (var i = 0; i < modularGrid.Slots.Count; i++)
            {
                var currentSlot = modularGrid.Slots[i];
                // symbolTypes needs at least as many entries as there are slots, or this index
                // goes out of range.
                currentSlot.SetSymbol(symbolTypes[i]);
                SetSlotValue(currentSlot, i);
            }
            
            UnFadeAllSlots();
        }

        protected virtual void SetSlotValue(AbstractGridSlot slot, int slotIndex)
        {
        }

        protected virtual void OnAnticipationTimelineFinished(PlayableDirector director)
        {
            director.stopped -= OnAnticipationTimelineFinished;
            // The state change happens before the reveal-finished event, so listeners already see
            // the new state.
            MoveToNextState();
            modularGrid.InvokeRevealFinishedEvent();
        }

        protected virtual void MoveToNextState()
        {
            Singleton<AbstractGameController>.Instance.TakeGameRecall("Reveal Ended", 0);
            
            // Collectables win over bonus and win-line outcomes; a bonus or missing win lines ends
            // the reveal with the grid idle.
            if (collectManager.HasCollectables(modularGrid.currentData.symbols))
            {
                modularGrid.CurrentState = GridState.Collect;
            }
            else if (modularGrid.currentData.IsBonus || modularGrid.currentData.winlinesData == null)
            {
                modularGrid.CurrentState = GridState.None;
                Singleton<AbstractGameController>.Instance.RevealInEnded();
            }
            else
            {
                modularGrid.CurrentState = GridState.WinLine;
            }
        }

        protected virtual void UnFadeAllSlots()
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
    }
}
