/*
 * Drives the visuals of one grid symbol. It picks the appear and hide timelines for reel or
 * cascade spins. It plays per-symbol timelines looked up in a shared config asset. While the reel
 * moves, it shows a random sprite on a duplicate renderer. Each animation trigger resolves the
 * current Symbol through GetSymbolConfig and hands the timeline it finds to the single
 * symbolAnimationDirector, so a new trigger replaces whatever asset was playing. ResetAnimation
 * undoes both the symbol timeline and the win-line frame.
 */
using _Core._Scripts.BaseScripts;
using Grid.OldModularGrid;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Games.RTR2._Scripts.Grid
{
    public class RTR_GridSlotSymbol : IJP_GridSlotSymbol
    {
        [SerializeField] private RTR_SymbolConfigScriptableObject symbolsAnimationConfig;
        
        [Header("Winline Animation frame")]
        [SerializeField] private PlayableDirector winlineFrameAnimationDirector;

        [Header("Spin Type")] 
        [SerializeField] private GameSpinType revealSpinType;
        
        [Header("Reel Spin Director")]
        [SerializeField] private PlayableDirector apperReelSpinDirector;
        [SerializeField] private PlayableDirector hideReelSpinDirector;
        
        [Header("Cascade Spin Director")]
        [SerializeField] private PlayableDirector apperCascadeSpinDirector;
        [SerializeField] private PlayableDirector hideCascadeSpinDirector;
        
        [SerializeField] private SpriteRenderer duplicateReelSlot;
        
        private const int originalOrderInLayer = 17;
        private const int orderInLayerInFrontOfFrame = 19;
        
        
        private void Start()
        {
            UpdateRevealSpinType();
        }

        public override void UpdateGameSpinType()
        {
            UpdateRevealSpinType();
        }

        /// <summary>
        /// Reel spins use the reel pair of directors, and every other reveal type falls back to the
        /// cascade pair. Without a GameSpinType reference, the inherited directors are left as they
        /// are.
        /// </summary>
        public void UpdateRevealSpinType()
        {
            if(revealSpinType == null)
                return;
            
            if (revealSpinType.RevealSpinType == global::Grid.OldModularGrid.RevealSpinType.Reel)
            {
                appearDirector = apperReelSpinDirector;
                hideDirector = hideReelSpinDirector;
            }
            else
            {
                appearDirector = apperCascadeSpinDirector;
                hideDirector = hideCascadeSpinDirector;
            }
        }

        /// <summary>
        /// Linear search that returns the first entry whose SymbolType matches Symbol, or null when
        /// none match, so callers must check HasValue before reading a timeline.
        /// </summary>
        private SymbolConfig? GetSymbolConfig()
        {
            for (var i = 0; i < symbolsAnimationConfig.SymbolConfigs.Count; i++)
            {
                var symbolConfig = symbolsAnimationConfig.SymbolConfigs[i];
                if (Symbol == symbolConfig.SymbolType)
                    return symbolConfig;
            }
            return null;
        }

        /// <summary>
        /// Swaps the asset on the shared director before playing it. The default wrap mode None
        /// means the timeline neither holds its last frame nor loops.
        /// </summary>
        private void PlayAnimationDirector(TimelineAsset timelineAsset, DirectorWrapMode Mode = DirectorWrapMode.None)
        {
            symbolAnimationDirector.playableAsset = timelineAsset;
            symbolAnimationDirector.extrapolationMode = Mode;
            symbolAnimationDirector.Play();
        }
        
        public override void SetSymbol(SymbolType type)
        {
            base.SetSymbol(type);
        }

        /// <summary>
        /// Only Feeder, FeederCollectionSymbol and Coin react here. Each plays its win-line
        /// timeline when the config has one, then its own sound. The sound plays even when no
        /// timeline is found.
        /// </summary>
        public override void TriggerAnimation()
        {
            if (Symbol == SymbolType.Feeder || Symbol == SymbolType.FeederCollectionSymbol || Symbol == SymbolType.Coin)
            {
                var selectedSymbolConfig = GetSymbolConfig();
                if (selectedSymbolConfig.HasValue && !!selectedSymbolConfig.Value.SymbolWinLineDirector)
                    PlayAnimationDirector(selectedSymbolConfig.Value.SymbolWinLineDirector,DirectorWrapMode.None);
                
                if(Symbol == SymbolType.Feeder)
                    SoundManager.Instance.PlaySingle("DFR2_feeder_win");
                else if (Symbol == SymbolType.FeederCollectionSymbol)
                    SoundManager.Instance.PlaySingle("DFR2_scatter_win");
                else if (Symbol == SymbolType.Coin)
                    SoundManager.Instance.PlaySingle("DFR2_coin_win");
            }
        }

        /// <summary>
        /// Unlike TriggerAnimation, this plays the win-line timeline for any symbol that has one in
        /// the config, and it plays no sound.
        /// </summary>
        public void TriggerWinAnim()
        {
            var selectedSymbolConfig = GetSymbolConfig();
            if (selectedSymbolConfig.HasValue && !!selectedSymbolConfig.Value.SymbolWinLineDirector)
                PlayAnimationDirector(selectedSymbolConfig.Value.SymbolWinLineDirector,DirectorWrapMode.None);
        }

        public void TriggerWinLineFrame()
        {
            winlineFrameAnimationDirector.Play();
        }
        
        public override void TriggerLandingAnimation()
        {
            var selectedSymbolConfig = GetSymbolConfig();
            if (selectedSymbolConfig.HasValue && !!selectedSymbolConfig.Value.SymbolLandingDirector)
                PlayAnimationDirector(selectedSymbolConfig.Value.SymbolLandingDirector);
        }

        public void TriggerIdleBreakAnimation()
        {
            var selectedSymbolConfig = GetSymbolConfig();
            if (selectedSymbolConfig.HasValue && !!selectedSymbolConfig.Value.SymbolIdleBreakerDirector)
                PlayAnimationDirector(selectedSymbolConfig.Value.SymbolIdleBreakerDirector);
        }

        /// <summary>
        /// A timeline caught mid-play is first jumped to its last frame and evaluated, so the
        /// symbol is left in the pose the animation ends on rather than a half-played one. The
        /// asset is then cleared so the next trigger starts from nothing.
        /// </summary>
        public override void ResetAnimation()
        {
            m_SpriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
            if (symbolAnimationDirector)
            {
                if(symbolAnimationDirector.state == PlayState.Playing)
                {
                    symbolAnimationDirector.time = symbolAnimationDirector.duration;
                    symbolAnimationDirector.Evaluate();
                }
                symbolAnimationDirector.Stop();
                symbolAnimationDirector.playableAsset = null;
            }

            if (winlineFrameAnimationDirector)
            {
                if (winlineFrameAnimationDirector.state == PlayState.Playing)
                    winlineFrameAnimationDirector.Stop();
            }

            ResetWinLineFrame();
        }

        /// <summary>
        /// Rewinding to time 0 and evaluating applies the frame timeline's first frame without
        /// playing it.
        /// </summary>
        public void ResetWinLineFrame()
        {
            if (winlineFrameAnimationDirector)
            {
                winlineFrameAnimationDirector.time = 0;
                winlineFrameAnimationDirector.Evaluate();
            }
        }

        public override void AppearRaw()
        {
            m_SpriteRenderer.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// While the reel moves (status true), the duplicate renderer shows a random symbol's
        /// sprite. If no preset exists for that symbol, the previous sprite stays. A false status
        /// clears the sprite.
        /// </summary>
        public void ReelMoveStatus(bool status)
        {
            if(duplicateReelSlot == null)
                return;
            
            if (status)
            {
                var symbolVisualPreset = PulltabsPlayer.Instance.ActiveGameData.GetSymbolPresets(GetRandomSymbol());
                if(symbolVisualPreset == null)
                    return;
                
                duplicateReelSlot.sprite = symbolVisualPreset.sprite;
            }
            else
            {
                duplicateReelSlot.sprite = null;
            }
        }
        
        /// <summary>
        /// Integer Random.Range excludes its upper bound, so the result is one of the first six
        /// entries returned by Enum.GetValues, at indices 0 to 5.
        /// </summary>
        SymbolType GetRandomSymbol()
        {
            var symbols = (SymbolType[])System.Enum.GetValues(typeof(SymbolType));
            var randomIndex = Random.Range(0, 6);
            return symbols[randomIndex];
        }
    }
}
