/*
 * Shows the ticket's total prize when the grid enters the Prize state: it writes the formatted
 * amount into the text field, plays the prize timeline with its audio, and moves the grid to
 * WinLineLoop when the timeline stops. A zero or negative prize, or a missing timeline, moves
 * straight to WinLineLoop without waiting.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using Object = UnityEngine.Object;

namespace _Core._Scripts
{
    public abstract class WFD_BaseModularGridPrize : MonoBehaviour
    {
        [SerializeField] protected TMP_Text prizeText;
        [SerializeField] protected PlayableDirector prizeDirector;
        [SerializeField] protected WFD_ModularGrid modularGrid;
        [SerializeField] protected CustomAudioClip win_collectionCustomAudioClip;
        
        protected virtual void Start()
        {
            if (modularGrid)
                modularGrid.EvtStateChanged += OnGridStateChanged;
        }
        
        private void OnDestroy()
        {
            if (modularGrid)
                modularGrid.EvtStateChanged -= OnGridStateChanged;
        }
        
        private void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            if (currentState != GridState.Prize) return;
            
            var totalPrize = GetPrize();
            ShowPrize(totalPrize);
        }

        protected virtual int GetPrize()
        {
            // With no ticket data the prize is 0, which makes ShowPrize skip directly to the next
            // state.
            if(modularGrid.currentData != null)
                return modularGrid.currentData.totalPrize;

            return 0;
        }

        protected virtual void MoveToNextState()
        {
            modularGrid.CurrentState = GridState.WinLineLoop;
        }	

        protected void ShowPrize(int totalPrize)
        {
            // Returns before any text or animation is touched, so the previous prize text stays on
            // screen.
            if (totalPrize <= 0)
            {
                MoveToNextState();
                return;
            }

            if (prizeText)
            {
                prizeText.text = PulltabsUtility.FormatCash(totalPrize, false);
            }
            
            if (prizeDirector)
            {
                // Subscribed before Play; PrizeAnimationFinished removes itself, so repeated
                // prizes do not stack handlers.
                prizeDirector.stopped += PrizeAnimationFinished;
                prizeDirector.Play();
                // Plays only when a timeline exists, and this clip has no null check.
                win_collectionCustomAudioClip.Play();
            }
            else
            {
                MoveToNextState();
            }
        }
        
        protected void PrizeAnimationFinished(PlayableDirector director)
        {
            director.stopped -= PrizeAnimationFinished;
            MoveToNextState();
        }

        public void TakePrizeGameRecall()
        {
            Singleton<AbstractGameController>.Instance.TakeGameRecall("WinLine Value", 0);
        }
    }
}
