/*
 * Plays grid sounds in response to grid events. It plays the anticipation clip when the grid
 * enters Anticipation and the reveal-out clip when reveal-out starts. On entering WinLine it plays
 * the one configured clip for the highest-ranked symbol among the current win lines. Subscriptions
 * are made in Start and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Grid.OldModularGrid;
using com.telbeno.cabinet;
using com.telbeno.common.log;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_GridAudio : MonoBehaviour
    {
        [SerializeField]
        RTR_Grid grid;

        [Header("Anticipation")] 
        [SerializeField]
        CustomAudioClip anticipationStartedCustomAudioClip;

        [Header("Reveal")] 
        [SerializeField]
        CustomAudioClip revealOutCustomAudioClip;
        
        [Header("WinLines")] 
        [SerializeField]
        CustomAudioClip winLineCustomAudioClip;
        [SerializeField]
        private List<RTR_WinLineAudioClipConfig> winLineAudioClipConfigs;

        protected RTR_GameController gameController
        {
            get { return Singleton<AbstractGameController>.InstanceAs<RTR_GameController>(); }
        }
        
        void Start()
        {
            grid.EvtStateChanged += OnGridStepStateChanged;
            grid.OnRevealSymbolsOutStartedEvent += PlayRevealOut;
        }

        void OnDestroy()
        {
            grid.EvtStateChanged -= OnGridStepStateChanged;
            grid.OnRevealSymbolsOutStartedEvent -= PlayRevealOut;
        }
        

        void PlayRevealOut()
        {
            // The null-conditional call skips unassigned clips, as with the anticipation clip
            // below.
            revealOutCustomAudioClip?.Play();
        }

        private void OnGridStepStateChanged(GridState currentState, GridState lastState)
        {
            // States other than Anticipation and WinLine play nothing here.
            switch (currentState)
            {
                case GridState.Anticipation:
                    anticipationStartedCustomAudioClip?.Play();
                    break;
                
                case GridState.WinLine:
                    OnWinLineState();
                    break;
            }
        }

        private void OnWinLineState()
        {
            PlayHigherSymbolWinLineAudioClip(grid.currentData.winlinesData);
        }

        private void PlayHigherSymbolWinLineAudioClip(WinlineData[] winlinesData)
        {
            if (winlinesData == null)
            {
                return;
            }
            
            // Starts from the enum's member count minus one, which is the last member when the
            // values run from 0 upward without gaps.
            SymbolType higherSymbol = (SymbolType) (Enum.GetValues(typeof(SymbolType)).Length - 1);
            
            for(int i=0; i<winlinesData.Length;i++)
            {
                WinlineData winLine = winlinesData[i];
                // A lower enum value ranks higher, so the loop keeps the smallest symbol value.
                // For example, lines with symbols 5, 2 and 7 select 2.
                if (winLine.symbol <= higherSymbol)
                {
                    higherSymbol = winLine.symbol;
                }
            }
            
            // Only the first config whose Type matches is played. If none matches, nothing plays,
            // and an empty win-line array leaves the starting value to be matched.
            for (int i = 0; i < winLineAudioClipConfigs.Count; i++)
            {
                RTR_WinLineAudioClipConfig winLineAudioClipConfig = winLineAudioClipConfigs[i];
                if (winLineAudioClipConfig.Type == higherSymbol)
                {
                    winLineAudioClipConfig.SymbolAudioClip.Play();
                    break;
                }
            }
        }
        
    }
}
