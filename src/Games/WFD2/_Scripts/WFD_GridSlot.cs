/*
 * Drives one cell of a slot-style grid: the symbol it shows, its prize label, its corner VFX, and
 * the split and join of multi-cell super symbols. RandomizeReveal_Routine cycles a shuffled copy
 * of the candidate symbols until a timer clears a flag. It then lands either a DRAGON_BORN special
 * slot carrying a prize or a plain symbol, and ResetSlotReveal undoes that. For a super symbol, an
 * owner slot holds linkedSlots and each covered slot points back through superSymbolReference.
 * SetSuperSymbolTransition should run on each linked slot before SplitSuperSymbol or
 * JoinSuperSymbol, or their transition Play calls find no director and do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Games.WFD;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Random = System.Random;
using UnityEngine.UI;
using _Core._Scripts.Utility;
using UnityEngine.Playables;
using UnityEngine.VFX;


namespace Games.WFD2._Scripts
{
    /// <summary>
    /// Many members cast SlotSymbol to WFD_GridSlotSymbol or the controller singleton to
    /// WFD_GameController, so a slot holding another symbol or controller type gets null from the
    /// cast and throws on the call.
    /// </summary>
    public class WFD_GridSlot : AbstractGridSlot
    {
        /// <summary>
        /// Impact scales chosen by SetupImpactSize: one set for wild symbols, one for the D4/D10
        /// frame symbols, and a general one used only at size 3.
        /// </summary>
        private Vector2 wild2x2Scale = new Vector2(1.5f, 1.5f);
        private Vector2 frames2x2Scale = new Vector2(1.9f, 1.9f);
        private Vector2 impact3x3Scale = new Vector2(1.8f, 1.8f);
        private Vector2 wild3x3Scale = new Vector2(2.45f, 2.45f);
        private Vector2 frames3x3Scale = new Vector2(2.8f, 2.8f);

        /// <summary>
        /// Applied at 0.8 alpha while the symbol is randomizing and after ResetSlotReveal; the
        /// special colour below restores full opacity when a special slot lands.
        /// </summary>
        [SerializeField] private Color blankSymbolColor = new(1f, 1f, 1f, 0.8f);
        private Color specialSymbolColor = new(1f, 1f, 1f, 1f);

        /// <summary>
        /// randomizing keeps the reveal loop spinning until its timer clears it, and
        /// alreadyRevealed stops a second reveal until ResetSlotReveal clears it.
        /// </summary>
        private bool randomizing, alreadyRevealed;
        private bool shouldStayOnGrid, shouldAppear;
        [SerializeField] private Image iconRender;
        [SerializeField] private Animator animSlot;
        [SerializeField] private Image winlineBorder;
        [SerializeField] private Sprite emptySprite;
        [SerializeField] private TextMeshProUGUI prizeText;
        /// <summary>
        /// Only corner slots run the available, active and triggered effects in OnEnable and
        /// TriggerBorderEffect.
        /// </summary>
        [SerializeField] private bool corner = false;
        [SerializeField] private Transform impactTransfom; // serialize inspector
        /// <summary>
        /// Mirrors the number shown in prizeText, and is 0 whenever the label is hidden.
        /// </summary>
        private int currentPrize;

        /// <summary>
        /// Filled on the slot that owns a super symbol, and iterated by SplitSuperSymbol and
        /// JoinSuperSymbol.
        /// </summary>
        public List<WFD_GridSlot> linkedSlots = new List<WFD_GridSlot>();

        [Header("Fire Elemental")] private bool superSymbol = false;
        /// <summary>
        /// Non-null on a slot covered by a super symbol, so Appear skips its normal appearance and
        /// TriggerSupperSymbol forwards to this owner.
        /// </summary>
        public WFD_GridSlot superSymbolReference;
        /// <summary>
        /// Guards split and join so each runs once per state change: SplitSuperSymbol returns while
        /// it is true, JoinSuperSymbol while it is false.
        /// </summary>
        private bool splited = false;
        /// <summary>
        /// Cleared in OnEnable, and RandomizeReveal_Routine does nothing while it is true.
        /// </summary>
        private bool superSymbolOver = false;
        /// <summary>
        /// Per-slot delay after the 0.75 s split wait before each linked slot plays its split
        /// transition.
        /// </summary>
        [SerializeField] private float delayToSplit = 0.02f;
        /// <summary>
        /// Delay before joined slots are hidden and before the owner resets its animation and
        /// border.
        /// </summary>
        [SerializeField] private float delayToImplode = 0.15f;

        [SerializeField] private CustomAudioClip eggLandedCustomAudioClip;
        [Space]
        [SerializeField] private RectTransform winlineRectTransform;
        [SerializeField] private GameObject vfxState;
        [SerializeField] private VisualEffect availableEffect;
        [SerializeField] private VisualEffect activeEffect;
        [SerializeField] private VisualEffect triggeredEffect;
        [SerializeField] private Canvas[] canvasComponents;

        [SerializeField] private VisualEffect[] superSymbolEffects; // serialize inspector
        [SerializeField] private ParticleSystem[] superSymbolParticles; // serialize inspector

        [SerializeField] private PlayableDirector joinEffectTimeline;
        [SerializeField] private PlayableDirector splitEffectTimeline;
        [SerializeField] private List<PlayableDirector> transitionToSplitSuperSymbol2x2;
        [SerializeField] private List<PlayableDirector> transitionToSplitSuperSymbol3x3;
        [SerializeField] private List<PlayableDirector> transitionToJoinSuperSymbol2x2;
        [SerializeField] private List<PlayableDirector> transitionToJoinSuperSymbol3x3;
        /// <summary>
        /// Selected by SetSuperSymbolTransition and cleared by ResetSuperSymbolTransion, after
        /// which the Play calls are skipped by the null-conditional operator.
        /// </summary>
        private PlayableDirector currentSuperSymbolSplitTransition;
        private PlayableDirector currentSuperSymbolJoinTransition;

        /// <summary>
        /// When set, Hide also collapses this slot to zero scale and hides that slot too.
        /// </summary>
        private WFD_GridSlot superSlotFirelink;

        [Header("Collector")]
        [SerializeField] private Sprite collectedSprite;

        [field: SerializeField]
        public ParticleSystem sparksParticle
        {
            get;
            private set;
        }

        private Vector3 startPos;
        private Vector3 startScale;
        /// <summary>
        /// Size value that selects the 2x2 lists and scales, while SetSuperSymbolTransition treats
        /// any other size as 3x3.
        /// </summary>
        const int twoExplostionSize = 2;


        RectTransform defaultTransform;
        RectTransform currentTransform;

        RectTransform winlineDefaultRectTransform;
        public Action OnSymbolLanded;

        #region PROPERTIES

        public bool ShouldStayOnGrid
        {
            get => this.shouldStayOnGrid;
            set => this.shouldStayOnGrid = value;
        }

        public bool ShouldAppear
        {
            get => this.shouldAppear;
            set => this.shouldAppear = value;
        }

        public Image Image => this.iconRender;

        public bool SuperSymbol
        {
            get => this.superSymbol;
            set => this.superSymbol = value;
        }
        
        public bool Splited
        {
            get => this.splited;
            set => this.splited = value;
        }

        public Vector3 PrizeTextPosition => prizeText.transform.position;

        #endregion

        #region UNITY CALLBACKS

        void Start()
        {
            
            // The same RectTransform is cached as both default and current, so ResetTransform can
            // point currentTransform back at it.
            currentTransform = defaultTransform = GetComponent<RectTransform>() ;
            // Kept so ResetTransform can restore the winline rect after it has been reassigned.
            winlineDefaultRectTransform = winlineRectTransform;
            
            DOTween.Init();
            string symbolName = string.Empty;
            SymbolTypeMapper.MapTypeToName(SymbolType.SEVENLOCK, ref symbolName);
            defaultRenderScale = Vector3.one;
            SetScale(defaultRenderScale);
            // A slot starts as neither a super symbol nor split, whatever state the serialized
            // object carried.
            superSymbol = false;
            splited = false;
        }

        private void OnEnable()
        {
            // Re-enabling a slot clears the over flag, so the next reveal can run.
            superSymbolOver = false;
            if (corner)
            {
                // A corner already holding DRAGON_BORN shows the active effect, and any other
                // corner shows the available effect; in both cases the other two effects are
                // stopped and deactivated.
                if (Symbol != SymbolType.DRAGON_BORN) /// Hardcoded way to identify dragon born symbol
                {
                    vfxState.SetActive(true);
                    availableEffect.gameObject.SetActive(true);
                    availableEffect.Play();

                    triggeredEffect.Stop();
                    triggeredEffect.gameObject.SetActive(false);

                    activeEffect.Stop();
                    activeEffect.gameObject.SetActive(false);
                }
                else
                {
                    vfxState.SetActive(true);
                    activeEffect.gameObject.SetActive(true);
                    activeEffect.Play();

                    availableEffect.Stop();
                    availableEffect.gameObject.SetActive(false);

                    triggeredEffect.Stop();
                    triggeredEffect.gameObject.SetActive(false);
                }
            }
        }


        #endregion

        #region WFD SYMBOL

        public void ResetTransform()
        {
            currentTransform = defaultTransform;
            // The winline Animator is disabled first, so it cannot overwrite the zeroed offsets
            // set below.
            winlineRectTransform.GetComponent<Animator>().enabled = false;
            winlineRectTransform = winlineDefaultRectTransform;
            winlineRectTransform.offsetMin = Vector2.zero;
            winlineRectTransform.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// index selects the director within the chosen list, e.g. size 3 and index 4 use
        /// transitionToSplitSuperSymbol3x3[4] and transitionToJoinSuperSymbol3x3[4]. An index past
        /// the list end throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetSuperSymbolTransition(int size, int index)
        {
            if (size == twoExplostionSize)
            {
                currentSuperSymbolSplitTransition = transitionToSplitSuperSymbol2x2[index];
                currentSuperSymbolJoinTransition = transitionToJoinSuperSymbol2x2[index];
            }
            else
            {
                currentSuperSymbolSplitTransition = transitionToSplitSuperSymbol3x3[index];
                currentSuperSymbolJoinTransition = transitionToJoinSuperSymbol3x3[index];
            }
        }

        public void ClearSuperSymbol()
        {
            linkedSlots.Clear();
            superSymbolReference = null;
            splited = false;
        }

        public void ClearWildSymbol()
        {
            SetSymbol(SymbolType.BLANK);
        }

        public void ResetSplitStatus()
        {
            splited = false;
        }

        public void ResetSuperSymbolTransion()
        {
            currentSuperSymbolSplitTransition = null;
            currentSuperSymbolJoinTransition = null;
        }

        /// <summary>
        /// The fire dragon grid shakes even when no split transition is selected.
        /// </summary>
        public void PlaySplitAnimationTransition()
        {
            ((Singleton<AbstractGameController>.Instance) as WFD_GameController).FireDragon.grid.PlayShake();
            currentSuperSymbolSplitTransition?.Play();
        }

        public void PlayJoinAnimationTransition()
        {
            ((Singleton<AbstractGameController>.Instance) as WFD_GameController).FireDragon.grid.PlayShake();
            currentSuperSymbolJoinTransition?.Play();
        }

        public void ResetBorder()
        {
            (SlotSymbol as WFD_GridSlotSymbol).ResetBorder();
        }

        public void ShowBorder()
        {
            (SlotSymbol as WFD_GridSlotSymbol).ShowBorder();
        }

        public void PlaySplitEffect()
        {
            splitEffectTimeline?.Play();
        }
        
        public void PlayJoinEffect()
        {
            Debug.Log("playing effect join");
            joinEffectTimeline?.Play();
        }

        /// <summary>
        /// Sets the impact scale at once (duration 0). For example, size 2 with D4 gives 1.9, and
        /// size 3 with a symbol that is neither wild nor a frame gives 1.8. Size 2 with such a
        /// symbol, or any size other than 2 or 3, leaves the scale untouched.
        /// </summary>
        public void SetupImpactSize(float currentSize)
        {
            if (currentSize == twoExplostionSize)
            {
                if ((Singleton<AbstractGameController>.Instance as WFD_GameController).FireDragon.grid.WildSymbols
                    .Contains(Symbol))
                {
                    impactTransfom.DOScale(wild2x2Scale, 0);
                }
                else if (Symbol == SymbolType.D4 || Symbol == SymbolType.D10)
                {
                    impactTransfom.DOScale(frames2x2Scale, 0);
                }
            }
            else if (currentSize == 3)
            {
                if ((Singleton<AbstractGameController>.Instance as WFD_GameController).FireDragon.grid.WildSymbols
                    .Contains(Symbol))
                {
                    impactTransfom.DOScale(wild3x3Scale, 0);
                }
                else if (Symbol == SymbolType.D4 || Symbol == SymbolType.D10)
                {
                    impactTransfom.DOScale(frames3x3Scale, 0);
                }
                else
                {
                    impactTransfom.DOScale(impact3x3Scale, 0);
                }
            }
        }

        public void SetSymbolSliceMaterial(Material targetMaterial)
        {
            (SlotSymbol as WFD_GridSlotSymbol).SetSymbolSliceMaterial(targetMaterial);
        }

        public void ResetSkeleton()
        {
            (SlotSymbol as WFD_GridSlotSymbol).ReleaseLastSkeleton();
        }

        #endregion

        #region FIRE ELEMENTAL

        /// <summary>
        /// A null SlotSymbol is skipped through the null-conditional operator, while a non-WFD
        /// symbol throws InvalidCastException.
        /// </summary>
        public virtual void Collect()
        {
            ((WFD_GridSlotSymbol)SlotSymbol)?.Collect();
        }

        public void SetCollectedColor()
        {
            // Without an assigned collectedSprite the icon keeps its current sprite.
            if (collectedSprite)
            {
                iconRender.sprite = collectedSprite;
            }
        }

        public bool IsCorner()
        {
            return corner;
        }

        /// <summary>
        /// Works only when the reveal is not over and not already revealed. The shuffle runs on a
        /// clone, so the caller's array is left unchanged. base.SetSymbol is used while spinning,
        /// so the override's scale reset waits for the final symbol. With randomizeDuration 1 and
        /// 0.15 s steps, about seven symbols flash, and the index wraps to 0 after the last one. An
        /// empty possibleSymbols array throws on the first step.
        /// </summary>
        public IEnumerator RandomizeReveal_Routine(SymbolType[] possibleSymbols, SymbolType finalSymbol, 
            int linkedPrize, float randomizeDuration)
        {
            if (!superSymbolOver)
            {
                if (!alreadyRevealed)
                {
                    randomizing = true;
                    this.Invoke(randomizeDuration, () => randomizing = false);
                    iconRender.color = blankSymbolColor;

                    SymbolType[] symbols = (SymbolType[]) possibleSymbols.Clone();
                    symbols.Shuffle();

                    int symbolIndex = 0;

                    while (randomizing)
                    {
                        base.SetSymbol(symbols[symbolIndex]);
                        ++symbolIndex;
                        if (symbolIndex >= symbols.Length)
                        {
                            symbolIndex = 0;
                        }

                        yield return YieldInstructionUtility.RequestWaitForSeconds(0.15f, true, false);
                    }

                    // DRAGON_BORN keeps the symbol currently on the slot, because changeSymbol is
                    // false, and adds the special colour, the prize label and the landing sound if
                    // a clip is assigned.
                    if (finalSymbol == SymbolType.DRAGON_BORN)
                    {
                        SetSpecialSlot(linkedPrize,false);
                        eggLandedCustomAudioClip?.Play();
                    }
                    else
                    {
                        SetSymbol(finalSymbol);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to the owner's symbol, so it acts only on covered slots.
        /// </summary>
        public void StopSuperSymbol()
        {
            if (superSymbolReference)
            {
                (superSymbolReference.slotSymbol as WFD_GridSlotSymbol).StopSymbolToShow();
            }
        }

        /// <summary>
        /// Marks the slot revealed, so a later RandomizeReveal_Routine skips it. A linkedPrize of 0
        /// or less hides the label instead of showing it.
        /// </summary>
        public void SetSpecialSlot(int linkedPrize, bool changeSymbol = false)
        {
            if (changeSymbol)
            {
                base.SetSymbol(SymbolType.DRAGON_BORN);
            }
            
            iconRender.color = specialSymbolColor;
            alreadyRevealed = true;
            animSlot.enabled = true;
            SetPrizeText(linkedPrize);
        }

        /// <summary>
        /// The active effect stops now and is deactivated 0.2 s later, while the triggered effect
        /// starts at once.
        /// </summary>
        public void TriggerBorderEffect()
        {
            if (corner)
            {
                activeEffect.Stop();
                this.Invoke(0.2f, () => activeEffect.gameObject.SetActive(false));
                
                triggeredEffect.gameObject.SetActive(true);
                triggeredEffect.Play();
            }
        }

        /// <summary>
        /// Deactivates vfxState as well, which OnEnable switches back on only for corner slots.
        /// </summary>
        public void StopAllVfxs()
        {
            availableEffect.Stop();
            activeEffect.Stop();
            triggeredEffect.Stop();
            vfxState.SetActive(false);
        }

        #endregion

        #region PRIZE TEXT

        /// <summary>
        /// For example, 0 or a negative value hides the label and zeroes currentPrize, while 250
        /// stores 250 and shows PulltabsUtility.FormatCash(250, false) at font size 40.
        /// </summary>
        public void SetPrizeText(int value)
        {
            if (value <= 0)
            {
                HidePrizeText();
                return;
            }

            currentPrize = value;
            prizeText.gameObject.SetActive(true);
            prizeText.text = PulltabsUtility.FormatCash(value, false);
            prizeText.fontSize = 40;
        }

        public void HidePrizeText()
        {
            prizeText.gameObject.SetActive(false);
            currentPrize = 0;
        }

        public int GetCurrentPrize()
        {
            return currentPrize;
        }

        #endregion

        /// <summary>
        /// Undoes SetSpecialSlot, so the next RandomizeReveal_Routine can spin again.
        /// </summary>
        public void ResetSlotReveal()
        {
            alreadyRevealed = false;
            iconRender.color = blankSymbolColor;
            animSlot.enabled = false;
            HidePrizeText();
        }

        /// <summary>
        /// shouldStayOnGrid is recomputed on every Appear, including for covered slots, and becomes
        /// true only for DRAGON_FIRELINK or M10000.
        /// </summary>
        public override void Appear()
        {
            if (!superSymbolReference)
            {
                SetScale(Vector3.one);
                base.Appear();
            }

            shouldStayOnGrid = Symbol == SymbolType.DRAGON_FIRELINK || Symbol == SymbolType.M10000;
        }

        /// <summary>
        /// Hiding also drops super-symbol status and blanks the winline border sprite.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            superSymbol = false;
            winlineBorder.sprite = emptySprite;
            if (superSlotFirelink)
            {
                ResetBorder();
                ResetAnimation();
                SetScale(Vector3.zero);
                superSlotFirelink?.Hide();
            }
        }

        /// <summary>
        /// Unlike SetSymbolMainGrid, this override also resets the scale to one.
        /// </summary>
        public override void SetSymbol(SymbolType type)
        {
            base.SetSymbol(type);
            SetScale(Vector3.one);
        }

        public void ResetSlotSymbolAnchor()
        {
            (slotSymbol as WFD_GridSlotSymbol).ResetSlotSymbolAnchor();
        }

        public void SetSymbolMainGrid(SymbolType type)
        {
            base.SetSymbol(type);
        }

        /// <summary>
        /// Does nothing on a slot that no super symbol covers.
        /// </summary>
        public void TriggerSupperSymbol()
        {
            if (superSymbolReference)
            {
                superSymbolReference.SplitSuperSymbol();
            }
        }

        /// <summary>
        /// After a fixed 0.75 s wait, each linked slot resets, is flagged split, and gets its
        /// skeleton and border refreshed if it is a super symbol itself. Then, delayToSplit later,
        /// it plays its transition and becomes visible at full scale. The inner callback also
        /// resets the owner's animation and border, once per linked slot.
        /// </summary>
        public void SplitSuperSymbol()
        {
            if (splited)
            {
                return;
            }

            splited = true;

            this.Invoke(0.75f, () =>
            {
                PlaySplitEffect();

                foreach (WFD_GridSlot slot in linkedSlots)
                {
                    slot.ResetAnimation();
                    slot.Splited = true;
                    if (slot.superSymbol)
                    {
                        slot.ResetBorder();
                        slot.ResetSkeleton();
                        slot.ShowBorder();
                    }

                    this.Invoke(delayToSplit, ()=>
                    {
                        slot.PlaySplitAnimationTransition();
                        slot.SetVisible(true);
                        slot.SetScale(Vector3.one);
                        ResetAnimation();
                        ResetBorder();
                    });
                }
            });
        }

        /// <summary>
        /// Unlike split, this starts at once. Linked slots play their join transitions now and turn
        /// invisible after delayToImplode, and the owner resets its animation and border after the
        /// same delay.
        /// </summary>
        public void JoinSuperSymbol()
        {
            if (!splited)
            {
                return;
            }

            splited = false;
            (slotSymbol as WFD_GridSlotSymbol).ResetToOriginalPosition();
            foreach (WFD_GridSlot slot in linkedSlots)
            {
                slot.ResetAnimation();
                slot.Splited = false;

                slot.PlayJoinAnimationTransition();

                this.Invoke(delayToImplode, () => { slot.SetVisible(false); });
                if (slot.superSymbol)
                {
                    slot.ResetSkeleton();
                    slot.ShowBorder();
                    (slot.superSymbolReference.slotSymbol as WFD_GridSlotSymbol).ResetToOriginalPosition();
                }
            }
            PlayJoinEffect();
            this.Invoke(delayToImplode, () =>
            {
                ResetAnimation();
                ResetBorder();
            });
        }

        public bool SymbolHasIdleAnimationBreaker()
        {
            return GetSlotSymbol<WFD_GridSlotSymbol>().HasIdleBreakerAnimation();
        }

        #region WFD - DRAGONBORN - FIRELINK

        [Header("Dragon Born - Firelink")] 
        [SerializeField] private float popScaleTextvalue = 1.8f;

        [SerializeField] private float finalScaleTextvalue = 0.8f;
        [SerializeField] private int coinFips = 9;
        [SerializeField] private float flipDuration = 2.5f;
        [SerializeField] private float scaleDuration = 1f;
        [SerializeField] private float movementDuration = 0.7f;

        private bool isShowingChain = true;

        private Vector3 coinMaxSize = new Vector3(250, 250, 250);
        private Vector3 coinFinalSize = new Vector3(78, 78, 78);
        private Vector3 offsetCoin = new Vector3(0, 0, -0.21f);

        /// <summary>
        /// Over 0.3 s the text scales to finalScaleTextvalue while its colour fades to fully
        /// transparent black. The GameObject needs a TextMeshProUGUI component.
        /// </summary>
        private void FinalTextPop(GameObject valueText)
        {
            valueText.transform.DOScale(finalScaleTextvalue, 0.3f);
            TextMeshProUGUI textPro =  valueText.GetComponent<TextMeshProUGUI>();
            DOTween.To(() => textPro.color,
                                                x => textPro.color = x, new Color(0f, 0f, 0f, 0f), 0.3f);
        }

        public void PlayIdleBreaker()
        {
            GetSlotSymbol<WFD_GridSlotSymbol>().TriggerIdleAnimation();
        }

        #endregion
    }
}
