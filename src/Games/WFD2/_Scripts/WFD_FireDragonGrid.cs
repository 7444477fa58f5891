/*
 * Runs the fire-dragon free-play grid, whose visible rows grow from three as later plays bring
 * longer symbol arrays. Configurate resets the visuals and stores the freeplays data and
 * controller. For each play, symbols length divided by Columns gives the visible rows, and
 * startIndex (capacity minus symbol count) marks the leading slots that stay hidden.
 * Reveal_Routine applies that visibility and the symbols, then runs the base reveal.
 * TriggerScatter may play the scatter sequence, waits for the controller's award update, then
 * calls UpdateGridSize. UpdateGridSize either advances the reveal step or runs UpdateSizeRoutine,
 * which moves the mask, plays the dragon videos and the Spine expansion animation, then reveals
 * the slots. The skip methods set the same size state at once. currentPlayIndex,
 * currentGridRowsAppearing and startIndex are shared by all these paths.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine.UI;
using _Core._Scripts;
using _Core._Scripts.Utility;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using UnityEngine.Video;
using Object = UnityEngine.Object;



namespace Games.WFD2._Scripts
{
    public class WFD_FireDragonGrid : WFD_Grid
    {
        int currentPlayIndex;
        /// <summary>
        /// Returns the minimum grid size constant, 3. That is also the value of
        /// scatterAmmountSingleExpansion.
        /// </summary>
        public int MinimunScatterToTrigger => MINIMUNGRIDSIZE;

        private const int MINIMUNGRIDSIZE = 3;
        public int StartIndex => startIndex;
        public int InitialGridSize => initialGridSize;
        public int Columns => bounds.x;
        public int Rows => bounds.y;

        int initialGridSize = MINIMUNGRIDSIZE;
        
        /// <summary>
        /// Number of visible matching symbols needed by TriggerScatterSymbols and
        /// HasScatterExpansion.
        /// </summary>
        const int scatterAmmountSingleExpansion = 3;

        /// <summary>
        /// Count of leading slots left empty; slots with index at least startIndex show symbols.
        /// For example, 5 columns by 8 rows gives 40 slots, and 20 symbols gives startIndex 20.
        /// </summary>
        int startIndex;
        
        HashSet<SymbolType> wildSymbols = new HashSet<SymbolType> { SymbolType.wild, SymbolType.SuperWild };
        
        public HashSet<SymbolType> WildSymbols => wildSymbols;

        public int CurrentPlayIndex { get => currentPlayIndex; set => currentPlayIndex = value; }
        
        [Serializable]
        public struct NamedAnimations
        {
            public string name;
            public AnimationReferenceAsset SpineAnimation;
        }

        [SerializeField]
        List<AnimationReferenceAsset> gridSizes = new List<AnimationReferenceAsset>();
        
        [SerializeField]
        List<NamedAnimations> expansionAnimations = new List<NamedAnimations>();

        int[] gridSizePerPlay;

        /// <summary>
        /// Set true by ResetSuperWildSymbols and set false again by Configurate and
        /// ResetCanAdvanceAfterSuperSymbolStatus.
        /// </summary>
        bool canAdvanceAfterSuperSymbol;
        public bool CanAdvanceAfterSuperSymbol
        {
            get { return canAdvanceAfterSuperSymbol; }
            private set { }
        }

        /// <summary>
        /// SerializeField on the backing field lets the Inspector assign these auto-properties.
        /// </summary>
        [field: SerializeField] protected WFD_FireDragonPrizeStep PrizeStep { get; private set; }
        [field: SerializeField] protected WFD_FireDragonRevealStep RevealStep { get; private set; }

        [SerializeField] float hideEndWaitTime = 0.5f, revealEndWaitTime = 0.5f;

        public event Action OnReelExtended;
            
        public System.Action onReveaLEnd;

        const int maxSuperSymbolWidth = 3;
        const int maxSuperSymbolHeight = 3;

        [SerializeField]
        private GameObject slotPrefab;
        /// <summary>
        /// ClearSuperSymbolsDuringPlay destroys entries but leaves them in the list. Destroyed
        /// Unity objects compare equal to null, which is why the loops over this list check for
        /// null.
        /// </summary>
        List<WFD_GridSlot> currentSuperSymbols = new List<WFD_GridSlot>();

        public List<WFD_GridSlot> CurrentSuperSymbols => currentSuperSymbols;

        [SerializeField] float spaceBetweenCollumns = 0.025f;

        const int superSymbol2x2Size = 2;
        const int superSymbol3x3Size = 3;

        const float wild2xFactor = 0.25f;
        const float wild3x3Factor = 0.4f;

        [SerializeField] SymbolType scatterSymbol;
        [SerializeField] SkeletonAnimation gridSkeleton;
        [SerializeField] AnimationReferenceAsset gridBurningLoop;
        [SerializeField] AnimationReferenceAsset gridBurningFadeOut;

        /// <summary>
        /// Visible row count; starts at 3. It is rewritten by GetCurrentWildAnimation,
        /// GetCurrentWildFixedSizeAnimation, UpdateGridSize and SetGridSizeOnSkip.
        /// </summary>
        int currentGridRowsAppearing = MINIMUNGRIDSIZE;
        WildFreeplaysData freeplaysData;
        WFD_FireDragonController controller;

        protected override void Start()
        {
            RevealStep.CacheSymbols();
            gridSkeleton.gameObject.SetActive(false);
            // PlayWildSound runs whenever onReveaLEnd is invoked.
            onReveaLEnd += PlayWildSound;

            foreach (var shakeObj in shakeObjs)
            {
                // Positions are stored in the same order as shakeObjs so ResetShakePos can restore
                // them by index.
                shakeObjsInitPos.Add(shakeObj.localPosition);
            }
            
            // Configurate and the video routines switch this image between clear and white to hide
            // or show the background video.
            dragonBGImage = dragonBGVideoPlayer.GetComponent<RawImage>();
        }

        private void PlayWildSound()
        {
            // Reads the current play from currentData. The sound plays once when any symbol is
            // wild, and the method returns at the first wild found.
            var symbols = ((WFD_GridData)currentData).WFDfreeplaysData.plays[currentPlayIndex].symbols;
            foreach (var symbol in symbols)
            {
                if (wildSymbols.Contains(symbol))
                {
                    wildLandSFX.Play();
                    return;
                }
            }
        }
        const string ANIMATIONMIDDLESTRING = "to";

        public int CurrentGridRownsAppearing => currentGridRowsAppearing;

        public void Configurate(WildFreeplaysData freeplays, WFD_FireDragonController firedragonController)
        {
            // Returns the grid to three visible rows. Configurate must run before TriggerScatter
            // or UpdateGridSize, because both read freeplaysData and controller.
            Setup();
            dragonBGVideoPlayer.Stop();
            gridMask.padding = new Vector4(0, 0, 0, maskPadding[MINIMUNGRIDSIZE]);
            dragonBGImage.color = Color.clear;
            ResetAnimations();
            gridSkeleton.gameObject.SetActive(true);
            gridSkeleton.AnimationState.SetAnimation(0, gridBurningLoop, true);
            canAdvanceAfterSuperSymbol = false;
            ResetBorders();
            ResetSplitStatus();
            freeplaysData = freeplays;
            SetupGridSizePerPlay(freeplays);
            controller = firedragonController;
            initialGridSize = MINIMUNGRIDSIZE;
            currentGridRowsAppearing = MINIMUNGRIDSIZE;
            currentPlayIndex = 0;
            fadeController.UnFadeAllObjects();
        }

        void SetupGridSizePerPlay(WildFreeplaysData freeplays)
        {
            gridSizePerPlay = new int[freeplays.plays.Length];

            for (int i = 0; i < freeplays.plays.Length; i++)
            {
                // Integer division: 20 symbols over 5 columns gives 4 rows, and any remainder is
                // dropped.
                gridSizePerPlay[i] = freeplays.plays[i].symbols.Length / Columns;
            }
        }
	
        protected override IEnumerator Reveal_Routine()
        {
            var symbols = ((WFD_GridData)currentData).WFDfreeplaysData.plays[currentPlayIndex].symbols;
            // Runs first so startIndex is already updated when SetSymbols maps slots to symbols.
            SetupShowGridStatus(symbols);
            SetSymbols(symbols);

            yield return base.Reveal_Routine();

            EndReveal();
        }

        public override void SetSymbols(SymbolType[] symbols)
        {
            ResetIconAnchors();
            for (int i = 0; i < Slots.Count; i++)
            {
                if (i >= startIndex)
                {
                    // Maps slot i to symbol i minus startIndex; for example, startIndex 20 sends
                    // slot 23 to symbol 3. Min clamps to the last symbol if more slots remain than
                    // symbols.
                    int symbolIndex = Mathf.Min(i - startIndex, symbols.Length - 1);
                    Slots[i].SetSymbol(symbols[symbolIndex]);
                    Slots[i].SetAlpha(1f);
                    ((WFD_GridSlot)Slots[i]).ShowBorder();
                }
                else
                {
                    // Slots before startIndex are made transparent and lose their border.
                    Slots[i].SetAlpha(0f);
                    ((WFD_GridSlot)Slots[i]).ResetBorder();
                }
            }
        }

		protected override void AssembleSlots()
		{
            slots.Clear();
            for (int i = 0; i < gridSlots.Count; i++)
			{
                AbstractGridSlot slot = gridSlots[i];
                // Coordinates are derived from the linear index and bounds.
                slot.SetCoords(GridExtensions.OneToBiDimensionalIterator(bounds, i));
                slots.Add(slot);
                
                // Only the first startingSymbols.Count slots get a starting symbol; the rest keep
                // what they have.
                if (startingSymbols.Count > 0 && i < startingSymbols.Count)
                {
                    slot.SetSymbol(startingSymbols[i]);
                }
            }
        }

        protected override void EndReveal()
        {
            base.EndReveal();
            
            InvokeRevealFinishedEvent();
        }
        
        public void SetupShowGridStatus(SymbolType[] symbols)
        {
            int gridSlotCapacity = Columns * Rows;
            int symbolCount = symbols.Length;

            // For example, capacity 40 and 25 symbols give 15 empty slots. With 50 symbols, Min
            // caps the count at 40, giving 0.
            int emptySlots = gridSlotCapacity - Mathf.Min(gridSlotCapacity, symbolCount);
            startIndex = emptySlots;

            var gridSlots = Slots;
            for (var i = 0; i < gridSlots.Count; i++)
            {
                WFD_GridSlot slot = (WFD_GridSlot)gridSlots[i];
                slot.ShouldAppear = i >= emptySlots;
            }
        }

        List<WFD_GridSlot> slotsToIgnore = new List<WFD_GridSlot>();
        public void ResetSuperWildSymbols()
        {           
            // Wild super symbols are rejoined only when more plays follow. With 5 plays, index 4
            // skips the join. The advance flag is set in either case.
            if(currentPlayIndex < ((WFD_GridData)currentData).WFDfreeplaysData.plays.Length - 1)
            {
                foreach (WFD_GridSlot slot in currentSuperSymbols)
                {
                    if (wildSymbols.Contains(slot.SlotSymbol.Symbol))
                    {
                        slot.JoinSuperSymbol();
                    }
                }
            }
            
            canAdvanceAfterSuperSymbol = true;
        }

        /// <summary>
        /// Destroys the non-wild super-symbol objects and resets borders. It then clears super
        /// status on every slot whose symbol is not wild, so only wild super symbols carry over.
        /// </summary>
        public void SetSuperSymbols()
        {
            List<WFD_GridSlot> superSymbols = new List<WFD_GridSlot>();
            ClearSuperSymbolsDuringPlay();
            ResetBorders();
            
            for (int i = 0; i < Slots.Count; i++)
            {
                WFD_GridSlot slot = Slots[i] as WFD_GridSlot;
                if (slot.SuperSymbol && !wildSymbols.Contains(slot.SlotSymbol.Symbol))
                {
                    slot.SuperSymbol = false;
                    slot.ResetSplitStatus();
                    slot.ResetSuperSymbolTransion();
                }
            }
        }

        public void ResetCanAdvanceAfterSuperSymbolStatus()
        {
            canAdvanceAfterSuperSymbol = false;
        }

        public void ClearSuperSymbolsDuringPlay()
        {
            foreach (var symbol in currentSuperSymbols)
            {
                if (symbol != null && !wildSymbols.Contains(symbol.SlotSymbol.Symbol))
                {
                    Destroy(symbol.gameObject);
                }
            }
        }

        public void ClearAllSuperSymbols()
        {
            foreach (var symbol in currentSuperSymbols)
            {
                if (symbol != null) Destroy(symbol.gameObject);
            }

            // Unlike ClearSuperSymbolsDuringPlay, this clears every slot, wild or not, and empties
            // the list.
            for (int i = 0; i < slots.Count; i++)
            {
                (slots[i] as WFD_GridSlot).ClearSuperSymbol();
            }
            currentSuperSymbols.Clear();
        }

        protected int GetIndexInGrid(int x, int y)
        {
            // Row-major index: x 2, y 1 with bounds.x 5 gives 7.
            return x + y * bounds.x;
        }

        public void ShowSymbols()
        {
            for (int i = 0; i < Slots.Count; i++)
            {
                Slots[i].SetAlpha(1.0f);
            }
        }
        
        protected override void PlayReveal()
        {
            CurrentState = GridState.Reveal;
        }

        public void HideSymbols()
        {
            for (int i = 0; i < Slots.Count; i++)
            {
                // Only slots not marked ShouldAppear are made transparent; visible slots are left
                // as they are.
                if (!((WFD_GridSlot)slots[i]).ShouldAppear) slots[i].SetAlpha(0.0f);
            }
        }

        public void ResetBorders()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                WFD_GridSlot slot = (WFD_GridSlot)slots[i];
                slot.ResetBorder();
                slot.ResetSkeleton();
            }
        }
        
        public void ResetSplitStatus()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                ((WFD_GridSlot)slots[i]).ResetSplitStatus();
            }
        }

        public void ResetBGVideo()
        {
            dragonBGVideoPlayer.clip = extendingReelOutroClip;
            dragonBGVideoPlayer.isLooping = false;
            dragonBGVideoPlayer.Play();
        }
        public void TriggerScatter()
        {
            // The cabinet light sequence starts alongside the scatter coroutine, not after it.
            StartCoroutine(TriggerScatterSymbols());
            Singleton<AbstractGameLayout>.InstanceAs<GameLayout>().cabinetLightController.PlaySequence("FireDragon_Win", "FireDragon_Idle", 3f);
        }

        public bool HasScatterExpansion()
        {
            // Counts visible Random5x3 slots, not scatterSymbol, against the same threshold of 3.
            return slots.FindAll(x => x.SlotSymbol.Symbol == SymbolType.Random5x3 && ((WFD_GridSlot)x).ShouldAppear) .Count >= scatterAmmountSingleExpansion;
        }
        
        IEnumerator TriggerScatterSymbols()
        {
            // Hidden leading slots have ShouldAppear false, so they never count toward the
            // threshold.
            List<AbstractGridSlot> slotsContainingScatter = slots.FindAll(x => x.SlotSymbol.Symbol == scatterSymbol && ((WFD_GridSlot)x).ShouldAppear);
            
            if (slotsContainingScatter.Count >= scatterAmmountSingleExpansion)
            {
                // The controller gets the new row count from the play and the old one from
                // currentGridRowsAppearing before either changes.
                int newGridSize = freeplaysData.plays[currentPlayIndex].symbols.Length / Columns;
                int oldGridSize = currentGridRowsAppearing;
                scatterTrigerCustomAudioClip.Play();
                controller.SetGridSizes(newGridSize, oldGridSize);
                for (int j = 0; j < slotsContainingScatter.Count; j++)
                {
                    slotsContainingScatter[j].Trigger();
                }
                    
                yield return WaitForSecondsCustom.Get(2);
            }
            
            // Runs whether or not scatters fired, so the reveal step always continues through
            // UpdateGridSize.
            yield return controller.UpdateTotalPlaysAwards();
            yield return UpdateGridSize();
        }
        
        public void PlayDragonAnimationOnExpand()
        {
            InvokeAlternatives.Invoke(this, 1, ()=> gridExpandingCustomAudioClip?.Play());
            PlayDragonFlyingVideo();
        }
        private void PlayDragonFlyingVideo()
        {
            // dragonFlyingPositions only has keys 3 to 8; any other row count throws
            // KeyNotFoundException. In UpdateSizeRoutine this already holds the new size.
            dragonFlyingRawImageVideoPlayer.transform.localPosition = new Vector3(0f, dragonFlyingPositions[currentGridRowsAppearing], 0f);
            dragonFlyingRawImageVideoPlayer.gameObject.SetActive(true);
            dragonFlyingRawImageVideoPlayer.Play(null, false, 1f, null, ()=>
            {
                // For 7 or 8 rows the background extension is not played, and the flying video
                // object stays active until StopDragonVideo.
                if (currentGridRowsAppearing <= 6)
                {
                    PlayDragonReelExtending();
                    DisableDragonFlyingCanvasGroup();
                }
            });
        }

        [Header("Dragon")]
        [SerializeField]
        private UIRawImageVideoPlayer dragonFlyingRawImageVideoPlayer;
        
        private void PlayDragonReelExtending()
        {
            StartCoroutine(PlayDragonBG());
        }

        [SerializeField] UnityEngine.Video.VideoPlayer dragonBGVideoPlayer;
        [SerializeField] VideoClip extendingReelIntroClip;
        [SerializeField] VideoClip extendingReelOutroClip;
        [SerializeField] VideoClip extendingReelIdle1Clip;
        [SerializeField] VideoClip extendingReelIdle2Clip;

        [SerializeField] CustomAudioClip dragonFlyingCustomAudioClip;
        [SerializeField] CustomAudioClip gridExpandingCustomAudioClip;
        [SerializeField] CustomAudioClip wildLandSFX;
        RawImage dragonBGImage;
        
        IEnumerator PlayDragonBG()
        {
            // Plays the intro once and shows the image after 0.3 seconds. When the intro stops, it
            // switches to the looping idle clip.
            dragonBGVideoPlayer.Stop();
            
            dragonBGVideoPlayer.clip = extendingReelIntroClip;
            dragonBGVideoPlayer.isLooping = false;
            dragonBGVideoPlayer.Play();
            
            yield return YieldInstructionUtility.RequestWaitForSeconds(0.3f);
            dragonBGImage.color = Color.white;
            
            yield return new WaitWhile(() => dragonBGVideoPlayer.isPlaying);
            dragonBGVideoPlayer.clip = extendingReelIdle1Clip;
            dragonBGVideoPlayer.isLooping = true;
            dragonBGVideoPlayer.Play();
        }
        
        private void DisableDragonFlyingCanvasGroup()
        {
            dragonFlyingRawImageVideoPlayer.gameObject.SetActive(false);
        }

        public void CancelPrize()
        {
            PrizeStep.CancelPrize();
        }

        public void CancelReveal()
        {
            currentState = GridState.None;
            RevealStep.StopAllCoroutines();
            for (int i = 0; i < slots.Count; i++)
            {
                RevealStep.CancelReveal(slots[i], i);
            }
        }
        
        public void StopDragonVideo()
        {
            dragonFlyingRawImageVideoPlayer.Stop();
            dragonFlyingRawImageVideoPlayer.gameObject.SetActive(false);
        }

        public override void CancelWinlines()
        {
            WinLineStep.Cleanup();
        }
        
        public void ShowTotalPrize(int totalPrize)
        {
            PrizeStep.ShowTotalPrize(totalPrize);
        }

        public void ResetSymbols()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                WFD_GridSlot slot = slots[i] as WFD_GridSlot;
                slot.ClearWildSymbol();
                slot.ShouldStayOnGrid = false;
                slot.ShouldAppear = false;
                slot.SuperSymbol = false;
            }
        }


        public AnimationReferenceAsset GetCurrentWildAnimation(int oldGridSize, int newGridSize)
        {
            // Builds a name such as "3to5" from old size 3 and new size 5. Find on this struct
            // list returns a default entry when nothing matches, which gives a null
            // SpineAnimation. The call also plays the flying sound and sets the visible row count.
            string animationName = $"{oldGridSize}{ANIMATIONMIDDLESTRING}{newGridSize}";
            dragonFlyingCustomAudioClip?.Play();
            AnimationReferenceAsset animationReference = expansionAnimations.Find(x => x.name == animationName).SpineAnimation;
            currentGridRowsAppearing = newGridSize;
            return animationReference;
        }

        public void SetupInitialSizeDragonFlying()
        {
            gridSkeleton.AnimationState.SetAnimation(0, gridBurningFadeOut, false);
            // Animates from three rows to the first play's size without advancing the reveal step.
            initialGridSize = freeplaysData.plays[currentPlayIndex].symbols.Length / Columns;
            UpdateDragonSize(initialGridSize, MINIMUNGRIDSIZE, false);
        }
        
        public void ConfigurateInitialSize()
        {
            var fixedGridSizeAnimation = GetCurrentWildFixedSizeAnimation(MINIMUNGRIDSIZE);
            gridSkeleton.gameObject.SetActive(true);
            gridSkeleton.AnimationState.SetAnimation(0, fixedGridSizeAnimation, false);
        }
        
        public AnimationReferenceAsset GetCurrentWildFixedSizeAnimation(int gridSize)
        {
            currentGridRowsAppearing = gridSize;
            // gridSizes is indexed by row count. A null entry falls back to the entry at Columns.
            if (gridSizes[gridSize] == null)
            {
               return gridSizes[Columns];
            }
            else
            {
                return gridSizes[gridSize];
            }
        }

        public IEnumerator UpdateGridSize()
        {
            int newGridSize = freeplaysData.plays[currentPlayIndex].symbols.Length / Columns;
            int oldGridSize = currentGridRowsAppearing;
            
            // Equal size waits one frame, then advances. A larger size starts UpdateSizeRoutine,
            // which advances the step itself. A smaller size does neither.
            if (newGridSize == currentGridRowsAppearing)
            {
                yield return null;
                RevealStep.AdvanceState();
            }
            else if (newGridSize > currentGridRowsAppearing)
            {
                currentGridRowsAppearing = newGridSize;

                // Falls back to Rows when no fixed-size animation exists. For example, with 7
                // entries, size 7 becomes Rows. GetCurrentWildAnimation later rewrites
                // currentGridRowsAppearing with this value.
                if (newGridSize >= gridSizes.Count || gridSizes[newGridSize] == null) newGridSize = Rows;
        
                UpdateDragonSize(newGridSize, oldGridSize, true);
            }
            
            yield return null;
        }

        [SerializeField] UnityEngine.UI.RectMask2D gridMask;
        [SerializeField] protected _Core._Scripts.WFD_FadeController fadeController;
        /// <summary>
        /// Fourth component of the mask padding per visible row count from 3 to 8; fewer rows get
        /// more padding. Unity does not serialize Dictionary fields, so these initializer values
        /// are the ones used.
        /// </summary>
        [SerializeField] Dictionary<int, float> maskPadding = new Dictionary<int, float>()
        {
            {3, 2104.8f },
            {4, 1740.48f },
            { 5, 1357f },
            { 6, 974f },
            { 7, 611f },
            { 8, 233.8f },
        };
        
        /// <summary>
        /// Local y position of the flying video per visible row count; like maskPadding, these
        /// initializer values are the ones used.
        /// </summary>
        [SerializeField] Dictionary<int, int> dragonFlyingPositions = new Dictionary<int, int>()
        {
            {3, 200 },
            {4, 400 },
            { 5, 600 },
            { 6, 900 },
            { 7, 1200 },
            { 8, 1200 },
        };
        
        void UpdateDragonSize(int newGridSize, int oldGridSize, bool advanceStep)
        {
            StartCoroutine(UpdateSizeRoutine(newGridSize, oldGridSize, advanceStep));
        }

        [SerializeField] float waitTimeAfterDragonPass = 1f;

        private IEnumerator ExpandGridMask(float duration, float delay, int newGridSize)
        {
            yield return WaitForSecondsCustom.Get(delay);
            float timer = 0;
            duration -= 0.5f;

            while (timer <= 1)
            {
                gridMask.padding = Vector4.Lerp(gridMask.padding, new Vector4(0, 0, 0, maskPadding[newGridSize]), timer);
                timer += Time.deltaTime / duration;

                yield return null;
            }

            yield return 0;
        }
        
        IEnumerator UpdateSizeRoutine(int newGridSize, int oldGridSize, bool advanceStep)
        {
            // Only growth animates; any other case goes straight to the optional advance.
            if (newGridSize > oldGridSize)
            {
                if (oldGridSize < Rows)
                {
                    switch (oldGridSize)
                    {
                        case MINIMUNGRIDSIZE:
                            break;
                        case 4:
                            break;
                        case 5:
                            break;
                        case 6:
                            break;
                        case 7:
                            break;
                    }
                }

                // The mask jumps to the new size at once, before any animation plays.
                gridMask.padding = new Vector4(0, 0, 0, maskPadding[newGridSize]);

                // If the background video is still running, it shows the image, waits 0.1 seconds,
                // plays the outro once and waits for it to end.
                if (dragonBGVideoPlayer.isPlaying)
                {
                    dragonBGImage.color = Color.white;
                    yield return WaitForSecondsCustom.Get(0.1f);
                    ResetBGVideo();
                    yield return new WaitWhile(() => dragonBGVideoPlayer.isPlaying);
                }
               
                // Runs before PlayDragonAnimationOnExpand because it sets the row count that
                // positions the flying video.
                var spineAnim = GetCurrentWildAnimation(oldGridSize, newGridSize);
                PlayDragonAnimationOnExpand();
                yield return WaitForSecondsCustom.Get(1.75f);
                gridSkeleton.AnimationState.SetAnimation(0, spineAnim, false);

                // Waits the animation's length, then wild2xFactor (0.25 seconds), before revealing
                // the slots.
                yield return WaitForSecondsCustom.Get(spineAnim.Animation.Duration);
                
                yield return WaitForSecondsCustom.Get(wild2xFactor);
                RevealSymbols();
                fadeController.UnFadeAllObjects();
                yield return WaitForSecondsCustom.Get(waitTimeAfterDragonPass);
            }

            // SetupInitialSizeDragonFlying passes false so the initial sizing does not advance the
            // reveal step.
            if (advanceStep) RevealStep.AdvanceState();
        }

        public void RevealSymbols()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                WFD_GridSlot slot = (WFD_GridSlot)slots[i];
                // Skips slots that should stay hidden and slots that belong to a super symbol.
                if (!slot.ShouldAppear || slot.superSymbolReference != null) continue;
                slot.SetAlpha(1f);
                slot.ShowBorder();
            }
        }
        
        /// <summary>
        /// Sets the same size state UpdateSizeRoutine reaches, with no animation. For example, 5
        /// columns, 8 rows and 30 symbols give 6 visible rows and startIndex 10.
        /// </summary>
        public void SetGridSizeOnSkip()
        {
            dragonBGImage.color = Color.clear;
            int gridSlotCapacity = Columns * Rows;
            int symbolsCount = freeplaysData.plays[currentPlayIndex].symbols.Length;
            int visibleRows = symbolsCount / Columns;
            startIndex = gridSlotCapacity - Mathf.Min(gridSlotCapacity, symbolsCount);

            if (visibleRows >= gridSizes.Count || gridSizes[visibleRows] == null)
                visibleRows = Rows;

            currentGridRowsAppearing = visibleRows;
            gridSkeleton.AnimationState.SetAnimation(0, gridSizes[visibleRows], false);
            gridMask.padding = new Vector4(0, 0, 0, maskPadding[visibleRows]);
        }

        public void ShowSymbolsOnSkip()
        {
            // Only slots from startIndex on are reset, so SetGridSizeOnSkip must run first to
            // update startIndex.
            for (int i = 0; i < Slots.Count; i++)
            {
                if (i >= startIndex)
                {
                    Slots[i].ResetAnimation();
                    Slots[i].SetAlpha(1.0f);
                    Slots[i].SetScale(Vector2.one);
                    ((WFD_GridSlotSymbol)Slots[i].SlotSymbol).ResetToOriginalPosition();
                    ((WFD_GridSlot)Slots[i]).StopSuperSymbol();

                }
            }
        }

        void ResetAnimations()
        {
            foreach (var slot in Slots)
            {
                slot.ResetAnimation();
            }
        }

        #region Shaker
        
        [Header("Shaker")]
        [SerializeField] Transform[] shakeObjs;
        [SerializeField] List<Vector3> shakeObjsInitPos = new List<Vector3>();
        [SerializeField] float shakeStrength, shakeDuration;
        [SerializeField] int shakeVibrato;
        
        [SerializeField] CustomAudioClip superSymbolLandingCustomAudioClip;

        public void PlayShake()
        {
            foreach (var t in shakeObjs)
            {
                // OnKill moves each object to a local position of zero, not to its captured
                // starting position.
                t.DOShakePosition(shakeDuration, shakeStrength, shakeVibrato, 90, false, true).
                    OnKill(ResetShakePositionToZero);
            }
        }

        public void PlayDragonShake()
        {
            foreach (var t in shakeObjs)
            {
                // Doubles duration and vibrato and multiplies strength by 1.5; for example, a
                // 0.5-second shake becomes 1 second.
                float dur = shakeDuration * 2;
                float str = shakeStrength * 1.5f;
                int vib = shakeVibrato * 2;
                t.DOShakePosition(dur, str, vib, 90, false, true).
                    OnKill(ResetShakePositionToZero);
            }
        }
        
        void ResetShakePos()
        {
            for (int i = 0; i < shakeObjs.Length; i++)
            {
                shakeObjs[i].localPosition = shakeObjsInitPos[i];
            }
        }
        void ResetShakePositionToZero()
        {
            for (int i = 0; i < shakeObjs.Length; i++)
            {
                shakeObjs[i].localPosition = Vector2.zero;
            }
        }
        
        #endregion

        public void ResetIconAnchors()
        {
            for (int i = 0; i < Slots.Count; i++)
            {
                (Slots[i] as WFD_GridSlot).ResetSlotSymbolAnchor();
            }
        }

        #region SFX

        [Header("SFX")]
        [SerializeField] CustomAudioClip scatterTrigerCustomAudioClip;

        #endregion

        public void HideGridSkeleton()
        {
            gridSkeleton.gameObject.SetActive(false);
        }
    }
}
