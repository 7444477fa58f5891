/*
 * Shows a cash prize when the linked grid enters its Prize state, then moves the grid on to its
 * next state. Start subscribes to the grid's state-change event, and OnDestroy removes the
 * subscription. Entering Prize schedules ShowThePrize after showPrizeDelay seconds using Invoke.
 * ShowPrize writes the formatted amount to the text. If a director is set, it plays it and waits
 * for the director's stopped event before advancing; without one, it advances at once. Subclasses
 * can override GetPrize and MoveToNextState to change the amount and the state that follows.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace Grid.OldModularGrid
{
    public abstract class BaseModularGridPrize : MonoBehaviour
    {
        [SerializeField]
        protected TMP_Text prizeText;
        
        [SerializeField]
        protected PlayableDirector prizeDirector;

        [SerializeField]
        protected ModularGrid modularGrid;

        [SerializeField]
        private float showPrizeDelay = 0.5f;

        public event System.Action EvtPrizeAnimationFinished;

        protected virtual void Start()
        {
            if (modularGrid)
                modularGrid.EvtStateChanged += OnGridStateChanged;
        }

        protected virtual void OnDestroy()
        {
            if (modularGrid)
                modularGrid.EvtStateChanged -= OnGridStateChanged;
        }

        private void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            // Only a change into Prize schedules a prize; every other state change is ignored.
            if (currentState != GridState.Prize)
                return;
            
            Invoke(nameof(ShowThePrize), showPrizeDelay);
        }
        
        protected virtual int GetPrize()
        {
            // Without current data the prize is 0, which ShowPrize treats as no prize and skips
            // straight to the next state.
            if(modularGrid.currentData != null)
            {
                return modularGrid.currentData.totalPrize;
            }
            
            return 0;
        }

        protected virtual void MoveToNextState()
        {
            modularGrid.CurrentState = GridState.WinLineLoop;
        }
        
        private void ShowThePrize()
        {
            ShowPrize(GetPrize());
        }

        protected void ShowPrize(int totalPrize)
        {
            // A zero or negative amount sets no text and plays nothing. For example, 0 goes
            // directly to MoveToNextState, while 250 is formatted into the text before playing or
            // advancing.
            if(totalPrize <= 0)
            {
                MoveToNextState();
                
                return;
            }
            if (prizeText)
                prizeText.text = PulltabsUtility.FormatCash(totalPrize);

            // With a director, advancing to the next state depends on its stopped event.
            if (prizeDirector) 
            {
                // The handler removes itself when it runs, so each ShowPrize adds one subscription
                // that is dropped on the director's first stop.
                prizeDirector.stopped += PrizeAnimationFinished;
                prizeDirector.Play();
            }
            else
            {
                MoveToNextState();
            }
        }

        protected virtual void PrizeAnimationFinished(PlayableDirector director)
        {
            // Unsubscribing first means a later stop of the same director does not advance the
            // grid a second time. The finished event is raised before the state changes, so
            // listeners run while the grid is still in its current state.
            director.stopped -= PrizeAnimationFinished;
            
            EvtPrizeAnimationFinished?.Invoke();
            
            MoveToNextState();
        }

        //Receives signal to take recall from timeline
        public void TakePrizeGameRecall()
        {
            Singleton<AbstractGameController>.Instance.TakeGameRecall("WinLine Value");
        }
    }
}
