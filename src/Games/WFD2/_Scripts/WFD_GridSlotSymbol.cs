/*
 * Shows one grid symbol as a sprite or as a pooled Spine skeleton, using the per-type entry in a
 * symbol config asset, and plays its timelines. SetSymbol resolves the visual preset and config,
 * then resizes the scaling rect, sets up the border images, returns the previous skeleton to the
 * pool and attaches either the sprite or a new skeleton. Appear, Hide and Collect raise a begin
 * event, play a director and raise the matching end event from a one-shot stopped handler.
 * TriggerAnimation, TriggerIdleAnimation and ResetAnimation start and reset the win and idle
 * animations on the symbol director, the win frame director and the active skeleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;
using com.telbeno.common.log;
using Sirenix.OdinInspector;
using UnityEngine.Timeline;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using log = com.telbeno.common.log;
using UnityEngine.Playables;

namespace Games.WFD2._Scripts
{
    public class WFD_GridSlotSymbol : ImageSlotSymbols
    {
        #region Serialized Fields

        [SerializeField] private WFD_SymbolConfigScriptableObject configScriptableObject;

        [SerializeField] private PlayableDirector hideDirector;
        [SerializeField] private PlayableDirector appearDirector;
        [SerializeField] private PlayableDirector expectationDirector;
        [SerializeField] private PlayableDirector symbolAnimationDirector;
        [SerializeField] private PlayableDirector winlineFrameAnimationDirector;
        [SerializeField] private PlayableDirector originalPositionDirector;
        [SerializeField] private PlayableDirector collectDirector;
        [SerializeField] private PlayableDirector dragonEyeCollectDirector;
        [SerializeField] private PlayableDirector combinedCollectDirector;

        [SerializeField] private RectTransform symbolScalingPivotRectTransform;
        [SerializeField] private RectTransform symbolIconFitterTransform;

        [SerializeField] private Transform skeletonGraphicParent;

        [Header("Border")]
        [SerializeField] private Image background;
        [SerializeField] private Image upBorder;
        [SerializeField] private Image downBorder;

        #endregion

        #region Public Fields

        [ReadOnly] public Vector2 revealInScaleTarget = Vector2.one;
        [ReadOnly] public Vector3 revealInSlotPosition;
        /// <summary>
        /// Hidden in the inspector and never read here, so other code must set and use it.
        /// </summary>
        [HideInInspector] public AbstractGridSlot wildHeadSlot;

        /// <summary>
        /// Set once in Awake from the starting position and kept there for later use.
        /// </summary>
        public Vector3 defaultPosition { get; private set; }

        #endregion

        #region Private Fields

        private static readonly ILog log = LoggerFactory.getLogger(typeof(WFD_GridSlotSymbol));

        /// <summary>
        /// Set after the first CacheSkeletonGraphics call, so skeleton pools are built on first
        /// Spine use rather than in Awake.
        /// </summary>
        private bool isSkeletonGraphicCached;
        /// <summary>
        /// The pooled skeleton currently parented under this symbol; null when a sprite is shown.
        /// </summary>
        private SkeletonGraphic activeSkeletonGraphicInstance;


        /// <summary>
        /// Only these symbol types light up their borders in ShowBorder.
        /// </summary>
        HashSet<SymbolType> symbolsWithBorder = new HashSet<SymbolType>() { SymbolType.B1, SymbolType.B2 };
        
        #endregion

        public event Action OnCollectEndEvent;
        public event Action OnCollectBeginEvent;

        protected void Awake()
        {
            // Both the default and the reveal-in position start as the position at wake-up.
            revealInSlotPosition = defaultPosition = position;
        }

        private void CacheSkeletonGraphics()
        {
            for (int i = 0, size = configScriptableObject.SymbolConfigs.Count; i < size; i++)
            {
                var symbolConfig = configScriptableObject.SymbolConfigs[i];

                // The pool handler is a shared singleton, so a pool that another symbol created is
                // reused instead of being created twice.
                if (symbolConfig.SymbolSkeletonPrefab && !Singleton<PoolHandler>.Instance.HasObjectPool(symbolConfig
                        .SymbolSkeletonPrefab))
                {
                    // Pre-instantiates cacheCount skeleton copies for this prefab.
                    Singleton<PoolHandler>.Instance.AddPoolAndInstantiate(symbolConfig.SymbolSkeletonPrefab,
                        symbolConfig.cacheCount);
                }
            }

            isSkeletonGraphicCached = true;
        }

        #region Animations

        public override void Appear()
        {
            InvokeOnAppearBeginEvent();
            // The stopped handler unsubscribes itself, so each Play raises the end event from one
            // handler.
            appearDirector.stopped += OnAppearDirectorStopped;
            appearDirector.Play();
        }

        private void OnAppearDirectorStopped(PlayableDirector playableDirector)
        {
            playableDirector.stopped -= OnAppearDirectorStopped;
            InvokeOnAppearEndEvent();
        }

        public override void Hide()
        {
            InvokeOnHideBeginEvent();
            // Running win and idle animations are reset before the hide timeline plays.
            ResetAnimation();

            hideDirector.stopped += OnHideDirectorStopped;
            hideDirector.Play();
        }

        private void OnHideDirectorStopped(PlayableDirector playableDirector)
        {
            playableDirector.stopped -= OnHideDirectorStopped;
            InvokeOnHideEndEvent();
        }

        public override void Expect()
        {
            expectationDirector.Play();
        }

        #endregion
        public override void SetSymbol(SymbolType type)
        {
            base.SetSymbol(type);
            var visualPreset = PulltabsPlayer.Instance.ActiveGameData.GetSymbolPresets(type);
            // With no visual preset only the base symbol type changes; layout, border and graphics
            // keep their previous setup.
            if (visualPreset == null)
                return;

            var symbolConfig = GetTargetSymbolsConfig(type);
            ConfigureTargetSymbol(symbolConfig, visualPreset.sprite);
        }

        private void ConfigureTargetSymbol(SymbolConfig symbolConfig, Sprite sprite)
        {
            // The four SymbolScale values work as margins pushed outward from the full-stretch
            // anchors. For example, SymbolScale (0.1, 0.2, 0.1, 0.2) gives anchors (-0.1, -0.2) to
            // (1.1, 1.2), so the symbol overhangs its slot by 10% on each side and 20% top and
            // bottom.
            var anchorMin = Vector2.zero;
            anchorMin.x -= symbolConfig.SymbolScale.x;
            anchorMin.y -= symbolConfig.SymbolScale.y;

            var anchorMax = Vector2.one;
            anchorMax.x += symbolConfig.SymbolScale.width;
            anchorMax.y += symbolConfig.SymbolScale.height;
            SetAnchors(anchorMin, anchorMax);

            image.preserveAspect = symbolConfig.PreserveAspectRatio;
            if (sprite)
            {
                // The fitter takes the sprite's pixel size and its pivot, so the icon scales about
                // the sprite's own pivot.
                symbolIconFitterTransform.sizeDelta = sprite.textureRect.size;
                symbolIconFitterTransform.pivot = GetNormalizedPivot(sprite);
            }

            SetupBorder(symbolConfig);
            // The old skeleton goes back to the pool before the new graphic is chosen, so a sprite
            // symbol never leaves a skeleton behind.
            ReleaseLastSkeleton();
            if (sprite)
                SetSprite(sprite);
            else
            {
                SetSpine(symbolConfig);
            }
        }

        /// <summary>
        /// Turns the pixel pivot into a 0–1 fraction of the sprite rect. For example, pivot (64,
        /// 32) on a 128×128 sprite gives (0.5, 0.25).
        /// </summary>
        Vector2 GetNormalizedPivot(Sprite sprite)
        {
            var pivotInPixels = sprite.pivot;
            var spriteSize = sprite.rect.size;

            return new Vector2(pivotInPixels.x / spriteSize.x, pivotInPixels.y / spriteSize.y);
        }

        public void ReleaseLastSkeleton()
        {
            if (activeSkeletonGraphicInstance)
            {
                // Clearing the reference afterwards makes repeated calls harmless.
                PoolHandler.Instance.StoreObject(activeSkeletonGraphicInstance.gameObject);
                activeSkeletonGraphicInstance = null;
            }
        }

        /// <summary>
        /// This resets the image's own rect to fill its parent. It does not touch the scaling rect
        /// that SetAnchors changes.
        /// </summary>
        public void ResetSlotSymbolAnchor()
        {
            image.rectTransform.anchorMin = Vector2.zero;
            image.rectTransform.anchorMax = Vector2.one;
        }

        private void SetSpine(SymbolConfig symbolConfig)
        {
            // The sprite image is hidden even when no prefab exists, so then neither graphic is
            // visible.
            image.gameObject.SetActive(false);
            
            if (!isSkeletonGraphicCached)
            {
                CacheSkeletonGraphics();
            }

            if (symbolConfig.SymbolSkeletonPrefab)
            {
                var symbolSkeletonGraphicObject =
                    PoolHandler.Instance.GetObject(symbolConfig.SymbolType.ToString());
                symbolSkeletonGraphicObject.transform.SetParent(skeletonGraphicParent);

                activeSkeletonGraphicInstance = symbolSkeletonGraphicObject.GetComponent<SkeletonGraphic>();
                
                var skeletonRectTransform = (RectTransform)symbolSkeletonGraphicObject.transform;
                // Zero offsets and unit scale make the pooled object fill skeletonGraphicParent,
                // whatever transform it had when stored.
                skeletonRectTransform.anchoredPosition3D = Vector3.zero;
                skeletonRectTransform.offsetMin = Vector2.zero;
                skeletonRectTransform.offsetMax = Vector2.zero;
                skeletonRectTransform.localScale = Vector3.one;
            }
            else
            {
                log.WARNING(GameLogCategory.GAME, "Symbol graphic is null for:" + name);
            }
        }

        private SymbolConfig GetTargetSymbolsConfig(SymbolType type)
        {
            // Linear search; the first config with the matching type is used.
            for (int i = 0, size = configScriptableObject.SymbolConfigs.Count; i < size; i++)
            {
                var symbolConfig = configScriptableObject.SymbolConfigs[i];
                if (type == symbolConfig.SymbolType)
                {
                    return symbolConfig;
                }
            }

            log.ERROR(GameLogCategory.GAME,
                $"Could not find symbol config for:{type}, return first config found.");
            // An unknown type falls back to the first config. An empty list throws here.
            return configScriptableObject.SymbolConfigs[0];
        }

        private void SetAnchors(Vector2 min, Vector2 max)
        {
            symbolScalingPivotRectTransform.anchorMin = min;
            symbolScalingPivotRectTransform.anchorMax = max;
            // Zero offsets make the rect match its anchors exactly.
            symbolScalingPivotRectTransform.offsetMin = Vector2.zero;
            symbolScalingPivotRectTransform.offsetMax = Vector2.zero;
        }

        public override void TriggerAnimation()
        {
            // The frame director is stopped first, so the Play at the end restarts it from the
            // beginning.
            winlineFrameAnimationDirector.Stop();
            
            for (int i = 0, size = configScriptableObject.SymbolConfigs.Count; i < size; i++)
            {
                var symbolConfig = configScriptableObject.SymbolConfigs[i];

                if (Symbol == symbolConfig.SymbolType)
                {
                    // A win timeline takes priority over a Spine animation for the same config.
                    if (symbolConfig.SymbolAnimationDirector)
                    {
                        symbolAnimationDirector.playableAsset = symbolConfig.SymbolAnimationDirector;
                        symbolAnimationDirector.extrapolationMode = DirectorWrapMode.None;
                        symbolAnimationDirector.Play();
                    }
                    else if (symbolConfig.SymbolSkeletonPrefab)
                    {
                        // Needs the skeleton SetSpine attached; plays the named animation once on
                        // track 0.
                        activeSkeletonGraphicInstance.AnimationState.SetAnimation(0, symbolConfig.SymbolAnimationName,
                            false);
                    }
                    else
                    {
                        log.WARNING(GameLogCategory.GAME,
                            $"Could not find a proper graphic for:{name}, type:{Symbol}");
                    }

                    break;
                }
            }

            log.DEBUG(LogCategory.ANIM, $"[vfx] TriggerAnimation play {transform.parent.name}");
            // The frame timeline plays even when no config matches the current symbol.
            winlineFrameAnimationDirector.Play();
        }

        public void TriggerIdleAnimation()
        {
            for (int i = 0, size = configScriptableObject.SymbolConfigs.Count; i < size; i++)
            {
                var symbolConfig = configScriptableObject.SymbolConfigs[i];

                if (Symbol == symbolConfig.SymbolType)
                {
                    // The idle timeline is assigned as configured, even if unset;
                    // HasIdleBreakerAnimation reports whether one exists.
                    symbolAnimationDirector.playableAsset = symbolConfig.SymbolIdleAnimationDirector;
                    symbolAnimationDirector.extrapolationMode = DirectorWrapMode.None;
                    symbolAnimationDirector.Play();

                    break;
                }
            }
        }
        public override void ResetAnimation()
        {
            // The symbol director is stopped and its asset cleared only while it is playing.
            if (symbolAnimationDirector.state == PlayState.Playing)
            {
                symbolAnimationDirector.Stop();
                symbolAnimationDirector.playableAsset = null;
            }

            if (winlineFrameAnimationDirector.state == PlayState.Playing)
            {
                log.DEBUG(LogCategory.ANIM, "[vfx] ResetAnimation evaluate winline");
                winlineFrameAnimationDirector.Stop();
                // Rewinding to time 0 and evaluating puts the frame into its first-frame pose
                // instead of where it stopped.
                winlineFrameAnimationDirector.time = 0;
                winlineFrameAnimationDirector.Evaluate();
            }

            // Clears tracks only when a skeleton is attached and has loaded skeleton data.
            if (activeSkeletonGraphicInstance && activeSkeletonGraphicInstance.Skeleton != null)
            {
                activeSkeletonGraphicInstance.AnimationState.ClearTracks();
            }

            TryResetWinLineParticles();
        }

        private void TryResetWinLineParticles()
        {
        }

        #region  Borders

        public void ResetBorder()
        {
            if (background)
            {
                background.color = Color.clear;
            }

            if (upBorder)
            {
                upBorder.color = Color.clear;
            }

            if (downBorder)
            {
                downBorder.color = Color.clear;
            }
        }

        public void ShowBorder()
        {
            // Border images become visible only for the listed types, and only those that have a
            // sprite.
            if (symbolsWithBorder.Contains(Symbol))
            {
                if (background && background.sprite)
                {
                    background.color = Color.white;
                }

                if (upBorder && upBorder.sprite)
                {
                    upBorder.color = Color.white;
                }

                if (downBorder && downBorder.sprite)
                {
                    downBorder.color = Color.white;
                }
            }
        }

        private void SetupBorder(SymbolConfig config)
        {
            // Each border image that exists gets the config's sprite and turns white; with no
            // sprite it goes clear. This runs for every symbol type, unlike ShowBorder.
            if (background)
            {
                if (config.background.Sprite)
                {
                    SetSymbolComposition(config.background, background);
                }
                else
                {
                    background.color = Color.clear;
                }
            }

            if (upBorder)
            {
                if (config.upBorder.Sprite)
                {
                    SetSymbolComposition(config.upBorder, upBorder);
                }
                else
                {
                    upBorder.color = Color.clear;
                }
            }

            if (downBorder)
            {
                if (config.downBorder.Sprite)
                {
                    SetSymbolComposition(config.downBorder, downBorder);
                }
                else
                {
                    downBorder.color = Color.clear;
                }
            }
        }

        private void SetSymbolComposition(SymbolComposition comp, Image target)
        {
            target.sprite = comp.Sprite;
            target.color = Color.white;
        }

        public void SetSymbolSliceMaterial(Material targetMaterial)
        {
            if (background)
            {
                background.material = targetMaterial;
            }

            if (upBorder)
            {
                upBorder.material = targetMaterial;
            }

            if (downBorder)
            {
                downBorder.material = targetMaterial;
            }
        }
        #endregion
        public override void SetSprite(Sprite sprite)
        {
            // The image is turned back on because SetSpine turns it off.
            image.gameObject.SetActive(true);
            base.SetSprite(sprite);
        }

        public void InvokeOnCollectEndEvent()
        {
            OnCollectEndEvent?.Invoke();
        }

        public void InvokeOnCollectBeginEvent()
        {
            OnCollectBeginEvent?.Invoke();
        }

        public virtual void Collect()
        {
            // The begin event fires for every symbol, but only K3, K1 and S1 start a director.
            // Other types never raise the end event.
            InvokeOnCollectBeginEvent();

            if (Symbol == SymbolType.K3)
            {
                dragonEyeCollectDirector.stopped += OnCollectDirectorStopped;
                dragonEyeCollectDirector.Play();
            }
            else if(Symbol == SymbolType.K1)
            {
                collectDirector.stopped += OnCollectDirectorStopped;
                collectDirector.Play();
            }
            else if (Symbol == SymbolType.S1)
            {
                combinedCollectDirector.stopped += OnCollectDirectorStopped;
                combinedCollectDirector.Play();
            }
        }

        private void OnCollectDirectorStopped(PlayableDirector playableDirector)
        {
            // Shared by all three collect directors; it unsubscribes from whichever one stopped.
            playableDirector.stopped -= OnCollectDirectorStopped;
            InvokeOnCollectEndEvent();
        }
        
        public void ResetToOriginalPosition()
        {
            // Hide and appear timelines are stopped so they cannot overwrite the position the
            // original-position timeline sets.
            hideDirector.Stop();
            appearDirector.Stop();

            originalPositionDirector?.Play();
        }

        public void StopSymbolToShow()
        {
            hideDirector.Stop();
            appearDirector.Stop();
            originalPositionDirector.Stop();
            // After the three timelines stop, the symbol is left fully transparent.
            alpha = 0;
        }

        public bool HasIdleBreakerAnimation()
        {
            // A missing config gives the default struct, whose idle timeline is null, so the
            // result is false.
            return configScriptableObject.GetConfigOfSymbol(Symbol).HasIdleAnimation;
        }
    }

    [Serializable]
    public class SymbolSlice
    {
        public Image Image;
    }
}
