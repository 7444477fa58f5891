/*
 * Drives one symbol cell on the Lucky Lease grid: it swaps sprites, picks which appear and hide
 * timelines are used according to the configured reveal spin type, and plays per-symbol landing,
 * win-line and idle-break timelines looked up in a scriptable config. CHEST, MOON, BARREL and
 * DIAMOND get special handling: they are drawn at a higher sorting order, shown outside the mask
 * while their win animation runs, and on final reveal their sprite is moved under a separate spawn
 * transform until AddBackToParent returns it. ResetAnimation and OnSkip bring the cell back to a
 * resting pose.
 */
using System;
using System.Collections.Generic;
using _Core._Scripts.BaseScripts;
using Games.RTR2._Scripts.Grid;
using Grid.OldModularGrid;
using SlotsGame.SharedResources;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Games.RTR2._Scripts
{
    public class RTR_LuckyLeaseGridSlotSymbol : IJP_GridSlotSymbol
    {
        private const float RevealRandomSymbolChangeInterval = 0.15f;
        /// <summary>
        /// Subtracted from a positive revealDelay so the bonus-symbol move and its animation start
        /// this many seconds earlier.
        /// </summary>
        private const float DelayAfterReveaSymbol = 0.1f;
        private const int RevealRandomSymbolIterations = 13;

        /// <summary>
        /// Second renderer that copies the sprite of ordinary symbols; it is turned off for symbols
        /// RTR_Utils treats as Firelink symbols.
        /// </summary>
        [SerializeField] protected SpriteRenderer symbolFadeMaskRender = null;
        /// <summary>
        /// Table from symbol type to landing, win-line and idle-break timelines, searched by
        /// GetSymbolConfig.
        /// </summary>
        [SerializeField] private RTR_SymbolConfigScriptableObject symbolsAnimationConfig;
        [SerializeField] private PlayableDirector winlineFrameAnimationDirector;
        [Header("Spin Type")]
        [SerializeField] private GameSpinType revealSpinType;
        [Header("Reel Spin Director")]
        [SerializeField] private PlayableDirector apperReelSpinDirector;
        [SerializeField] private PlayableDirector hideReelSpinDirector;
        [Header("Cascade Spin Director")]
        [SerializeField] private PlayableDirector apperCascadeSpinDirector;
        [SerializeField] private PlayableDirector hideCascadeSpinDirector;
        /// <summary>
        /// Transform the bonus sprite is reparented to in UpdateTheSpawnPoint; SetSpawnPosition can
        /// replace it from code, and a null value turns that step off.
        /// </summary>
        [SerializeField,]private Transform spawnPosition;

        private Coroutine revealRoutine;
        private List<SymbolType> shuffledFireLinkSymbols = new List<SymbolType>();
        WaitWhile WaitingTriggeringAnimation;
        private bool playingTriggerAnimation = false;

        /// <summary>
        /// Sorting orders for ordinary symbols (17) and for the four bonus symbols (19), which draw
        /// in front of the frame.
        /// </summary>
        private const int originalOrderInLayer = 17;
        private const int orderInLayerInFrontOfFrame = 19;

        /// <summary>
        /// Seconds after UpdateGameFinalSprite before the bonus sprite is moved to the spawn point.
        /// </summary>
        [SerializeField] private float revealDelay;

        public void SetSymbolRenderer()
        {
            SetSymbolRenderer(Symbol);
        }

        /// <summary>
        /// Start and UpdateGameSpinType both refresh the director pair, so a spin type changed at
        /// runtime takes effect the next time UpdateGameSpinType is called.
        /// </summary>
        void Start()
        {
            UpdateRevealSpinType();
        }

        public override void UpdateGameSpinType()
        {
            UpdateRevealSpinType();
        }


        public void UpdateRevealSpinType()
        {
            if(revealSpinType.RevealSpinType == RevealSpinType.Reel)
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
        /// Clears symbol and frame timelines, halts any running hide timeline and recentres the
        /// sprite, so a skipped spin leaves the cell in its resting pose.
        /// </summary>
        public void OnSkip()
        {
            ResetAnimation();
            hideDirector.Stop();
            m_SpriteRenderer.transform.localPosition = Vector3.zero;
        }

        private void SetSymbolRenderer(SymbolType symbolType)
        {
            // The preset comes from the active game data; the fade mask mirrors the same sprite
            // only for non-Firelink symbols.
            GameServerData.SymbolVisualPreset symbolConfig = PulltabsPlayer.Instance.ActiveGameData.GetSymbolPresets(symbolType);
            SetSprite(symbolConfig.sprite);
            if (!RTR_Utils.IsFirelinkSymbol(symbolType))
            {
                symbolFadeMaskRender.gameObject.SetActive(true);
                symbolFadeMaskRender.sprite = symbolConfig.sprite;
            }
            else
            {
                symbolFadeMaskRender.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Linear search returning the first config whose SymbolType matches the current Symbol, or
        /// null when the table has no entry, in which case callers play nothing.
        /// </summary>
        private SymbolConfig? GetSymbolConfig()
        {
            for (int i = 0; i < symbolsAnimationConfig.SymbolConfigs.Count; i++)
            {
                SymbolConfig symbolConfig = symbolsAnimationConfig.SymbolConfigs[i];
                if (Symbol == symbolConfig.SymbolType)
                {
                    return symbolConfig;
                }
            }

            return null;
        }

        private void PlayAnimationDirector(TimelineAsset timelineAsset)
        {
            symbolAnimationDirector.playableAsset = timelineAsset;
            // Hold keeps the last frame once the timeline ends, so the symbol stays in its final
            // pose until ResetAnimation stops it.
            symbolAnimationDirector.extrapolationMode = DirectorWrapMode.Hold;
            symbolAnimationDirector.Play();
        }

        public override void SetSymbol(SymbolType type)
        {

            // Bonus symbols sit in front of the frame (order 19), every other symbol goes back to
            // 17; the order is set before the base call swaps the symbol.
            if (type == SymbolType.CHEST || type == SymbolType.MOON || type == SymbolType.BARREL || type == SymbolType.DIAMOND)
            {
                m_SpriteRenderer.sortingOrder = orderInLayerInFrontOfFrame;
            }
            else
            {
                m_SpriteRenderer.sortingOrder = originalOrderInLayer;
            }
            base.SetSymbol(type);
           
        }

        public override void TriggerAnimation()
        {
            if (Symbol == SymbolType.CHEST || Symbol == SymbolType.MOON || Symbol == SymbolType.BARREL || Symbol == SymbolType.DIAMOND)
            {
                // Taking the bonus symbol out of the mask lets its win animation draw past the
                // cell edges; ResetAnimation restores VisibleInsideMask.
                m_SpriteRenderer.maskInteraction = SpriteMaskInteraction.None;
            }

            SymbolConfig? symbolConfig = GetSymbolConfig();
            // A config without a win-line timeline leaves the symbol still, but the frame below
            // still plays.
            if (symbolConfig.HasValue && symbolConfig.Value.SymbolWinLineDirector)
            {
                PlayAnimationDirector(symbolConfig.Value.SymbolWinLineDirector);
            }

            TriggerWinLineFrame();

            // Two seconds later ResetOrder reapplies the front sorting order for bonus symbols.
            Invoke(nameof(ResetOrder), 2);
        }

        public void ResetOrder()
        {
            if (Symbol == SymbolType.CHEST || Symbol == SymbolType.MOON || Symbol == SymbolType.BARREL || Symbol == SymbolType.DIAMOND)
            {
                m_SpriteRenderer.sortingOrder = orderInLayerInFrontOfFrame;
            }
        }

        public void TriggerWinLineFrame()
        {
            winlineFrameAnimationDirector.Play();
        }

        public override void TriggerLandingAnimation()
        {
            SymbolConfig? symbolConfig = GetSymbolConfig();
            if (symbolConfig.HasValue && symbolConfig.Value.SymbolLandingDirector)
            {
                PlayAnimationDirector(symbolConfig.Value.SymbolLandingDirector);
            }
        }

        /// <summary>
        /// Idle breaks use their own timeline slot; nothing plays when the symbol has no config or
        /// no timeline there.
        /// </summary>
        public void TriggerIdleBreakAnimation()
        {
            SymbolConfig? symbolConfig = GetSymbolConfig();
            if (symbolConfig.HasValue && symbolConfig.Value.SymbolIdleBreakerDirector)
            {
                PlayAnimationDirector(symbolConfig.Value.SymbolIdleBreakerDirector);
            }
        }

        public override void ResetAnimation()
        {
            m_SpriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
            if(symbolAnimationDirector)
            {
                // Jumping a playing timeline to its end and evaluating applies its final frame
                // before Stop, so the sprite is not left mid-animation; the asset is then cleared
                // so the next PlayAnimationDirector starts from an empty director.
                if(symbolAnimationDirector.state == PlayState.Playing)
                {
                    symbolAnimationDirector.time = symbolAnimationDirector.duration;
                    symbolAnimationDirector.Evaluate();
                }

                symbolAnimationDirector.Stop();
                symbolAnimationDirector.playableAsset = null;
            }

            if(winlineFrameAnimationDirector && winlineFrameAnimationDirector.state == PlayState.Playing)
            {
                winlineFrameAnimationDirector.Stop();
            }

            // Rewinds the frame to time 0 even when it was not playing, so its first frame is
            // shown.
            ResetWinLineFrame();
        }

        public void ResetWinLineFrame()
        {
            if (winlineFrameAnimationDirector)
            {
                winlineFrameAnimationDirector.time = 0;
                winlineFrameAnimationDirector.Evaluate();
            }
        }

        /// <summary>
        /// Only recentres the sprite; no appear timeline is played here.
        /// </summary>
        public override void AppearRaw()
        {
            m_SpriteRenderer.transform.localPosition = Vector3.zero;
        }

        public void SetMaskInteraction(SpriteMaskInteraction maskInteraction)
        {
            m_SpriteRenderer.maskInteraction = maskInteraction;
        }

        public void UpdateTheSpawnPoint()
        {
            // Without a spawn point the bonus sprite stays in its own cell.
            if (spawnPosition == null) return;

            if(Symbol == SymbolType.CHEST || Symbol == SymbolType.MOON || Symbol == SymbolType.BARREL || Symbol == SymbolType.DIAMOND)
            {
                // The sprite stays under spawnPosition until AddBackToParent moves it back under
                // this cell.
                m_SpriteRenderer?.transform.SetParent(spawnPosition);
                m_SpriteRenderer.transform.localPosition = Vector3.zero;
                PlayBonusRevealAnimation();
                Debug.Log("UpdateTheSpawnPoint");
            }
            
        }

        public override void UpdateGameFinalSprite()
        {            
            // Only bonus symbols record a final type and get their sprite set here; for other
            // symbols the spawn-point step is still scheduled but UpdateTheSpawnPoint does nothing
            // for them.
            if (symbolType == SymbolType.CHEST || symbolType == SymbolType.MOON || symbolType == SymbolType.BARREL || symbolType == SymbolType.DIAMOND)
            {
                finalSymbolType = symbolType;
                GameServerData.SymbolVisualPreset symbolConfig = PulltabsPlayer.Instance.ActiveGameData.GetSymbolPresets(symbolType);
                SetSprite(symbolConfig.sprite);
            }

            //Delay is for the early reveal of the symbol symbols
            //hence subtracting the random value to retain the actual reveal delay

            if (revealDelay > 0)
            {
                // For example revealDelay 0.5 schedules the move at 0.4 seconds.
                Invoke("UpdateTheSpawnPoint", revealDelay - DelayAfterReveaSymbol);
                return;
            }

            // A zero or negative delay is passed through unchanged.
            Invoke("UpdateTheSpawnPoint", revealDelay);
        }

        public void AddBackToParent()
        {
            // Undoes UpdateTheSpawnPoint by putting the sprite back under this cell at its centre.
            m_SpriteRenderer?.transform.SetParent(transform);
            m_SpriteRenderer.transform.localPosition = Vector3.zero;
        }

        public void SetSpawnPosition(Transform spawnPoint)
        {
            this.spawnPosition = spawnPoint;
        }

        /// <summary>
        /// Same landing timeline as TriggerLandingAnimation, played once the sprite sits at the
        /// spawn point.
        /// </summary>
        public void PlayBonusRevealAnimation()
        {
            SymbolConfig? symbolConfig = GetSymbolConfig();
            if (symbolConfig.HasValue && symbolConfig.Value.SymbolLandingDirector)
            {
                PlayAnimationDirector(symbolConfig.Value.SymbolLandingDirector);
            }
        }
    }
}
