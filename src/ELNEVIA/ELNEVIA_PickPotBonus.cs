/*
 * Runs a pick-pot bonus round: a transition video covers the screen, a welcome popup plays, and
 * then five pots are chosen at random from the pot spots. Each chosen pot is labelled with the
 * matching entry of the current ticket's prize list. Outside free plays, a leftover pot is tagged
 * with the grid's multiplier, and all pots merge into a giant pot that shows the grid's total
 * prize before the transition out. Setup rebuilds the shared availablePots and selectedPots lists
 * and resets the counters that the coroutines later read. MainRoutine moves pots from the first
 * list to the second and either runs StartMergePotsRoutine or, in free plays, hands over to
 * another bonus. Skip can cut in at any point: it stops the running coroutines, jumps straight to
 * the final giant-pot display and then runs EndRoutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using core.models;
using DG.Tweening;
using QuavoVia.Pool;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using Random = UnityEngine.Random;

namespace ELNEVIA {
    public class ELNEVIA_PickPotBonus : ELNEVIA_BonusBase {
        [Header("Transition")]
        [SerializeField] private ELNEVIA_InfoPanel infoPanel;
        [SerializeField] private UIRawImageVideoPlayer transitionVideoPlayer;
        [SerializeField] private VideoClip transtionInClip;
        [SerializeField] private VideoClip transtionOutClip;
        [SerializeField] private GameObject m_multiplierParentObject;
        [SerializeField] ELNEVIA_CollectorVisualController potVisualController;
        [SerializeField] SkeletonAnimation HUDBannerPopup;
        [SerializeField] AnimationReferenceAsset HUDIntroPopup;
        [SerializeField] AnimationReferenceAsset HUDLoopPopup;
        [SerializeField] AnimationReferenceAsset HUDOutroPopup;
        [SerializeField] TextMeshPro HUDPromptText;
        [SerializeField] SkeletonAnimation welcomePopup;
        [SerializeField] AnimationReferenceAsset welcomeIntroPopup;
        [SerializeField] AnimationReferenceAsset welcomeLoopPopup;
        [SerializeField] AnimationReferenceAsset welcomeOutroPopup;
        [SerializeField] float waitForNextPick;
        [SerializeField] float tweenDuration;
        [SerializeField] float bigCashScaleFactor;
        
        /// <summary>
        /// Order in this list matters: a spot's position indexes m_PotZaps, m_MultiplierZaps,
        /// m_CashCombiningZap and m_MultiplierCombiningZap, and the first two spots' MergePotZap
        /// play the gold and green to-combined animations.
        /// </summary>
        [Header("Fishing spots")]
        [SerializeField] List<ELNEVIA_PickPot> fishSpots;

        [Header("Others")] [SerializeField] private SkeletonAnimation m_bigPotSpine;

        [SerializeField] private AnimationReferenceAsset m_bigPotGoldIntro;
        [SerializeField] private AnimationReferenceAsset m_bigPotGoldIdle;
        [SerializeField] private AnimationReferenceAsset m_bigPotGreenIntro;
        [SerializeField] private AnimationReferenceAsset m_bigPotGreenIdle;
        
        [SerializeField] private AnimationReferenceAsset m_giantPotIntro;
        [SerializeField] private AnimationReferenceAsset m_giantPotIdle;
        [SerializeField] private TextMeshPro m_bigPotAmountText;
        [SerializeField] private Vector3 m_bigPotTextCenterPosition;
        [SerializeField] private Vector3 m_bigPotTextGroundPosition;
        [SerializeField] private Vector3 m_bigPotTextGiantPosition;
        [SerializeField] private ParticleSystem m_CoinShower;
        
        [SerializeField] private Vector3 coinShowerPosition;
        [SerializeField] private ParticleSystem baseCoinShowerPFX;
        
        [SerializeField] private VideoPlayer m_FionaVideoPlayer;
        [SerializeField] private VideoPlayer m_LeprechaunVideoPlayer;
        [SerializeField] private VideoClip m_LeprechaunIdleVideoClip;
        [SerializeField] private VideoClip m_LeprechaunGlowVideoClip;
        [SerializeField] private VideoClip m_LeprechaunSpellCasting;
        [SerializeField] private VideoClip m_FionaGlowVideoClip;
        [SerializeField] private float m_FionaGlowVideoSpeed;
        [SerializeField] private VideoClip m_FionaIdleVideoClip;

        [Header("SFX")]
        [SerializeField] private CustomAudioClip transitionIntroSfx;
         [SerializeField] private CustomAudioClip transitionOutroSfx;

        /// <summary>
        /// Shared, cached waits reused by every yield of this bonus instead of allocating a new
        /// WaitForSeconds each time; the values are in seconds and each one is named after the step
        /// that yields it.
        /// </summary>
        private static readonly WaitForSeconds PotsMergeStartDelay = new WaitForSeconds(1f);
        private static readonly WaitForSeconds PotsMergeDuration = new WaitForSeconds(0.8f);
        private static readonly WaitForSeconds BasePotFillDelay = new WaitForSeconds(2.5f);
        private static readonly WaitForSeconds TransitionOutWait = new WaitForSeconds(4.2f);
        private static readonly WaitForSeconds MultipliedValueDisplayDuration = new WaitForSeconds(3f);
        private static readonly WaitForSeconds WelcomePopupShortDelay = new WaitForSeconds(0.5f);
        private static readonly WaitForSeconds WelcomePopupLongDelay = new WaitForSeconds(2f);
        private static readonly WaitForSeconds LeprechaunSpellDelay = new WaitForSeconds(2f);
        private static readonly WaitForSeconds MultiplierRevealDelay = new WaitForSeconds(1.5f);
        private static readonly WaitForSeconds MultiplierDisplayDelay = new WaitForSeconds(1f);
        private static readonly WaitForSeconds MergePotsTextDisplayDelay = new WaitForSeconds(2f);
        private static readonly WaitForSeconds EndRoutineDelay = new WaitForSeconds(0.5f);
        private static readonly WaitForSeconds SkipRoutineDelay = new WaitForSeconds(2f);
        /// <summary>
        /// Use separate audio for TransitionIn SFX due to timing between borrowed Pull Tab Transition audio
        /// compared to new transition animation.
        /// </summary>
        [Header("SFX")]
        [SerializeField] private CustomAudioClip popupIntroSfx;
        [SerializeField] private CustomAudioClip popupOutroSfx;
        [SerializeField] private CustomAudioClip coinShowerCustomAudioClip;
        [SerializeField] private CustomAudioClip cloverToPotWinCustomAudioClip;
        [SerializeField] private CustomAudioClip m_MergePotCustomAudioClip;
        [SerializeField] private CustomAudioClip m_RainBowAppearCustomAudioClip;
        [SerializeField] private CustomAudioClip m_CloverAppearCustomAudioClip;
        [SerializeField] private CustomAudioClip m_CloverMultiplierWinCustomAudioClip;
        [SerializeField] private CustomAudioClip m_GiantPotSizeIncreaseCustomAudioClip;
        [SerializeField] private CustomAudioClip m_PotsMergeZapCustomAudioClip;
        [SerializeField] private SkeletonAnimation m_FionaMultiplierZap; // Shared Fiona multiplier zap animation
        /// <summary>
        /// Indexed by the fishSpots position of the multiplier pot; a spot without an entry only
        /// logs a warning and gets no zap.
        /// </summary>
        [SerializeField] private AnimationReferenceAsset[] m_MultiplierZaps;

        /// <summary>
        /// Indexed by pick order 0 to TOTAL_PICKS - 1, so the array needs at least TOTAL_PICKS
        /// entries; the prize reveal waits for the last one to finish.
        /// </summary>
        [SerializeField] private SkeletonAnimation[] m_FinneaganPotZaps; // 5 Finneagan pot zap animations
        /// <summary>
        /// Indexed by the fishSpots position of each picked pot, not by pick order; a position past
        /// the end leaves that zap with no animation set.
        /// </summary>
        [SerializeField] private AnimationReferenceAsset[] m_PotZaps;
        
        /// <summary>
        /// Will be shown  for 2 sec , after that will merge and show as 1 multiplier pot and one Prize pot in combined pot animtion
        /// </summary>
        [SerializeField] private SkeletonAnimation m_CombinedCashPot;
        [SerializeField] private SkeletonAnimation m_MultiplierPot;
        [SerializeField] private TextMeshPro m_CashCombinedPotText;
        [SerializeField] private TextMeshPro m_MultiplierPotText;
        /// <summary>
        /// Both arrays are indexed by fishSpots position, and each spot plays exactly one of them:
        /// cash if it was picked with a prize above zero, multiplier otherwise.
        /// </summary>
        [SerializeField] private AnimationReferenceAsset[] m_CashCombiningZap;
        [SerializeField] private AnimationReferenceAsset[] m_MultiplierCombiningZap;
        [SerializeField] private AnimationReferenceAsset m_GoldToCombinedPot;
        [SerializeField] private AnimationReferenceAsset m_GreenToCombinedPot;
        [SerializeField] private AnimationReferenceAsset m_GoldPotDissapear;
        [SerializeField] private AnimationReferenceAsset m_GreenPotDissapear;
        [SerializeField] private float animationSpeed;
        [SerializeField] private CustomAudioClip skipButtonClickedCustomAudioClip;
        
        private int currentSpotIndex = -1;
        public List<ELNEVIA_PickPot> FishSpots => fishSpots;

        private int fishPreyIndex;
        private float fishPreyScale;

        private TicketPrizeModel fishValue;

        /// <summary>
        /// Sum of every picked prize that is not -1; Setup zeroes it, and the combined cash pot
        /// displays it after the merge.
        /// </summary>
        private int currentWinCash;
        
        /// <summary>
        /// Number of pots MainRoutine selects, number of ticket prizes it reads, number of
        /// Finneagan zaps it drives, and the play count shown on the info panel.
        /// </summary>
        private const int TOTAL_PICKS = 5;
        private int currentPick;
        /// <summary>
        /// PlayAnticipation keeps rescheduling itself only while this stays true; the end of the
        /// merge routine and the free-play branch clear it.
        /// </summary>
        private bool isAnticipation=true;
        public event Action OnWaitingPickEvent;
        public event Action<ELNEVIA_PickPot> OnPickEvent;
        private bool waitingPick;
        public  bool waitingPickMultiplier;
        public event Action OnTransistionToWheel;
        public event Action OnSkipEvent;
        public event Action<string> OnPromptUpdated;
        public event Action<bool> OnShowPrompt;

        private ELNEVIA_PickPot currentSpot;
        private ELNEVIA_PickPot selectedSpot;
        private bool cloverSelection;
        private bool isPotsMerged;
        // Set once Skip has run, as the other games' bonuses keep isSkipped.
        private bool isSkipped;
        /// <summary>
        /// Setup fills availablePots with every spot and empties selectedPots; picks move entries
        /// from the first list to the second, and interactivity, dimming and anticipation only ever
        /// touch availablePots.
        /// </summary>
        private List<ELNEVIA_PickPot> availablePots;
        private List<ELNEVIA_PickPot> selectedPots;

        private RectTransform m_bigCashRectTransform;

        private readonly WaitForSeconds m_WaitForPotsMergeToStart = new(1f);
        private readonly WaitForSeconds m_WaitForPotsMerge = new(0.8f);
        private readonly WaitForSeconds basePotFillDelay = new(2.5f);
        
        private readonly WaitForSeconds TransitionOutDelay = new(4.2f);
        private readonly WaitForSeconds m_WaitForMultipliedValueShownEnough = new(3f);

        /// <summary>
        /// Stopped and cleared during skip so that a running value popup cannot outlive the skipped
        /// round.
        /// </summary>
        private RoutineCancelToken valuePopupDisplayRoutine;
        
        private Coroutine clickedMultiplierRoutine;
        private Coroutine anticipationRoutine;
        /// <summary>
        /// Handle of the looping coin-shower sound, kept so that the merge routine, EndRoutine and
        /// Skip can each stop it.
        /// </summary>
        private AudioPoolObject coinsLoopPoolObject;

        /// <summary>
        /// Transition videos are polled until their frame passes this value; only then is bonus
        /// rendering switched through the transition-point events.
        /// </summary>
        private const int FULLSCREEN_COVERED_FRAME = 54;

        /// <summary>
        /// Hooks the transition points to rendering toggles and routes every spot's selection to
        /// OnSpotPick, so this must run before any pot can be clicked.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            OnBonusTransitionInPointReachEvent += OnBonusTransitionInPointReach;

            OnBonusTransitionOutPointReachEvent += OnBonusTransitionOutPointReach;
            foreach (ELNEVIA_PickPot fishSpot in fishSpots) {
                fishSpot.OnSelectEvent += OnSpotPick;
            }

            // Swaps the reveal button's listener so that a reveal press goes through
            // SkipByRevealBtn, which flags the skip as coming from that button before running
            // Skip.
            if (m_RevealBtn != null) {
                m_RevealBtn.onClick.RemoveListener(Skip);
                m_RevealBtn.onClick.AddListener(SkipByRevealBtn);
            }
        }
    
    /// <summary>
    /// Caches the big pot text's RectTransform, which the merge tweens and the skip snap both move
    /// and scale.
    /// </summary>
    protected override void Start() {
            base.Start();
            m_bigCashRectTransform = m_bigPotAmountText.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Resets every per-round field and visual. availablePots must be rebuilt before ResetPots,
        /// ResetSpotsAnimState, SetFishSpotInteract and the anticipation start, because all four
        /// iterate that list.
        /// </summary>
        public override void Setup() {
            base.Setup();
            currentSpot = null;
            selectedSpot = null;
            cloverSelection = false;
            isPotsMerged = false;
            currentSpotIndex = -1;
            currentWinCash = 0;
            currentPick = 0;
            HUDBannerPopup.gameObject.SetActive(false);
            m_SkipButton.Disabled = true;
            infoPanel.SetTotalPlays(TOTAL_PICKS);
            infoPanel.SetPlay(currentPick);
            infoPanel.SetTotalWin(0);
            availablePots = new List<ELNEVIA_PickPot>(fishSpots);
            selectedPots = new List<ELNEVIA_PickPot>();
            
            ResetPots();
            ResetSpotsAnimState();
            SetFishSpotInteract(false);
            PlayFionaIdle();

            m_multiplierParentObject.SetActive(false);
            // reset text
            m_bigPotAmountText.SetText(string.Empty);

            // PlayAnticipation indexes availablePots at random on its first step, so at least one
            // spot must exist when this starts.
            anticipationRoutine = StartCoroutine(PlayAnticipation());
            // will set shown to false and disable bottom reaction animations
            m_bigPotSpine.state.SetEmptyAnimations(0f);
            // Initialize state for fish spots
            foreach (var pot in fishSpots) {
                pot.gameObject.SetActive(true);
                pot.MergePotZap.state.SetEmptyAnimations(0f);
            }
            
            // Set visibility to false
            m_CombinedCashPot.gameObject.SetActive(false);
            m_MultiplierPot.gameObject.SetActive(false);
            
            m_CombinedCashPot.state.ClearTrack(0); // Stop all animations
            m_MultiplierPot.state.ClearTrack(0); // Stop all animations
        }

        /// <summary>
        /// Puts both character videos back on their looping idle clips at normal speed; MainRoutine
        /// later swaps in one-shot clips.
        /// </summary>
        private void PlayFionaIdle() {
            m_FionaVideoPlayer.clip = m_FionaIdleVideoClip;
            m_FionaVideoPlayer.isLooping = true;
            m_FionaVideoPlayer.playbackSpeed = 1;
            m_FionaVideoPlayer.Play();
            
            m_LeprechaunVideoPlayer.clip = m_LeprechaunIdleVideoClip;
            m_LeprechaunVideoPlayer.isLooping = true;
            m_LeprechaunVideoPlayer.playbackSpeed = 1;
            m_LeprechaunVideoPlayer.Play();
        }

        /// <summary>
        /// Fills the chest and plays the coin shower from the configured position, waits 2.5 s, and
        /// only then runs the base main routine.
        /// </summary>
        protected override IEnumerator MainRoutineInternal() {
            potVisualController.FillChest();
            baseCoinShowerPFX.transform.localPosition = coinShowerPosition;
            baseCoinShowerPFX.Play();
            yield return BasePotFillDelay;
            yield return base.MainRoutineInternal();
        }

        /// <summary>
        /// Shows and dims every available pot while the transition video plays, so they are in
        /// place when rendering switches at the covered frame.
        /// </summary>
        protected override IEnumerator TransitionInRoutineInternal() {
            transitionVideoPlayer.Play(transtionInClip, false, videoSpeed);
            transitionIntroSfx.Play();
            foreach (var fishSpot in availablePots) {
                fishSpot.gameObject.SetActive(true);
                fishSpot.DimPot();
            }
            
            // Waits one frame at a time until the video is past the covered frame; the handler for
            // this event is OnBonusTransitionInPointReach, which turns bonus rendering on.
            while (transitionVideoPlayer.VideoPlayer.frame <= FULLSCREEN_COVERED_FRAME) {
                yield return null;
            }

            InvokeOnBonusTransitionInPointReach();

            yield return transitionVideoPlayer.waitWhilePlaying;
            popupIntroSfx.Play();
            welcomePopup.gameObject.SetActive(true);
            welcomePopup.state.SetAnimation(0, welcomeIntroPopup, false);
            welcomePopup.state.AddAnimation(0, welcomeLoopPopup, true, 0);
            // Touch is enabled 0.5 s into the looping welcome popup, and the routine then waits
            // another 2 s before returning.
            yield return WelcomePopupShortDelay;
            EnableTouch();
            yield return WelcomePopupLongDelay;
        }

        /// <summary>
        /// Disables skip first so that a skip cannot start while the outro video runs, then
        /// switches rendering off at the same covered frame used on the way in.
        /// </summary>
        protected override IEnumerator TransitionOutRoutineInternal() {
            m_SkipButton.Disabled = true;
            transitionVideoPlayer.Play(transtionOutClip, false, videoSpeed);
            transitionOutroSfx.Play();

            while (transitionVideoPlayer.VideoPlayer.frame <= FULLSCREEN_COVERED_FRAME) {
                yield return null;
            }
            
            InvokeOnBonusTransitionOutPointReach();
            
            yield return transitionVideoPlayer.waitWhilePlaying;
        
            // Finishes only after the end popup closes, so EndRoutine's remaining steps wait for
            // the player to dismiss it.
            yield return m_EndPopup.WaitWhileOpen;
        }

        /// <summary>
        /// Plays the anticipation effect on one random available pot, then waits that effect's
        /// duration plus a random 1 to 4 s; for example, a 1.2 s effect with a draw of 2.5 gives a
        /// 3.7 s wait.
        /// </summary>
        private IEnumerator PlayAnticipation()
        {
            float duration = availablePots[UnityEngine.Random.Range(0, availablePots.Count)].PlayAnticipation();
            yield return new WaitForSeconds(duration + Random.Range(1f, 4f));
            // Chains a fresh routine and stores it, so anticipationRoutine always refers to the
            // latest one, which is the one EndRoutine and the free-play branch stop.
            if (isAnticipation && currentPick < TOTAL_PICKS) {
                StopCoroutine(anticipationRoutine);
                anticipationRoutine = StartCoroutine(PlayAnticipation());
            }
        }

        /// <summary>
        /// Plays the automated reveal: the welcome outro, the spell video, the random choice of
        /// five pots and their prize labels, then either the multiplier reveal and merge or the
        /// free-play handover.
        /// </summary>
        protected override IEnumerator MainRoutine() {
            m_SkipButton.gameObject.SetActive(true);
            m_SkipButton.Disabled = false;
            welcomePopup.state.SetAnimation(0, welcomeOutroPopup, false).TimeScale = animationSpeed;
            yield return new WaitForSpineAnimationComplete(welcomePopup.state.GetCurrent(0));
            m_LeprechaunVideoPlayer.gameObject.SetActive(true);
            m_LeprechaunVideoPlayer.clip = m_LeprechaunSpellCasting;
            m_LeprechaunVideoPlayer.isLooping = false;
            m_LeprechaunVideoPlayer.Play();
            
            // Start showing values for each selected pot
            yield return LeprechaunSpellDelay;
            // Ordering by Random.value shuffles the available pots, and Take keeps the first five,
            // so every pick is distinct; the chosen pots then leave availablePots.
            selectedPots = availablePots.OrderBy(x => Random.value).Take(TOTAL_PICKS).ToList();
            foreach (var selectedPot in selectedPots) {
                availablePots.Remove(selectedPot);
            }
            //Finneagan pots zap
            for (var i = 0; i < TOTAL_PICKS; i++) {
                m_FinneaganPotZaps[i].state.ClearTrack(0);

                // Validate fishSpotIndex before accessing m_PotZaps
                var fishSpotIndex = fishSpots.IndexOf(selectedPots[i]);
                if (fishSpotIndex >= 0 && fishSpotIndex < m_PotZaps.Length) {
                    m_FinneaganPotZaps[i].state.SetAnimation(0, m_PotZaps[fishSpotIndex], false);
                }
            }
            // Only the last zap's completion is awaited; the other zaps start in the same frame
            // and are expected to end by then.
            yield return new WaitForSpineAnimationComplete(m_FinneaganPotZaps[TOTAL_PICKS - 1].state.GetCurrent(0));

            for (var i = 0; i < selectedPots.Count; i++) {
                var selectedPot = selectedPots[i];
                // Prizes are matched to pots by pick order: with prizes 100, -1, 50, -1, 200, the
                // first pot shows 100 as formatted cash, the second an image, and currentWinCash
                // ends at 350.
                var pickedPrize = m_GridData.currentTicket.play.prizes[i];

                // A prize of -1 marks a pot with no cash, which shows an image and adds nothing to
                // currentWinCash.
                if (pickedPrize.prize != -1) {
                    selectedPot.WinMessage = PulltabsUtility.FormatCash(pickedPrize.prize);
                    selectedPot.ShowText = true;
                    currentWinCash += pickedPrize.prize;
                }
                else {
                    selectedPot.WinMessage = string.Empty;
                    selectedPot.ShowImage = true;
                }

                selectedPot.DimToHighlight();
                selectedPot.Splash();
            }

            foreach (var availablePot in availablePots) {
                availablePot.DimPot();
            }

            // Every play is shown as used at once, because all five picks are revealed together
            // rather than one by one.
            infoPanel.SetPlay(TOTAL_PICKS);
            infoPanel.SetTotalWin(currentWinCash);

            //Free games dosent have multiplier, as it cannot be more than 1x
            if (m_GridData.freeplaysData == null) {
                // Leprechaun selects 2x pot
                m_LeprechaunVideoPlayer.clip = m_LeprechaunGlowVideoClip;
                m_LeprechaunVideoPlayer.isLooping = false;
                m_LeprechaunVideoPlayer.Play();

                yield return MultiplierRevealDelay;

                // Reveal multiplier value
                var multiplier = m_GridData.PickMultiplier;

                // The multiplier pot comes from the pots left after the five picks; with no pot
                // left the multiplier label is skipped, but the merge below still runs.
                if (availablePots.Count > 0) {
                    var randomIndex = Random.Range(0, availablePots.Count); // Get random index
                    var multiplierPot = availablePots[randomIndex]; // Take random pot
                    var fishSpotIndex = fishSpots.IndexOf(multiplierPot);

                    m_FionaVideoPlayer.gameObject.SetActive(true);
                    m_FionaVideoPlayer.clip = m_FionaGlowVideoClip;
                    m_FionaVideoPlayer.playbackSpeed = m_FionaGlowVideoSpeed;
                    m_FionaVideoPlayer.isLooping = false;
                    m_FionaVideoPlayer.Play();

                    yield return MultiplierRevealDelay;
                    m_FionaMultiplierZap.state.ClearTrack(0);

                    // Validate fishSpotIndex before accessing m_MultiplierZaps
                    if (fishSpotIndex >= 0 && fishSpotIndex < m_MultiplierZaps.Length) {
                        m_FionaMultiplierZap.state.SetAnimation(0, m_MultiplierZaps[fishSpotIndex], false);
                    }
                    else {
                        Debug.LogWarning("fishSpotIndex out of range for m_MultiplierZaps");
                    }

                    yield return new WaitForSpineAnimationComplete(m_FionaMultiplierZap.state.GetCurrent(0));
                    multiplierPot.DimToHighlight();
                    // The label uses the grid's PickMultiplier as-is, so a multiplier of 2 reads
                    // "x2".
                    multiplierPot.WinMessage = $"x{multiplier}";
                    multiplierPot.ShowText = true;
                    multiplierPot.Splash();
                }

                yield return MultiplierDisplayDelay;

                // Hide not selected pots, pots are disappeared after merge is completed
                if (m_GridData.freeplaysData == null) {
                    m_multiplierParentObject.SetActive(true);

                    // Start to merge pots animations 
                    yield return PotsMergeStartDelay;

                    // Every spot object is hidden before the merge zaps are assigned, so only the
                    // zap animations remain visible from here on.
                    foreach (var pot in fishSpots) {
                        pot.gameObject.SetActive(false);
                    }

                    var totalCashValue = 0;
                    // Calculate total cash value from selected pots
                    for (var index = 0; index < selectedPots.Count; index++) {
                        var pickedPrize = m_GridData.currentTicket.play.prizes[index];
                        if (pickedPrize.prize > 0) {
                            totalCashValue += pickedPrize.prize;
                        }
                    }

                    // Set all pots to merge - cash pots merge to m_CashCombinedPot, others merge to m_MultiplierCombinedPot
                    for (var i = 0; i < fishSpots.Count; i++) {
                        // A spot counts as cash only if it is in selectedPots and its prize at
                        // that pick index is above zero; for example, a spot picked third with
                        // prize 50 plays the cash zap, while an unpicked spot or one with -1 plays
                        // the multiplier zap.
                        var hasCashPrize = false;

                        // Check if this pot has a cash prize
                        var spotSelectedIndex = selectedPots.IndexOf(fishSpots[i]);
                        if (spotSelectedIndex >= 0 && spotSelectedIndex < m_GridData.currentTicket.play.prizes.Length &&
                            m_GridData.currentTicket.play.prizes[spotSelectedIndex].prize > 0) {
                            hasCashPrize = true;
                        }

                        // Assign correct merge animation

                        fishSpots[i].MergePotZap.state.SetAnimation(0,
                            hasCashPrize ? m_CashCombiningZap[i] : m_MultiplierCombiningZap[i], false);
                    }

                    // The merge routine is yielded rather than started, so MainRoutine itself
                    // returns only after the merge and EndRoutine have both finished.
                    m_PotsMergeZapCustomAudioClip.Play();
                    yield return PotsMergeDuration;

                    // Start merge pots routine
                    yield return StartMergePotsRoutine();
                    yield break;
                }

                StartCoroutine(EndRoutine());
                yield break;
            } // End free spin reveals

            // Free-play branch: there is no multiplier or merge, and the round hands over straight
            // to another bonus.
            m_SkipButton.Disabled = true;
            isAnticipation = false;

            // Clearing the handle keeps a later skip from stopping this routine as if it were
            // still the main bonus coroutine.
            bonusMainCoroutine = null;

            SetFishSpotInteract(false);

            // Trigger end section of selected pots animations, to be starting to transition to wheel
            foreach (var potSpot in selectedPots) {
                potSpot.TriggerWheel();
            }

            StopCoroutine(anticipationRoutine);

            logger.PLAYER_DEBUG(GameLogCategory.GAME, "Start OUT Transition");
            InvokeOnTransitionOutStartEvent();

            potVisualController.ResetChest();

            // Sets the next bonus index to 2 and starts it through gameController, then waits 4.2
            // s before announcing the move and hiding this scene.
            m_GridData.bonusIndex = 2;
            gameController.StartBonus();
            yield return TransitionOutWait;

            OnTransistionToWheel?.Invoke();

            bonusParentScene.gameObject.SetActive(false);
            // Fires the transition-out point handler, which turns bonus rendering off for this
            // scene.
            InvokeOnBonusTransitionOutPointReach();
        } // End MainRoutine
        
        
        /// <summary>
        /// Shows the combined cash pot and the multiplier pot for 2 s, dissolves them into the
        /// giant pot, and tweens the big amount text into its giant pose. It then plays the coin
        /// shower and, after 3 s, runs EndRoutine.
        /// </summary>
        private IEnumerator StartMergePotsRoutine() {
            HUDBannerPopup.gameObject.SetActive(false);
            isPotsMerged = true;
            // Reset animations for all pots
            foreach (var pot in fishSpots) {
                pot.MergePotZap.state.SetEmptyAnimations(0f);
            }

            m_MergePotCustomAudioClip.Play();
            // Set values for two new pots
            m_CombinedCashPot.gameObject.SetActive(true);
            m_MultiplierPot.gameObject.SetActive(true);
            m_CashCombinedPotText.gameObject.SetActive(true);
            m_MultiplierPotText.gameObject.SetActive(true);
            // The cash pot shows this round's summed picks, for example 350 with "x2" beside it;
            // the giant pot later shows m_GridData.totalPrize rather than a product worked out
            // here.
            m_CashCombinedPotText.SetText(PulltabsUtility.FormatCash(currentWinCash));
            m_MultiplierPotText.SetText($"x{m_GridData.PickMultiplier}");
            
            // Start PERMANENT animations for two combined pots, they will show by themself
            m_CombinedCashPot.state.SetAnimation(0, m_bigPotGoldIntro, false);
            m_CombinedCashPot.state.AddAnimation(0, m_bigPotGoldIdle, true, 0);
            m_MultiplierPot.state.SetAnimation(0, m_bigPotGreenIntro, false);
            m_MultiplierPot.state.AddAnimation(0, m_bigPotGreenIdle, true, 0);
            // Wait for 2 seconds for player to see the values
            yield return MergePotsTextDisplayDelay;
            
            // Play Hide Animation
            m_CombinedCashPot.state.SetAnimation(0, m_GoldPotDissapear, false);
            m_MultiplierPot.state.SetAnimation(0, m_GreenPotDissapear, false);
            
            m_CashCombinedPotText.SetText(string.Empty);
            m_MultiplierPotText.SetText(string.Empty);
            
            // Clear and play animation
            fishSpots[0].MergePotZap.state.ClearTrack(0);
            // The to-combined animations are always played on the zap objects of the first two
            // spots, so fishSpots needs at least two entries.
            fishSpots[0].MergePotZap.state.SetAnimation(0, m_GoldToCombinedPot, false);
            fishSpots[1].MergePotZap.state.ClearTrack(0);
            fishSpots[1].MergePotZap.state.SetAnimation(0, m_GreenToCombinedPot, false);
            
            // The text first returns to the centre at normal scale, moves to the ground position
            // over tweenDuration, and then grows by bigCashScaleFactor while moving to the giant
            // position.
            m_bigCashRectTransform.localPosition = m_bigPotTextCenterPosition;
            m_bigCashRectTransform.localScale = Vector3.one;
            
            m_bigCashRectTransform.DOLocalMove(m_bigPotTextGroundPosition ,tweenDuration);
            yield return WaitForSecondsCustom.Get(tweenDuration);
            
            // Snaps to the exact ground position before the second tween, so that both tweens
            // start from the same point whatever the first tween reached.
            m_bigCashRectTransform.localPosition = m_bigPotTextGroundPosition;
            m_bigCashRectTransform.DOScale(Vector3.one * bigCashScaleFactor, tweenDuration);
            m_bigCashRectTransform.DOLocalMove(m_bigPotTextGiantPosition, tweenDuration);
            m_GiantPotSizeIncreaseCustomAudioClip.Play();
            
            // Start main merging animation
            m_bigPotSpine.gameObject.SetActive(true);
            m_bigPotAmountText.SetText(PulltabsUtility.FormatCash(m_GridData.totalPrize));
            m_bigPotSpine.state.SetAnimation(0, m_giantPotIntro, false);
            m_bigPotSpine.state.AddAnimation(0, m_giantPotIdle, true, 0);
            m_CoinShower.Play();
            // The coin sound loops until stopped, so its handle is stored for the StopSource calls
            // here, in EndRoutine and in Skip.
            coinsLoopPoolObject = Singleton<SoundManager>.Instance.PlayTimeline(coinShowerCustomAudioClip);
            // GetCurrent(0) returns the giant intro entry, because the idle animation is only
            // queued after it; the wait therefore ends when the intro completes.
            yield return new WaitForSpineAnimationComplete(m_bigPotSpine.state.GetCurrent(0));
            infoPanel.SetTotalWin(m_GridData.totalPrize);
            // Wait for animation to finish and add animation awaiting delay
            yield return MultipliedValueDisplayDuration;
            m_CoinShower.Stop();
            Singleton<SoundManager>.Instance.StopSource(coinsLoopPoolObject);
            yield return EndRoutine();
            // These run only after EndRoutine has finished, which includes the outro transition
            // and the end popup.
            isAnticipation = false;
            bonusMainCoroutine = null;
        }

        /// <summary>
        /// Stops the coin loop, resets the chest and announces the move to the wheel, then waits
        /// 0.5 s. It then runs the outro transition, raises the end events with true and hides the
        /// scene, and finally clears both merge pots so that the next round starts empty.
        /// </summary>
        protected override IEnumerator EndRoutine() {
            Singleton<SoundManager>.Instance?.StopSource(coinsLoopPoolObject);
            potVisualController.ResetChest();
            OnTransistionToWheel?.Invoke();
            SetFishSpotInteract(false);
            
            if (anticipationRoutine != null) { // If reveal is skipped in the middle of the wait time, therefore anticipation is still active.
                StopCoroutine(anticipationRoutine);
            }

            // Stopping anticipation before this delay keeps it from picking another pot while the
            // outro is starting.
            yield return EndRoutineDelay;
            
            logger.PLAYER_DEBUG(GameLogCategory.GAME, "Start OUT Transition");
            popupOutroSfx.Play();
            InvokeOnTransitionOutStartEvent();
            yield return TransitionOutRoutineInternal();
            InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent(true);
            bonusParentScene.gameObject.SetActive(false);
            
            // Pot states are cleared only after the scene is hidden, so the player never sees them
            // snap away.
            m_MultiplierPot.ClearState();
            m_CombinedCashPot.ClearState();
        }

        /// <summary>
        /// Clears the animation state of every still-available pot before handling the pick, so
        /// that no anticipation effect stays on screen.
        /// </summary>
        public void OnSpotPick(ELNEVIA_PickPot selectedSpot) {
            ResetSpotsAnimState();
            PickSpot(selectedSpot);
        }

        private void PickSpot(ELNEVIA_PickPot selectedSpot) {
            SetFishSpotInteract(false);
            selectedSpot.Interactable = false;
            currentSpot = selectedSpot;
            // A pot is moved and labelled only while it is still available, so a second selection
            // of the same pot just leaves every pot non-interactive.
            if (availablePots.Contains(currentSpot)) {
                availablePots.Remove(currentSpot);
                selectedPots.Add(currentSpot);
                OnPickEvent?.Invoke(currentSpot);
                currentSpotIndex = -1;
                // Uses the same -1 rule as the automated reveal: -1 shows an image, and any other
                // prize shows formatted cash.
                if (fishValue.prize != -1) {
                    currentSpot.WinMessage = PulltabsUtility.FormatCash(fishValue.prize);
                    currentSpot.ShowText = true;
                } else {
                    currentSpot.WinMessage = string.Empty;
                    currentSpot.ShowImage = true;
                }

                currentSpot.Splash();
            }
        }

        /// <summary>
        /// Iterates availablePots, so it must run after Setup rebuilds that list; each pot gets
        /// SelectionValue 1, loses its label and image, and has its button released.
        /// </summary>
        private void ResetPots() {
            foreach (var potSpot in availablePots) {
                potSpot.SelectionValue = 1;
                potSpot.WinMessage = null;
                potSpot.ShowText = false;
                potSpot.ShowImage = false;
                potSpot.SpriteButton.ForcePressedRelease();
            }
        }

        /// <summary>
        /// Enabling is refused while the welcome popup is open, but disabling always goes through;
        /// only pots still in availablePots are affected.
        /// </summary>
        private void SetFishSpotInteract(bool state) {
            if (m_WelcomePopup.IsOpen && state) {
                return;
            }
            
            for (var i = 0; i < availablePots.Count; i++) {
                availablePots[i].Interactable = state;
            }
        }

        private void ResetSpotsAnimState() {
            for (var i = 0; i < availablePots.Count; i++) {
                availablePots[i].ResetAnimState();
            }
        }

        /// <summary>
        /// Returns both characters to their idle clips, clears the merge pots, leaves the
        /// button-panel hardware context and hides every spot. It then hands the rest of the skip
        /// to HandleSkipCommonActions.
        /// </summary>
        protected override void Skip() {
            skipButtonClickedCustomAudioClip?.Play();
            Singleton<SoundManager>.Instance?.StopSource(coinsLoopPoolObject);

            m_LeprechaunVideoPlayer.clip = m_LeprechaunIdleVideoClip;
            m_LeprechaunVideoPlayer.Play();
            m_FionaVideoPlayer.clip = m_FionaIdleVideoClip;
            m_FionaVideoPlayer.Play();
            
            m_CashCombinedPotText.text = "";
            m_MultiplierPotText.text = "";
            m_MultiplierPot.ClearState();
            m_CombinedCashPot.ClearState();

            // Leaves the button-panel input context through the terminal's hardware control as
            // part of every skip.
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BUTTON_PANEL);
            isSkipped = true;

            welcomePopup.gameObject.SetActive(false);
            m_SkipButton.Disabled = true;
            // Prevent clicking pot spots, which would disrupt skip actions
            for (var i = 0; i < fishSpots.Count; i++) {
                fishSpots[i].gameObject.SetActive(false);
            }

            SetFishSpotInteract(false);
            
            // StartCoroutine runs HandleSkipCommonActions up to its first yield immediately, so
            // base.Skip still sees skipByRevealBtn set before it is cleared on the next line.
            StartCoroutine(HandleSkipCommonActions());
            skipByRevealBtn = false;
        }

        /// <summary>
        /// Used only by the reveal button, whose listener Awake swaps in; the flag tells the shared
        /// skip path where the skip came from.
        /// </summary>
        private void SkipByRevealBtn() {
            skipByRevealBtn = true;
            Skip();
        }

        /// <summary>
        /// Runs the base skip and OnSkipEvent, stops the main and multiplier coroutines, and snaps
        /// the giant pot and its text straight to their final state with the total prize. It then
        /// takes a game recall and, 2 s later, starts EndRoutine.
        /// </summary>
        private IEnumerator HandleSkipCommonActions() {
            base.Skip();
            OnSkipEvent?.Invoke();
            
            valuePopupDisplayRoutine?.Stop();
            valuePopupDisplayRoutine = null;

            m_WelcomePopup.CloseImmediate();
            
            infoPanel.SetPlay(TOTAL_PICKS);
            // The main coroutine handle is null once a round has reached its end path, so the
            // check keeps a finished routine from being stopped.
            if (bonusMainCoroutine != null) {
                StopCoroutine(bonusMainCoroutine);
            }
            if (clickedMultiplierRoutine!=null) {
                StopCoroutine(clickedMultiplierRoutine);
            }
            HUDBannerPopup.gameObject.SetActive(false);
            welcomePopup.gameObject.SetActive(false);
            m_multiplierParentObject.SetActive(false);
            infoPanel.SetTotalWin(m_GridData.totalPrize);

            // Zero-duration tweens place the big text at its final scale and position at once,
            // matching where the merge animation would have left it.
            m_bigCashRectTransform.DOScale(Vector3.one * bigCashScaleFactor, 0);
            m_bigCashRectTransform.DOLocalMove(m_bigPotTextGiantPosition, 0);
            m_bigPotSpine.state.SetAnimation(0, m_giantPotIdle, true);
            m_bigPotAmountText.SetText(PulltabsUtility.FormatCash(m_GridData.totalPrize));
            // Pop up recall & wait for Go event
            Singleton<AbstractGameController>.Instance.TakeGameRecall("Skip", 1f);
            // The 2 s wait gives the recall popup time before EndRoutine starts the outro.
            yield return WaitForSecondsCustom.Get(2f);
            StartCoroutine(EndRoutine());
        }

        /// <summary>
        /// These handlers, registered in Awake, switch bonus rendering on at the transition-in
        /// point and off at the transition-out point.
        /// </summary>
        private void OnBonusTransitionInPointReach(ELNEVIA_BonusBase bonus) {
            SetBonusRendering(true);
        }

        private void OnBonusTransitionOutPointReach(ELNEVIA_BonusBase bonus) {
            SetBonusRendering(false);
        }
    }
}
