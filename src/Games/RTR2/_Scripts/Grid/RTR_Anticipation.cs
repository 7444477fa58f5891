/*
 * Runs the anticipation step of a modular grid reveal through a queue of timed events. Entering
 * the Anticipation grid state switches the reveal to Hide. Update then schedules PlayAnticipation
 * after hideAnimationTime plus delayAfterHide, and it processes the queue every frame.
 * PlayAnticipation starts the spine animation, and EndAnticipation follows after
 * delayToFinishAnticipation. StartShowState runs delayToRevealAfterAnticipation later, which with
 * the defaults is 2.8 s and then 3.55 s after the animation starts. After the show,
 * MoveToNextState picks the grid state that follows.
 */
using System;
using UnityEngine;
using Grid.OldModularGrid;

#pragma warning disable 618
namespace Games.RTR2._Scripts.Grid
{
    // Modular Grid Anticipation logic
    public class RTR_Anticipation : BaseModularGridReveal
    {
        [SerializeField] 
        private SpineControllerBase anticipationAnimation;

        [Header("Anticipation")] 
        [SerializeField]
        private float delayToFinishAnticipation = 2.8f;
        [SerializeField]
        private float delayToRevealAfterAnticipation = 0.75f;
        

        public event Action EvtAnticipationStarted;
        public event Action EvtAnticipationFinished;
        
        /// <summary>
        /// Only the move into Anticipation does anything here. Setting the reveal state to Hide and
        /// clearing expectation data makes Update start the hide-then-anticipate chain from a known
        /// point.
        /// </summary>
        protected override void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            if (currentState == GridState.Anticipation)
            {
                currentRevealState = RevealEventKind.Hide;
                currentExpectationData = null;
                StartHideState();
            }
        }
        
        public override void Update()
        {
            switch (currentRevealState)
            {
                case RevealEventKind.Hide:
                {
                    // Update runs every frame, so the IsEmpty guard keeps it from queuing a new
                    // event while one is still pending. Without the guard, a HideStateFinished
                    // event would be added on each frame.
                    if (_timedEvents.IsEmpty)
                    {
                        _timedEvents.AddTimedEvent("HideStateFinished", hideAnimationTime + delayAfterHide, PlayAnticipation);
                    }
                    break;
                }
                case RevealEventKind.Show:
                    if (_timedEvents.IsEmpty)
                    {
                        _timedEvents.AddTimedEvent("EndRevealShowState", GetDelayAfterShowEventFinished(), EndRevealShowState);
                    }

                    break;
            }
            
            _timedEvents.ProcessEvents();
        }

        
        /// <summary>
        /// Timeline: the anticipation animation plays. After delayToFinishAnticipation (2.8 s by
        /// default) the finished event fires, and after delayToRevealAfterAnticipation symbols are shown.
        /// </summary>
        protected void PlayAnticipation()
        {
            anticipationAnimation.PlayAnimation("antecipation_transition", false);
            EvtAnticipationStarted?.Invoke();
            _timedEvents.AddTimedEvent("finishAnimation", delayToFinishAnticipation, EndAnticipation);
            
        }

        private void EndAnticipation()
        {
            EvtAnticipationFinished?.Invoke();
            _timedEvents.AddTimedEvent("ShowSymbols", delayToRevealAfterAnticipation, StartShowState);
        }
        
        protected override void MoveToNextState()
        {
            // Collectables are checked first and win over everything else. The collect step then
            // makes its own choice among None, Substitution and WinLine.
            if (modularGrid.currentData?.collectablesData?.coordsList?.Count > 0)
            {
                UnFadeAllSlots();
                modularGrid.CurrentState = GridState.Collect;
                return;
            }
            // A null winlinesData makes the lifted comparison "null > 0" false, so "== false"
            // counts it as no win lines. With no win lines and no bonus, the ticket ends here.
            if ((modularGrid.currentData?.winlinesData?.Length > 0) == false && 
                modularGrid.currentData.IsBonus == false)
            {
                UnFadeAllSlots();
                modularGrid.CurrentState = GridState.None;
                modularGrid.EndCurrentTicket();
                return;
            }

            if ((modularGrid as RTR_Grid).HasSuperSymbol)
            {
                modularGrid.CurrentState = GridState.Substitution;
                return;
            }
            

            modularGrid.CurrentState = GridState.WinLine;
        }
    }
}
